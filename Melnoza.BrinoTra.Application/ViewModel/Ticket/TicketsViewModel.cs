/*
 * Backs the ticket hub screen, where each command opens another ticket screen by pushing a new
 * view model onto the navigation stack. The constructor picks the title from the barca flag and
 * blocks on a background task that resolves the navigation and device services, so both are set
 * when construction returns. Each handler returns while IsBusy is set, shows a loader and marks
 * busy. Most then queue the push on the main thread and at once clear busy and the loader, without
 * waiting for the push. On an AppException each handler clears busy and queues an alert on the
 * main thread.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.Services;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Library;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Forms;
using Plugin.Clipboard;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    public class TicketsViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        public bool IsBarca
        {
            get => _isBarca;
            set
            {
                if (_isBarca == value) return;
                _isBarca = value;
                OnPropertyChanged("IsBarca");
            }
        }

        /// <summary>
        /// This is a private property with a field-like name that wraps _deviceService; the setter
        /// skips assigning the same instance and notifies under the name "_device".
        /// </summary>
        private IDevice _device
        {
            get => _deviceService;
            set
            {
                if (object.Equals(_deviceService, value)) return;
                _deviceService = value;
                OnPropertyChanged("_device");
            }
        }

        public TicketsViewModel(bool barca)
        {
            // The flag is stored before the title is chosen, and it is later passed on to the
            // MeusTickets and Extrato screens.
            this.IsBarca = barca;
            if (!this.IsBarca)
                this.Title = "Ticket";
            else
                this.Title = "Ferry Boat - Ticket";

            // Wait blocks the constructor until both services are resolved, so MinimizeApp and the
            // commands can use them right after construction.
            Task.Run(() =>
            {
                this.NavigationService = IoCContainer.Container.Resolve<INavigationService>();

                this._device = IoCContainer.Container.Resolve<IDevice>();
            }).Wait();
        }

        /// <summary>
        /// This relies on the constructor having resolved the device service; it simply forwards
        /// the call.
        /// </summary>
        public void MinimizeApp()
        {
            this._device.MinimizeApp();
        }

        #region Meus Tickets

        /// <summary>
        /// The command is built lazily on first access and cached in its field, so repeated
        /// bindings share one instance.
        /// </summary>
        public ICommand MeusTicketsCommand => _meusTicketsCommand ?? (_meusTicketsCommand = new Command(
            async () => await ExecuteMeusTicketsCommand()));

        public virtual async Task ExecuteMeusTicketsCommand()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();

                // The push is queued rather than awaited, so the NotBusy and HideLoading calls
                // below run at once, usually before the new page appears. An exception raised
                // inside the queued lambda does not reach this try block.
                Device.BeginInvokeOnMainThread(async () => { await NavigationService.PushAsync(new MeusTicketsViewModel(IsBarca)); });
                this.NotBusy();
                this.HideLoading();
            }
            catch (AppException ex)
            {
                // Busy is cleared before the alert is queued, so the hub's commands respond again
                // even while the alert is open.
                this.NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }
        #endregion

        #region Comprar Ticket

        public ICommand ComprarTicketsCommand => _comprarTicketsCommand ?? (_comprarTicketsCommand = new Command(
            async () => await ExecuteComprarTicketsCommand()));

        public virtual async Task ExecuteComprarTicketsCommand()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();

                //WORKAROUND para corrigir o bug do Modal não exibir o LOADER

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Unlike the MeusTickets and Extrato entries, this screen is created without
                    // the barca flag.
                    await NavigationService.PushAsync(new LinhasTarifasViewModel());
                });
                this.NotBusy();
                this.HideLoading();

            }
            catch (AppException ex)
            {
                this.NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion

        #region Comprar Ticket Hora Marcada Veiculo

        public ICommand ComprarTicketsHoraMarcadaVeiculoCommand => _comprarTicketsHoraMarcadaVeiculoCommand ?? (_comprarTicketsHoraMarcadaVeiculoCommand = new Command(
        async () => await ExecuteComprarTicketsHoraMarcadaVeiculoCommand()));

        public virtual async Task ExecuteComprarTicketsHoraMarcadaVeiculoCommand()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");    
                this.Busy();

                //WORKAROUND para corrigir o bug do Modal não exibir o LOADER
                Device.BeginInvokeOnMainThread(async () =>
                {
                    TrechosHoraMarcadaViewModel viewModel = new TrechosHoraMarcadaViewModel();
                    // The view model is configured before it is pushed; this entry passes true,
                    // false and the other TrechosHoraMarcadaViewModel entry below passes the
                    // reverse.
                    viewModel.ParametrizarCompra(true, false);
                    await NavigationService.PushAsync(viewModel);
                });
                this.NotBusy();
                this.HideLoading();
            }
            catch (AppException ex)
            {
                this.NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }
        #endregion

        #region Comprar Ticket Hora Marcada Pedestre

        public ICommand ComprarTicketsHoraMarcadaPedestreCommand => _comprarTicketsHoraMarcadaPedestreCommand ?? (_comprarTicketsHoraMarcadaPedestreCommand = new Command(
            async () => await ExecuteComprarTicketsHoraMarcadaPedestreCommand()));

        public virtual async Task ExecuteComprarTicketsHoraMarcadaPedestreCommand()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();

                //WORKAROUND para corrigir o bug do Modal não exibir o LOADER
                Device.BeginInvokeOnMainThread(async () =>
                {
                    TrechosHoraMarcadaViewModel viewModel= new TrechosHoraMarcadaViewModel();
                    // This mirrors the entry above with the two arguments swapped, so the same
                    // screen type opens in its other mode.
                    viewModel.ParametrizarCompra(false, true);
                    await NavigationService.PushAsync(viewModel);
                });
                this.NotBusy();
                this.HideLoading();
            }
            catch (AppException ex)
            {
                this.NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }
        #endregion

        #region Comprar Ticket Avulso

        public ICommand ComprarTicketsAvulsoCommand => _comprarTicketsAvulsoCommand ?? (_comprarTicketsAvulsoCommand = new Command(
        async () => await ExecuteComprarTicketsAvulsoCommand()));

        public virtual async Task ExecuteComprarTicketsAvulsoCommand()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();

                //WORKAROUND para corrigir o bug do Modal não exibir o LOADER
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // TrechosAvulsoViewModel resolves its own services in its constructor, so
                    // nothing needs to be passed in.
                    await NavigationService.PushAsync(new TrechosAvulsoViewModel());
                });
                this.NotBusy();
                this.HideLoading();
            }
            catch (AppException ex)
            {
                this.NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }
        #endregion

        #region Comprar Ticket Fila Virtual

        public ICommand ComprarTicketsFilaVirtualCommand => _comprarTicketsFilaVirtualCommand ?? (_comprarTicketsFilaVirtualCommand = new Command(
        async () => await ExecuteComprarTicketsFilaVirtualCommand()));

        public virtual async Task ExecuteComprarTicketsFilaVirtualCommand()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();

                // Here the push is awaited directly instead of being queued, so busy and the
                // loader are cleared only after navigation completes, and an AppException from the
                // push reaches the catch.
                await NavigationService.PushAsync(new TrechosFilaVirtualViewModel());

                this.NotBusy();
                this.HideLoading();
            }
            catch (AppException ex)
            {
                this.NotBusy();
                // Only this handler also hides the loader in its catch, because the loader is
                // still visible when the awaited push fails.
                this.HideLoading();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    
                });
            }
        }
        #endregion
        #region Extrato Ticket

        public ICommand ExtratoTicketsCommand => _extratoTicketsCommand ?? (_extratoTicketsCommand = new Command(
            async () => await ExecuteExtratoTicketsCommand()));

        public virtual async Task ExecuteExtratoTicketsCommand()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();

                //WORKAROUND para corrigir o bug do Modal não exibir o LOADER

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The barca flag is passed on, as it is for MeusTicketsViewModel.
                    await NavigationService.PushAsync(new ExtratoTicketsViewModel(IsBarca));

                });
                this.NotBusy();
                this.HideLoading();

            }
            catch (AppException ex)
            {
                this.NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion

        #region Variaveis

        private bool _isBarca;
        /// <summary>
        /// Backing field of the private _device property, set once by the constructor.
        /// </summary>
        private IDevice _deviceService;
        private ICommand _meusTicketsCommand;
        private ICommand _comprarTicketsCommand;
        private ICommand _comprarTicketsHoraMarcadaVeiculoCommand;
        private ICommand _comprarTicketsHoraMarcadaPedestreCommand;
        private ICommand _comprarTicketsAvulsoCommand;
        private ICommand _comprarTicketsFilaVirtualCommand;
        private ICommand _extratoTicketsCommand;
        #endregion
    }
}
