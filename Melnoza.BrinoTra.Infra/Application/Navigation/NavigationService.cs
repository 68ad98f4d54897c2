/*
 * Keeps a factory per view-model type and builds a page for a given view model, setting its
 * ViewModel through IViewFor. It then shows the page as the main page, on the current
 * NavigationPage, as a popup, or as the flyout's new detail. CurrentNavigationPage finds the stack
 * to push on: the main page, or the flyout's detail. Every UI change is marshalled to the main
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Navigation
{
    /// <summary>
    /// Creates the page registered for a view model and shows it: as the main page, pushed on
    /// the current NavigationPage (the detail's, under a master-detail page), as a popup, or as
    /// the new detail. Work asked for off the main thread is handed to it.
    /// </summary>
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Keyed by exact type: GetPage uses GetType, so a subclass of a registered view model is
        /// not found.
        /// </summary>
        private readonly Dictionary<Type, Func<Page>> _views = new Dictionary<Type, Func<Page>>();

        public IReadOnlyList<Page> NavigationStack => CurrentNavigationPage?.Navigation.NavigationStack;

        public void Register<TViewModel, TView>()
            where TViewModel : NavigationViewModel
            where TView : Page, IViewFor<TViewModel>, new()
        {
            // Registering the same view model again replaces the earlier page type, and each call
            // to the factory makes a new page.
            _views[typeof(TViewModel)] = () => new TView();
        }

        public Page GetPage(NavigationViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            if (!_views.TryGetValue(viewModel.GetType(), out Func<Page> create))
            {
                throw new InvalidOperationException($"No page is registered for {viewModel.GetType().FullName}.");
            }

            // The Register constraint makes every page here an IViewFor, so the cast holds.
            Page page = create();
            ((IViewFor)page).ViewModel = viewModel;
            return page;
        }

        public void SetMainPage(Page page)
        {
            // Off the main thread this returns before the main page has changed.
            OnMainThread(() => Xamarin.Forms.Application.Current.MainPage = page);
        }

        public Task PushAsync(NavigationViewModel viewModel, bool animations = true)
        {
            return OnMainThreadAsync(() =>
            {
                // On the main thread the lambda runs at once, so this exception leaves PushAsync
                // directly. Off it, the exception comes back as a faulted task.
                NavigationPage navigationPage = CurrentNavigationPage
                    ?? throw new InvalidOperationException("The current page has no NavigationPage to push on.");
                return navigationPage.PushAsync(GetPage(viewModel), animations);
            });
        }

        public Task PopAsync()
        {
            return OnMainThreadAsync(() =>
            {
                NavigationPage navigationPage = CurrentNavigationPage
                    ?? throw new InvalidOperationException("The current page has no NavigationPage to pop from.");
                return navigationPage.PopAsync();
            });
        }

        public Task PushPopupAsync(NavigationViewModel viewModel)
        {
            // The page registered for this view model must derive from PopupPage, or the cast
            // throws InvalidCastException.
            return OnMainThreadAsync(() => PopupNavigation.Instance.PushAsync((PopupPage)GetPage(viewModel)));
        }

        public Task PopPopupAsync()
        {
            return OnMainThreadAsync(() => PopupNavigation.Instance.PopAsync());
        }

        public void SwitchDetailPage(NavigationViewModel viewModel)
        {
            OnMainThread(() =>
            {
                FlyoutPage masterDetailPage = Xamarin.Forms.Application.Current.MainPage as FlyoutPage
                    ?? throw new InvalidOperationException("The main page is not a master-detail page.");
                // Wrapped in a new NavigationPage so later pushes find it through
                // CurrentNavigationPage; the old detail's stack is dropped.
                masterDetailPage.Detail = new NavigationPage(GetPage(viewModel));
                // Closes the flyout after the switch.
                masterDetailPage.IsPresented = false;
            });
        }

        /// <summary>
        /// Null when there is no application, or when neither the main page nor the flyout's detail
        /// is a NavigationPage.
        /// </summary>
        private static NavigationPage CurrentNavigationPage
        {
            get
            {
                Page page = Xamarin.Forms.Application.Current?.MainPage;
                if (page is FlyoutPage masterDetailPage)
                {
                    page = masterDetailPage.Detail;
                }
                return page as NavigationPage;
            }
        }

        /// <summary>
        /// Queued work runs later, so its exceptions never reach the caller.
        /// </summary>
        private static void OnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(action);
            }
            else
            {
                action();
            }
        }

        private static Task OnMainThreadAsync(Func<Task> action)
        {
            // Either way the caller gets the task that the action itself returns.
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(action) : action();
        }
    }
}
