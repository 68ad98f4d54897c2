/*
 * Screen model for card recharge. The constructor sets the title and resolves the navigation
 * service and device from the container. Two lazily created commands then push either the card
 * list or the recharge statement screen. Each command's Execute method returns early when IsBusy
 * is set, wraps the push in Busy()/NotBusy(), and shows any AppException message in an alert on
 * the main thread. MinimizeApp forwards to the resolved device.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Autofac;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    public class RecargaCartaoViewModel: NavigationViewModel, INotifyPropertyChanged
    {
        private IDevice _deviceInstance;
        /// <summary>
        /// The setter skips equal values, so change notification fires only on an actual change,
        /// under the property's own name.
        /// </summary>
        private IDevice _device { get => _deviceInstance; set { if (Equals(_deviceInstance, value)) return; _deviceInstance = value; OnPropertyChanged(nameof(_device)); } }
        #region Construtor

        public RecargaCartaoViewModel()
        {            
            Title = "Recarga de cartão";
            // Resolution runs on a pool thread, but Wait() blocks the constructor until both
            // services are assigned, so commands and MinimizeApp can use them once construction
            // returns.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _device = IoCContainer.Container.Resolve<IDevice>();
            }).Wait();            
        }

        #endregion
        public void MinimizeApp()
        {            
            _device.MinimizeApp();
        }
        #region Command Meus Cartões
        /// <summary>
        /// The command is built on first access and cached, so bindings reuse one instance.
        /// </summary>
        public ICommand MeusCartoesCommand => _meusCartoesCommand ?? (_meusCartoesCommand = new Command(async () => await ExecuteMeusCartoesCommand()));
        private ICommand _meusCartoesCommand;

        public virtual async Task ExecuteMeusCartoesCommand()
        {
            // A second tap while a navigation is still running is ignored here.
            if (IsBusy) return;

            try
            {
                Busy();

                await NavigationService.PushAsync(new CartoesViewModel());

                // Only AppException is caught below; other exception types propagate from the
                // awaited task.
                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();
                // The alert is marshalled to the UI thread because the exception may surface after
                // an await on another thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }

        }
        #endregion

        #region Extrato Recarga Command
        public ICommand ExtratoRecargaCommand => _extratoRecargaCommand ?? (_extratoRecargaCommand = new Command(async () => await ExecuteExtratoRecargaCommand()));
        private ICommand _extratoRecargaCommand;

        /// <summary>
        /// Follows the same busy-guard and alert pattern as ExecuteMeusCartoesCommand, targeting
        /// the statement screen.
        /// </summary>
        public virtual async Task ExecuteExtratoRecargaCommand()
        {
            if (IsBusy) return;

            try
            {
                Busy();

                await NavigationService.PushAsync(new ExtratoRecargaViewModel());

                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }
        #endregion

    }
}
