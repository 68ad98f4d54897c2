/*
 * Immutable menu entry: its display text, icon name and enabled flag are fixed at construction,
 * and T only ties the entry to its view model type.
 */
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;

namespace Melnoza.BrinoTra.Infra.Navigation.Model
{
    public class MasterListItem<T> : IMasterListItem<T> where T : NavigationViewModel
    {
        public MasterListItem(string displayName, string iconName, bool enabled)
        {
            DisplayName = displayName;
            IconName = iconName;
            Enabled = enabled;
        }

        public string DisplayName { get; }

        public string IconName { get; }

        public bool Enabled { get; }
    }
}
