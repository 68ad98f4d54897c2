/*
 * Backs a popup that shows a link taken from a ConsultarSiteDTO and offers three actions: open a
 * URL with the device's default handler, close the popup, or close it and start student
 * re-registration. The constructor stores the DTO, creates the MenuCartaoViewModel used for
 * re-registration and resolves the navigation and user services from the container. Inicializar
 * must then run to copy the link into the bindable link property.
 */
using Autofac;
using Autofac.Core;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    public class RedirecionamentoSiteViewModel : NavigationViewModel
    {
		private Melnoza.BrinoTra.Infra.Business.Interfaces.Domain.IUsuarioServices _usuarioServicesInstance;

        private Melnoza.BrinoTra.Infra.Business.Entities.ConsultarSiteDTO _consultarSite;

        /// <summary>
        /// Created once per popup and used only to run its re-registration command.
        /// </summary>
        private Melnoza.BrinoTra.Application.ViewModel.Inicio.MenuCartaoViewModel _viewModel;

        private string _link;

        private System.Windows.Input.ICommand _cancelarCommand;

        private System.Windows.Input.ICommand _recadastramentoCommand;

        /// <summary>
        /// Set once by InitializeIoC from the container.
        /// </summary>
        protected IUsuarioServices _usuarioServices {
            get { return _usuarioServicesInstance; }
            set {
                if (Equals(_usuarioServicesInstance, value))
                    return;
                _usuarioServicesInstance = value;
                OnPropertyChanged("_usuarioServices");
            }
        }

        private ConsultarSiteDTO ConsultarSite {
            get { return _consultarSite; }
            set {
                if (Equals(_consultarSite, value))
                    return;
                _consultarSite = value;
                OnPropertyChanged("ConsultarSite");
            }
        }

        private MenuCartaoViewModel viewModel {
            get { return _viewModel; }
            set {
                if (Equals(_viewModel, value))
                    return;
                _viewModel = value;
                OnPropertyChanged("viewModel");
            }
        }

        /// <summary>
        /// Bound URL text, filled from ConsultarSite.valorParam by Inicializar and null until then.
        /// </summary>
        public string link {
            get { return _link; }
            set {
                if (string.Equals(_link, value, StringComparison.Ordinal))
                    return;
                _link = value;
                OnPropertyChanged("link");
            }
        }

        public RedirecionamentoSiteViewModel(ConsultarSiteDTO consultarSiteDTO)
        {
            Title = "Recadastro de Benefício";
            ConsultarSite = consultarSiteDTO;
            viewModel = new MenuCartaoViewModel();
            // Resolves NavigationService, which the cancel and re-registration commands both rely
            // on.
            InitializeIoC();
        }

        private void InitializeIoC()
        {
            NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
        }

        public async Task Inicializar()
        {
            // Returns early while busy; requires the non-null ConsultarSite given to the
            // constructor.
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                link = ConsultarSite.valorParam;
                HideLoading();
                NotBusy();
            }
            catch (AppException appEx)
            {
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", appEx.Message, "OK"));
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        /// <summary>
        /// Built anew on every read, unlike the cached commands below, and takes the URL as its
        /// command parameter. A null or relative string makes the Uri constructor throw, and that
        /// message is shown in an alert instead of opening anything.
        /// </summary>
        public ICommand ClickCommand =>
            new Command<string>(async (url) =>
            {
                try
                {
                    await Launcher.OpenAsync(new Uri(url));
                }
                catch (Exception ex)
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                }
            });

        public ICommand CancelarCommand =>
            _cancelarCommand ?? (_cancelarCommand = new Command(async () => await ExecuteCancelarCommand()));

        /// <summary>
        /// Closes the popup on the main thread without waiting for it to finish.
        /// </summary>
        public virtual async Task ExecuteCancelarCommand()
        {
            Device.BeginInvokeOnMainThread(async () => await NavigationService.PopPopupAsync());
        }

        public ICommand RecadastramentoCommand =>
            _recadastramentoCommand ?? (_recadastramentoCommand = new Command(async () => await RecadastroEstudantilCommand()));

        /// <summary>
        /// The popup close is only queued, not awaited, so the re-registration command may start
        /// before the popup has gone.
        /// </summary>
        public virtual async Task RecadastroEstudantilCommand()
        {
            Device.BeginInvokeOnMainThread(async () => await NavigationService.PopPopupAsync());
            HideLoading();
            await viewModel.ExecuteRecadastroEstudantilCommand();
        }
    }
}
