/*
 * A Xamarin.Forms view model for a screen titled "Distância", holding the school and card passed
 * in at construction, plus two Dados objects for the student and school addresses. The constructor
 * resolves the navigation and recadastramento services from the Autofac container before any
 * command can use them. Inicializar runs distance validation inside a loading and busy window and
 * shows any AppException in an alert. The forward command branches on IsAuthorized: when not
 * authorized, it asks the user either to finish, which goes back to the start page, or to change
 * school, which pops back.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Forms;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Data.Web;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Data.DB;
using Xamarin.Essentials;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System.Net.Http;
using System.Net;
using Plugin.FilePicker;
using Plugin.Media.Abstractions;
using Plugin.FilePicker.Abstractions;
using static System.Net.WebRequestMethods;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    /// <summary>
    /// A bindable title and description pair whose setters compare ordinally, so assigning
    /// identical text raises no PropertyChanged and causes no UI refresh.
    /// </summary>
    public class Dados : INotifyPropertyChanged
    {
        #region - Objetos -        
        private string _titulo;
        public string Titulo { get => _titulo; set { if (string.Equals(_titulo, value, StringComparison.Ordinal)) return; _titulo = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Titulo))); } }
        private string _desc;
        public string Desc { get => _desc; set { if (string.Equals(_desc, value, StringComparison.Ordinal)) return; _desc = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Desc))); } }
        #endregion

        #region - Eventos -
        public event PropertyChangedEventHandler PropertyChanged;      
        #endregion

        #region - Métodos -
        /// <summary>
        /// Copies the handler to a local before the null check, so a subscriber removed between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, eventArgs);
            }
        }
        #endregion
    }
    public class DisponibilizarBeneficioViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        #region - Serviços -
        private IRecadastramentoService _recadastramentoService;
        #endregion

        #region - Objetos -        
        private OrganizacaoDTO _escola;
        /// <summary>
        /// Uses object.Equals, so for a DTO without overridden equality only a different reference
        /// raises the notification.
        /// </summary>
        public OrganizacaoDTO Escola { get => _escola; set { if (Equals(_escola, value)) return; _escola = value; OnPropertyChanged(nameof(Escola)); } }
        private CartaoDTO _cartao;
        public CartaoDTO Cartao { get => _cartao; set { if (Equals(_cartao, value)) return; _cartao = value; OnPropertyChanged(nameof(Cartao)); } }
        private Dados _enderecoAluno;
        public Dados EnderecoAluno { get => _enderecoAluno; set { if (Equals(_enderecoAluno, value)) return; _enderecoAluno = value; OnPropertyChanged(nameof(EnderecoAluno)); } }
        private Dados _enderecoEscola;
        public Dados EnderecoEscola { get => _enderecoEscola; set { if (Equals(_enderecoEscola, value)) return; _enderecoEscola = value; OnPropertyChanged(nameof(EnderecoEscola)); } }
        private ConsultarDistanciaDTO _consultarDistancia;
        public ConsultarDistanciaDTO ConsultarDistancia { get => _consultarDistancia; set { if (Equals(_consultarDistancia, value)) return; _consultarDistancia = value; OnPropertyChanged(nameof(ConsultarDistancia)); } }
        private bool _isAuthorized;
        /// <summary>
        /// Read by ExecuteNavigateFowardCommand to choose between proceeding and asking the user to
        /// finish or change school.
        /// </summary>
        public bool IsAuthorized
        {
            get { return _isAuthorized; }
            set
            {
                if (_isAuthorized == value)
                    return;

                _isAuthorized = value;
                OnPropertyChanged(nameof(IsAuthorized));
            }
        }
        private string _textButtonFoward;
        public string TextButtonFoward { get => _textButtonFoward; set { if (string.Equals(_textButtonFoward, value, StringComparison.Ordinal)) return; _textButtonFoward = value; OnPropertyChanged(nameof(TextButtonFoward)); } }
        #endregion

        /// <summary>
        /// Assigning a new DTO and then the argument raises the notification twice; if the argument
        /// is null, the property ends up null, because Equals(newInstance, null) is false.
        /// </summary>
        public DisponibilizarBeneficioViewModel(OrganizacaoDTO escola, CartaoDTO cartao)
        {
            Title = "Distância";
            // Must run before any command executes, because the commands dereference
            // NavigationService.
            InitializeIoC();
            Escola = new OrganizacaoDTO();
            Escola = escola;
            Cartao = new CartaoDTO();
            Cartao = cartao;
        }

        #region - Métodos -
        /// <summary>
        /// Returns at once while IsBusy is set, so repeated calls during loading are ignored. Only
        /// AppException is caught; other exceptions reach the caller, but the finally block still
        /// hides the loading indicator and clears the busy state.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");

                Busy();

                // Called again in finally, so it also runs after NotBusy has cleared the busy
                // state.
                SetHasRecords();

                await ValidarDistancia();

            }
            catch (AppException ex)
            {
                // The alert is dispatched to the main thread, so it is shown on the UI thread
                // whichever thread the catch runs on.
                Device.BeginInvokeOnMainThread(async () => { await DisplayAlertAsync("Atenção!", ex.Message, "OK"); });
            }
            finally
            {
                HideLoading();
                NotBusy();
                SetHasRecords();
            }
        }
        /// <summary>
        /// Resolves on a thread-pool thread and blocks on Wait, so both fields are set when the
        /// constructor returns; a failed Resolve surfaces as an AggregateException from Wait.
        /// </summary>
        private void InitializeIoC()
        {
            Task.Run(() =>
            {               
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();                
                _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();                
            }).Wait();
        }
        private async Task ValidarDistancia()
        {
        }

        #region - Comandos -
        /// <summary>
        /// Created on first access and cached in the backing field, so bindings always see the same
        /// command instance.
        /// </summary>
        public ICommand NavigateBackCommand => _navigateBackCommand ?? (_navigateBackCommand = new Command(async () => await ExecuteNavigateBackCommand()));
        private ICommand _navigateBackCommand;
        /// <summary>
        /// The returned task completes once the pop is queued; PopAsync is awaited inside the
        /// main-thread callback, so awaiting this method does not wait for navigation to finish.
        /// </summary>
        public virtual async Task ExecuteNavigateBackCommand()
        {
            Device.BeginInvokeOnMainThread(async () => 
            {
            await NavigationService.PopAsync();
            });
        }


        /// <summary>
        /// Cached lazily in the same way as NavigateBackCommand.
        /// </summary>
        public ICommand NavigateFowardCommand => _navigateFowardCommand ?? (_navigateFowardCommand = new Command(async () => await ExecuteNavigateFowardCommand()));
        private ICommand _navigateFowardCommand;
        public virtual async Task ExecuteNavigateFowardCommand()
        {
            if (IsAuthorized)
            {
                Device.BeginInvokeOnMainThread(async () => 
                {
                });
                
            }
            else
            {
                // A true answer replaces the detail page with a new InicioViewModel; a false
                // answer pops this page so the previous screen, where the school is chosen, is
                // shown again.
                if (await DisplayQuestionAsync("Atenção!", "O benefício não está disponível para a escola escolhida.", "Terminar", "Mudar Escola"))
                {
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        NavigationService.SwitchDetailPage(new InicioViewModel());
                    });                           
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () => 
                    {
                        await NavigationService.PopAsync();
                    });
                }
            }
        }
        #endregion

        #endregion        
    }
}
