/*
 * Drives a web view that shows a 3DS authentication page and decides when that page is done.
 * Url3DSRede is the start address. NavigatingCommand receives each WebNavigatingEventArgs and
 * passes its URL to RedirecionarPagamento. That method raises OnSuccess when the URL contains the
 * success URL, or OnFailure when it contains the failure URL, and then pops this page on the UI
 * thread. Any other URL lets navigation go on with no action.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Pagamento
{
    public class Rede3DSViewModel : NavigationViewModel
    {
        private string _url3DSRede;
        public string Url3DSRede
        {
            get => _url3DSRede;
            set
            {
                if (string.Equals(_url3DSRede, value, StringComparison.Ordinal))
                    return;

                _url3DSRede = value;
                OnPropertyChanged(nameof(Url3DSRede));
            }
        }

        private string _successUrlValue;
        private string _successUrl
        {
            get => _successUrlValue;
            set
            {
                if (string.Equals(_successUrlValue, value, StringComparison.Ordinal))
                    return;

                _successUrlValue = value;
                OnPropertyChanged(nameof(_successUrl));
            }
        }

        private string _failureUrlValue;
        private string _failureUrl
        {
            get => _failureUrlValue;
            set
            {
                if (string.Equals(_failureUrlValue, value, StringComparison.Ordinal))
                    return;

                _failureUrlValue = value;
                OnPropertyChanged(nameof(_failureUrl));
            }
        }

        public event EventHandler OnSuccess;
        public event EventHandler OnFailure;

        public Rede3DSViewModel(
            string url3DSRede,
            string successUrl,
            string failureUrl)
        {
            Title = "Validação de Segurança";

            // Resolves the navigation service on a pool thread and waits for it, so it exists
            // before the URLs are stored.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            }).Wait();

            _successUrl = successUrl;
            _failureUrl = failureUrl;

            Url3DSRede = url3DSRede;
        }

        /// <summary>
        /// Uses substring matching, checked in order, so a URL containing both values counts as
        /// success. An empty successUrl matches every URL, and a null one makes Contains throw. If
        /// the matching event has no handler, the failure check or the return runs next, and the
        /// page is not popped.
        /// </summary>
        private void RedirecionarPagamento(string url)
        {
            if (!string.IsNullOrEmpty(url) && !string.IsNullOrWhiteSpace(url))
            {
                if (url.Contains(_successUrl) && OnSuccess != null)
                {
                    OnSuccess.Invoke(this, EventArgs.Empty);
                }
                else if (url.Contains(_failureUrl) && OnFailure != null)
                {
                    OnFailure.Invoke(this, EventArgs.Empty);
                }
                else
                    return;

                // The page is popped only after one of the two events has been raised.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.PopAsync();
                });
            }
        }

        #region NavigatingCommand

        ICommand _navigatingCommand;
        public ICommand NavigatingCommand => _navigatingCommand ??
            (_navigatingCommand = new Command(async (object eventArgs) =>
                    await ExecuteNavigatingCommand(eventArgs)));

        /// <summary>
        /// Waits half a second, then shows the overlay around the URL check. Arguments that are not
        /// WebNavigatingEventArgs leave url empty, which RedirecionarPagamento ignores.
        /// </summary>
        public virtual async Task ExecuteNavigatingCommand(object eventArgs)
        {
            await Task.Delay(500);

            ShowLoading("Carregando...");
            string url = string.Empty;

            if (eventArgs is WebNavigatingEventArgs)
                url = (eventArgs as WebNavigatingEventArgs).Url;

            RedirecionarPagamento(url);

            HideLoading();
        }

        #endregion

        #region NavigatedCommand

        ICommand _navigatedCommand;
        public ICommand NavigatedCommand => _navigatedCommand ??
            (_navigatedCommand = new Command(async (object eventArgs) =>
                await ExecuteNavigatedCommand(eventArgs)));

        public virtual async Task ExecuteNavigatedCommand(object eventArgs)
        {
        }

        #endregion
    }
}
