/*
 * Provides the shared state for login screens: bound Username and Password fields, the navigation
 * service resolved in the constructor, and two commands. LoginCommand and ForgotPasswordCommand
 * are created on first read. Each calls a virtual method that finishes at once without doing
 * anything, so the actual behavior comes from overrides in derived classes.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Login
{
    public class BaseLoginViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        public string Username
        {
            get => usernameField;
            set
            {
                if (string.Equals(usernameField, value, StringComparison.Ordinal))
                {
                    return;
                }
                usernameField = value;
                OnPropertyChanged(nameof(Username));
            }
        }
        private string usernameField;
        public string Password
        {
            get => passwordField;
            set
            {
                if (string.Equals(passwordField, value, StringComparison.Ordinal))
                {
                    return;
                }
                passwordField = value;
                OnPropertyChanged(nameof(Password));
            }
        }
        private string passwordField;

        public BaseLoginViewModel()
        {
            NavigationService = IoCContainer.Container.Resolve<INavigationService>();
        }

        /// <summary>
        /// The command is cached after first access and calls the virtual method, so an override is
        /// picked up without rebuilding the command.
        /// </summary>
        public ICommand LoginCommand => _loginCommand ?? (_loginCommand = new Command(async () => await ExecuteLoginCommand()));
        private ICommand _loginCommand;
        public virtual async Task ExecuteLoginCommand()
        {
            // Completes immediately; Task.FromResult(0) only gives the async method something to
            // await.
            await Task.FromResult(0);
        }

        /* Esqueci a senha */
        public ICommand ForgotPasswordCommand => _forgotPasswordCommand ?? (_forgotPasswordCommand = new Command(async () => await ExecuteForgotPasswordCommand()));
        private ICommand _forgotPasswordCommand;
        /// <summary>
        /// Protected, unlike ExecuteLoginCommand, so outside code reaches it only through
        /// ForgotPasswordCommand.
        /// </summary>
        protected virtual async Task ExecuteForgotPasswordCommand()
        {
            await Task.FromResult(0);
        }
    }
}
