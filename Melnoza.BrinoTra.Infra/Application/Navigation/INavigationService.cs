using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Navigation
{
    public interface INavigationService
    {
        /// <summary>
        /// The pages of the navigation the user is in (the detail's when the main page is a
        /// master-detail page); null when that page has no navigation bar.
        /// </summary>
        IReadOnlyList<Page> NavigationStack { get; }

        /// <summary>
        /// Maps a view model type to the page that shows it; GetPage and the navigation methods
        /// create that page for a view model of the type.
        /// </summary>
        void Register<TViewModel, TView>()
            where TViewModel : NavigationViewModel
            where TView : Page, IViewFor<TViewModel>, new();

        Page GetPage(NavigationViewModel viewModel);

        void SetMainPage(Page page);

        Task PushAsync(NavigationViewModel viewModel, bool animations = true);

        Task PopAsync();

        Task PushPopupAsync(NavigationViewModel viewModel);

        Task PopPopupAsync();

        void SwitchDetailPage(NavigationViewModel viewModel);
    }
}
