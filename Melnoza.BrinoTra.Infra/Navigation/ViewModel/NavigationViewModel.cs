/*
 * Property setters raise PropertyChanged only when the value actually changes, and computed
 * opposites such as IsNotBusy are notified together with the flag they depend on. ShowLoading and
 * HideLoading write one static message shared by every instance. Every dialog helper goes through
 * OnMainThreadAsync to the current application's main page and returns a task that completes when
 * the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Navigation.ViewModel
{
    /// <summary>
    /// Base of the view models: change notification, the navigation service, page title and
    /// icon, busy / refreshing / has-records state, the loading indicator and the alerts, which
    /// the main page shows (on the main thread).
    /// </summary>
    public class NavigationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static so every view model reads the same message; volatile so a write from any thread
        /// is seen by readers on other threads.
        /// </summary>
        private static volatile string _loadingMessage;

        private string _title;
        private string _icon;
        private bool _isBusy;
        private bool _isRefreshing;
        private bool _hasRecords;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The text of the loading indicator on screen, or null when none is shown. There is one
        /// indicator for the whole app, as a modal loading dialog would be.
        /// </summary>
        public static string LoadingMessage => _loadingMessage;

        public INavigationService NavigationService { get; set; }

        public bool PageDidLoaded { get; set; }

        public string Title
        {
            get => _title;
            set
            {
                // The equality check stops redundant notifications, so bindings don't refresh when
                // the same value is set again.
                if (_title == value)
                {
                    return;
                }
                _title = value;
                OnPropertyChanged();
            }
        }

        public string Icon
        {
            get => _icon;
            set
            {
                if (_icon == value)
                {
                    return;
                }
                _icon = value;
                OnPropertyChanged();
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }
                _isBusy = value;
                OnPropertyChanged();
                // IsNotBusy is computed and has no setter of its own, so it is raised here
                // whenever IsBusy changes; without this, bindings to it would go stale.
                OnPropertyChanged(nameof(IsNotBusy));
            }
        }

        public bool IsNotBusy => !IsBusy;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        public bool HasRecords
        {
            get => _hasRecords;
            set
            {
                if (_hasRecords == value)
                {
                    return;
                }
                _hasRecords = value;
                OnPropertyChanged();
                // As with IsNotBusy, HasNoRecords depends on this value and is notified with it.
                OnPropertyChanged(nameof(HasNoRecords));
            }
        }

        public bool HasNoRecords => !HasRecords;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Public so other code can raise a change for a computed property; with no argument,
            // CallerMemberName supplies the calling member's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Busy()
        {
            IsBusy = true;
        }

        protected virtual void NotBusy()
        {
            IsBusy = false;
        }

        protected void Refreshing()
        {
            IsRefreshing = true;
        }

        protected void NotRefreshing()
        {
            IsRefreshing = false;
        }

        /// <summary>
        /// List view models override this to set HasRecords from their list.
        /// </summary>
        protected virtual void SetHasRecords()
        {
        }

        public void ShowLoading(string message)
        {
            // A null message is stored as empty, so the indicator still counts as shown; only
            // HideLoading stores null.
            _loadingMessage = message ?? string.Empty;
        }

        public void HideLoading()
        {
            _loadingMessage = null;
        }

        /// <summary>
        /// The shorter overloads fill in defaults: no title, and "OK" as the button text.
        /// </summary>
        public Task DisplayAlertAsync(string message)
        {
            return DisplayAlertAsync(string.Empty, message, "OK");
        }

        public Task DisplayAlertAsync(string title, string message)
        {
            return DisplayAlertAsync(title, message, "OK");
        }

        public Task DisplayAlertAsync(string title, string message, string cancel)
        {
            return OnMainThreadAsync(() => MainPage.DisplayAlert(title, message, cancel));
        }

        public Task<bool> DisplayQuestionAsync(string title, string message)
        {
            // The buttons default to "Sim" and "Não"; the task's result is true when the accept
            // button is pressed.
            return DisplayQuestionAsync(title, message, "Sim", "Não");
        }

        public Task<bool> DisplayQuestionAsync(string title, string message, string accept, string cancel)
        {
            return OnMainThreadAsync(() => MainPage.DisplayAlert(title, message, accept, cancel));
        }

        public Task<string> DisplayActionSheetAsync(string title, string cancel, string destruction, params string[] buttons)
        {
            return OnMainThreadAsync(() => MainPage.DisplayActionSheet(title, cancel, destruction, buttons));
        }

        /// <summary>
        /// The error, success and warning variants differ only in name: each shows the same plain
        /// alert with an OK button.
        /// </summary>
        public Task DisplayErrorAlert(string title, string message)
        {
            return DisplayAlertAsync(title, message, "OK");
        }

        public Task DisplaySuccessAlert(string title, string message)
        {
            return DisplayAlertAsync(title, message, "OK");
        }

        public Task DisplayWarningAlert(string title, string message)
        {
            return DisplayAlertAsync(title, message, "OK");
        }

        /// <summary>
        /// Read on every call, so alerts go to whatever page is the application's main page at that
        /// moment; one must be set before any alert is shown.
        /// </summary>
        private static Page MainPage => Xamarin.Forms.Application.Current.MainPage;

        private static Task OnMainThreadAsync(Func<Task> show)
        {
            // Off the UI thread, the dialog is marshalled to the main thread. On it, show runs
            // directly, so the returned task is the dialog's own.
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(show) : show();
        }

        private static Task<T> OnMainThreadAsync<T>(Func<Task<T>> show)
        {
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(show) : show();
        }
    }
}
