using Melnoza.BrinoTra.Infra.Navigation.ViewModel;

namespace Melnoza.BrinoTra.Infra.Navigation.Model
{
    /// <summary>
    /// An entry of a master (side) menu; T is the view model the entry opens.
    /// </summary>
    public interface IMasterListItem<out T> where T : NavigationViewModel
    {
        bool Enabled { get; }
    }
}
