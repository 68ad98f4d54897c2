/*
 * Home-screen view model. The constructor resolves navigation, device, card, top-up, user and
 * re-registration services from the container, and waits for them. Inicializar copies the user's
 * `pedidosUsuario` capability from `GlobalResources.Current.Usuario` into the bindable
 * `PedidosUsuario` flag. The commands each push a new screen onto the navigation stack from the UI
 * thread: tickets, card menu and user orders. MinimizeApp hands off to the platform IDevice
 * service.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Inicio
{
    public class InicioViewModel : NavigationViewModel
    {
        private IDevice _deviceField;
        /// <summary>
        /// Raises PropertyChanged under the name "_device" only when a different instance is
        /// assigned.
        /// </summary>
        private IDevice _device
        {
            get => _deviceField;
            set
            {
                if (object.Equals(_deviceField, value))
                    return;
                _deviceField = value;
                OnPropertyChanged("_device");
            }
        }
        private IUsuarioServices _usuarioServices { get; set; }
        private IRecadastramentoService _recadastramentoService { get; set; }
        private ICartaoServices _cartaoServices { get; set; }
        protected IRecargaServices _recargaServices { get; set; }
        private bool _pedidosUsuario { get; set; }
        /// <summary>
        /// Bindable flag read from the logged-in user's top-up settings. PropertyChanged fires only
        /// when the value actually changes.
        /// </summary>
        public bool PedidosUsuario
        {
            get => _pedidosUsuario;
            set
            {
                if (_pedidosUsuario == value)
                    return;
                _pedidosUsuario = value;
                OnPropertyChanged("PedidosUsuario");
            }
        }

        public InicioViewModel()
        {
            Title = "Início";
            // Wait blocks until all six dependencies are assigned, so commands and Inicializar
            // never see them unset.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _device = IoCContainer.Container.Resolve<IDevice>();
                _cartaoServices = IoCContainer.Container.Resolve<ICartaoServices>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
                _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();
            }).Wait();
        }

        /// <summary>
        /// Returns at once while IsBusy is set. The loading indicator is shown before Busy, and the
        /// finally block hides it, clears the busy state and calls SetHasRecords whether or not an
        /// AppException occurred.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                // Requires a logged-in user whose `funcionalidade.recarga` chain is populated in
                // GlobalResources.
                PedidosUsuario = GlobalResources.Current.Usuario.funcionalidade.recarga.pedidosUsuario;
            }
            catch (AppException ex)
            {
                HideLoading();
                await DisplayAlertAsync("Atenção!", ex.Message, "OK");
            }
            finally
            {
                HideLoading();
                NotBusy();
                SetHasRecords();
            }
        }

        #region Tickets Command

        ICommand _ticketsCommand;
        public ICommand TicketsCommand
        {
            get => _ticketsCommand ?? (_ticketsCommand = new Command(async () => await ExecuteTicketsCommand()));
        }

        public virtual async Task ExecuteTicketsCommand()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                int numeroPraca = GlobalResources.Current.Praca.id;
               
                // The null-conditional on AppClient lets a missing client reach the comparison
                // instead of throwing. A matching Barcas code passes true to TicketsViewModel.
                await NavigationService.PushAsync(new ViewModel.Ticket.TicketsViewModel(GlobalResources.Current.AppClient?.Codigo == Infra.Business.Entities.Enums.AppClientEnum.Barcas.Codigo)); ;
         });
        }
        #endregion

        #region MenuCartoes Command

        ICommand _menucartoesCommand;
        public ICommand MenuCartoesCommand
        {
            get => _menucartoesCommand ?? (_menucartoesCommand = new Command(async () => await ExecuteMenuCartoesCommand()));
        }

        public virtual async Task ExecuteMenuCartoesCommand()
        {
            // BeginInvokeOnMainThread makes the push run on the UI thread, after this method has
            // already returned.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PushAsync(new MenuCartaoViewModel()); ;
            });
        }

        #endregion

        #region PedidosUsuario Command

        ICommand _pedidoUsuario;
        public ICommand PedidosUsuarioCommand
        {
            get => _pedidoUsuario ?? (_pedidoUsuario = new Command(async () => await ExecutePedidosUsuarioCommand()));
        }

        public virtual async Task ExecutePedidosUsuarioCommand()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Opens the user-orders screen. PedidosUsuario, set in Inicializar, is the flag a
                // view can bind to for this option.
                await NavigationService.PushAsync(new PedidosUsuarioViewModel());
            });
        }

        #endregion

        /// <summary>
        /// Requires the constructor to have resolved `_device`.
        /// </summary>
        public void MinimizeApp()
         => _device.MinimizeApp();
    }
}
