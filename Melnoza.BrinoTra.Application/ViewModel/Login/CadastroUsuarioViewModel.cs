/*
 * Backs a user sign-up form in which each text input has a value property and a paired error
 * string, and every setter raises PropertyChanged only when the value changes. Commands bound to
 * the view fill the address from a postal code, pick a state and a city, show the terms and
 * submit. Each constructor first resolves its services from the Autofac container, and Inicializar
 * then loads the state list. On submit, ExecuteCadastrarCommand runs ValidarFormulario, which
 * rewrites every error string and reruns the birth-date check in CompletedCommandExecuted. It then
 * registers either with a password or with the social id given to the Facebook or Google
 * constructor. When the password path authenticates, it also stores login, parameters and the
 * Praca id in GlobalResources and the app cache, then navigates on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.Services;
using Melnoza.BrinoTra.Application.ViewModel.Endereco;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Business.Utils;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Login
{
    /// <summary>
    /// Title, NavigationService, IsBusy, Busy/NotBusy, ShowLoading/HideLoading and
    /// DisplayAlertAsync are not declared here and come from NavigationViewModel. Every command
    /// below checks IsBusy first, so a second tap while one runs returns without doing anything.
    /// </summary>
    public class CadastroUsuarioViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        #region Scope

        #region Server-Side Services

        IUsuarioServices usuarioServices;
        /// <summary>
        /// The setter is run by InitializeIoC inside Task.Run, so this PropertyChanged, and the one
        /// for _enderecoServices, is raised on a thread-pool thread and not on the UI thread.
        /// </summary>
        protected IUsuarioServices _usuarioServices
        {
            get => usuarioServices;
            set
            {
                if (object.Equals(usuarioServices, value))
                    return;

                usuarioServices = value;
                OnPropertyChanged();
            }
        }

        IEnderecoServices enderecoServices;
        protected IEnderecoServices _enderecoServices
        {
            get => enderecoServices;
            set
            {
                if (object.Equals(enderecoServices, value))
                    return;

                enderecoServices = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Used only for the app cache: the login email after a password sign-up and the Praca id
        /// after any successful authentication.
        /// </summary>
        protected IAppServices _appServices;

        /// <summary>
        /// Resolved in InitializeIoC and used only by CarregarParametrizacao, to fetch
        /// ParametrosBarcas when the Praca id is 1.
        /// </summary>
        ICadastrosOperacionaisService _cadastrosOperacionaisService;

        /// <summary>
        /// Backing field for Aceito. Its setter also recolours ColorAceite, so change it through
        /// the property and not directly.
        /// </summary>
        private bool _aceito;
        /// <summary>
        /// Static and shared by all instances. Each of the three constructors copies it into Title.
        /// </summary>
        private static string PageTitle = "Cadastro";
        private Color _colorAceite;

        #endregion

        #region Client-Side Services

        /// <summary>
        /// A public field and not a notifying property. It is set once in InitializeIoC, and
        /// ExecuteCidadeCommand uses it to hide the keyboard before the city popup opens.
        /// </summary>
        public IKeyboardHelper KeyboardHelper;

        #endregion

        #region Member objects

        /// <summary>
        /// Each error string starts empty. ValidarFormulario treats an empty error as a valid field
        /// and any text as a failure.
        /// </summary>
        private string estadoErro = string.Empty;

        /// <summary>
        /// Stays null until CarregarEstados assigns a fresh collection. Estado may also be set
        /// without reference to this list, by BuscarEnderecoCep.
        /// </summary>
        ObservableCollection<EstadoDTO> estados;
        EstadoDTO estado;

        ObservableCollection<CidadeDTO> cidades;
        CidadeDTO cidade;

        private string cidadeErro = string.Empty;

        private string cpf = string.Empty;
        private string cpfErro = string.Empty;

        private string nome = string.Empty;
        private string nomeErro = string.Empty;

        private string dataNascimento = string.Empty;
        private string dataNascimentoErro = string.Empty;

        private string nomeResponsavel = string.Empty;
        private string nomeResponsavelErro = string.Empty;

        private string cpfResponsavel = string.Empty;
        private string cpfResponsavelErro = string.Empty;

        private string email = string.Empty;
        private string emailErro = string.Empty;

        private string confirmacaoEmail = string.Empty;
        private string confirmacaoEmailErro = string.Empty;

        private string senha = string.Empty;
        private string senhaErro = string.Empty;

        private string senhaConfirmacao = string.Empty;
        private string senhaConfirmacaoErro = string.Empty;

        private string telefone = string.Empty;
        private string telefoneErro = string.Empty;

        private string logradouro = string.Empty;
        private string logradouroErro = string.Empty;

        private string numero = string.Empty;
        private string numeroErro = string.Empty;

        private string complemento = string.Empty;
        private string complementoErro = string.Empty;

        private string bairro = string.Empty;
        private string bairroErro = string.Empty;

        private string cep = string.Empty;
        private string cepErro = string.Empty;

        /// <summary>
        /// Like every property in this class, the setter returns early on an equal value, so
        /// bindings see PropertyChanged only on a real change. Reference types compare with
        /// object.Equals, and strings compare ordinally, so a change of letter case alone counts as
        /// a change.
        /// </summary>
        public ObservableCollection<EstadoDTO> Estados
        {
            get => estados;
            set
            {
                if (object.Equals(estados, value))
                    return;

                estados = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set by the bound picker or by BuscarEnderecoCep. ValidarFormulario requires it to be
        /// non-null, and ExecuteCidadeCommand refuses to open the city popup without it.
        /// </summary>
        public EstadoDTO Estado
        {
            get => estado;
            set
            {
                if (object.Equals(estado, value))
                    return;

                estado = value;
                OnPropertyChanged();
            }
        }

        public string EstadoErro
        {
            get => estadoErro;
            set
            {
                if (string.Equals(estadoErro, value, StringComparison.Ordinal))
                    return;

                estadoErro = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<CidadeDTO> Cidades
        {
            get => cidades;
            set
            {
                if (object.Equals(cidades, value))
                    return;

                cidades = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set from the city popup through CidadeVM_OnSelected, or by a matching postal-code
        /// lookup, and cleared by EstadoCommand. It is sent as an object to both registration
        /// calls.
        /// </summary>
        public CidadeDTO Cidade
        {
            get => cidade;
            set
            {
                if (object.Equals(cidade, value))
                    return;

                cidade = value;
                OnPropertyChanged();
            }
        }

        public string CidadeErro
        {
            get => cidadeErro;
            set
            {
                if (string.Equals(cidadeErro, value, StringComparison.Ordinal))
                    return;

                cidadeErro = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Required, and checked with BRDocumentsUtils.IsCPFValid once it is non-blank. The text
        /// goes to the service exactly as typed.
        /// </summary>
        public string CPF
        {
            get => cpf;
            set
            {
                if (string.Equals(cpf, value, StringComparison.Ordinal))
                    return;

                cpf = value;
                OnPropertyChanged();
            }
        }

        public string CPFErro
        {
            get => cpfErro;
            set
            {
                if (string.Equals(cpfErro, value, StringComparison.Ordinal))
                    return;

                cpfErro = value;
                OnPropertyChanged();
            }
        }

        public string Nome
        {
            get => nome;
            set
            {
                if (string.Equals(nome, value, StringComparison.Ordinal))
                    return;

                nome = value;
                OnPropertyChanged();
            }
        }

        public string NomeErro
        {
            get => nomeErro;
            set
            {
                if (string.Equals(nomeErro, value, StringComparison.Ordinal))
                    return;

                nomeErro = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Free text that CompletedCommandExecuted parses as day/month/year split on '/'. The raw
        /// string, not a parsed date, is what goes to CadastrarUsuario.
        /// </summary>
        public string DataNascimento
        {
            get => dataNascimento;
            set
            {
                if (string.Equals(dataNascimento, value, StringComparison.Ordinal))
                    return;

                dataNascimento = value;
                OnPropertyChanged();
            }
        }

        public string DataNascimentoErro
        {
            get => dataNascimentoErro;
            set
            {
                if (string.Equals(dataNascimentoErro, value, StringComparison.Ordinal))
                    return;

                dataNascimentoErro = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// NomeResponsavel and CpfResponsavel are required only while ControleParentalIdade is
        /// true. Only the password registration call sends them.
        /// </summary>
        public string NomeResponsavel
        {
            get => nomeResponsavel;
            set
            {
                if (string.Equals(nomeResponsavel, value, StringComparison.Ordinal))
                    return;

                nomeResponsavel = value;
                OnPropertyChanged();
            }
        }

        public string NomeResponsavelErro
        {
            get => nomeResponsavelErro;
            set
            {
                if (string.Equals(nomeResponsavelErro, value, StringComparison.Ordinal))
                    return;

                nomeResponsavelErro = value;
                OnPropertyChanged();
            }
        }

        public string CpfResponsavel
        {
            get => cpfResponsavel;
            set
            {
                if (string.Equals(cpfResponsavel, value, StringComparison.Ordinal))
                    return;

                cpfResponsavel = value;
                OnPropertyChanged();
            }
        }

        public string CpfResponsavelErro
        {
            get => cpfResponsavelErro;
            set
            {
                if (string.Equals(cpfResponsavelErro, value, StringComparison.Ordinal))
                    return;

                cpfResponsavelErro = value;
                OnPropertyChanged();
            }
        }

        public string Email
        {
            get => email;
            set
            {
                if (string.Equals(email, value, StringComparison.Ordinal))
                    return;

                email = value;
                OnPropertyChanged();
            }
        }

        public string EmailErro
        {
            get => emailErro;
            set
            {
                if (string.Equals(emailErro, value, StringComparison.Ordinal))
                    return;

                emailErro = value;
                OnPropertyChanged();
            }
        }

        public string ConfirmacaoEmail
        {
            get => confirmacaoEmail;
            set
            {
                if (string.Equals(confirmacaoEmail, value, StringComparison.Ordinal))
                    return;

                confirmacaoEmail = value;
                OnPropertyChanged();
            }
        }

        public string ConfirmacaoEmailErro
        {
            get => confirmacaoEmailErro;
            set
            {
                if (string.Equals(confirmacaoEmailErro, value, StringComparison.Ordinal))
                    return;

                confirmacaoEmailErro = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Senha and SenhaConfirmacao are required only when LoginSocialHabilitado is false. The
        /// social path neither validates them nor sends them.
        /// </summary>
        public string Senha
        {
            get => senha;
            set
            {
                if (string.Equals(senha, value, StringComparison.Ordinal))
                    return;

                senha = value;
                OnPropertyChanged();
            }
        }

        public string SenhaErro
        {
            get => senhaErro;
            set
            {
                if (string.Equals(senhaErro, value, StringComparison.Ordinal))
                    return;

                senhaErro = value;
                OnPropertyChanged();
            }
        }

        public string SenhaConfirmacao
        {
            get => senhaConfirmacao;
            set
            {
                if (string.Equals(senhaConfirmacao, value, StringComparison.Ordinal))
                    return;

                senhaConfirmacao = value;
                OnPropertyChanged();
            }
        }

        public string SenhaConfirmacaoErro
        {
            get => senhaConfirmacaoErro;
            set
            {
                if (string.Equals(senhaConfirmacaoErro, value, StringComparison.Ordinal))
                    return;

                senhaConfirmacaoErro = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Telefone and CEP are checked by string length, so mask characters such as brackets or
        /// dashes count toward the minimum.
        /// </summary>
        public string Telefone
        {
            get => telefone;
            set
            {
                if (string.Equals(telefone, value, StringComparison.Ordinal))
                    return;

                telefone = value;
                OnPropertyChanged();
            }
        }

        public string TelefoneErro
        {
            get => telefoneErro;
            set
            {
                if (string.Equals(telefoneErro, value, StringComparison.Ordinal))
                    return;

                telefoneErro = value;
                OnPropertyChanged();
            }
        }

        public string Logradouro
        {
            get => logradouro;
            set
            {
                if (string.Equals(logradouro, value, StringComparison.Ordinal))
                    return;

                logradouro = value;
                OnPropertyChanged();
            }
        }

        public string LogradouroErro
        {
            get => logradouroErro;
            set
            {
                if (string.Equals(logradouroErro, value, StringComparison.Ordinal))
                    return;

                logradouroErro = value;
                OnPropertyChanged();
            }
        }

        public string Numero
        {
            get => numero;
            set
            {
                if (string.Equals(numero, value, StringComparison.Ordinal))
                    return;

                numero = value;
                OnPropertyChanged();
            }
        }

        public string NumeroErro
        {
            get => numeroErro;
            set
            {
                if (string.Equals(numeroErro, value, StringComparison.Ordinal))
                    return;

                numeroErro = value;
                OnPropertyChanged();
            }
        }

        public string Complemento
        {
            get => complemento;
            set
            {
                if (string.Equals(complemento, value, StringComparison.Ordinal))
                    return;

                complemento = value;
                OnPropertyChanged();
            }
        }

        public string ComplementoErro
        {
            get => complementoErro;
            set
            {
                if (string.Equals(complementoErro, value, StringComparison.Ordinal))
                    return;

                complementoErro = value;
                OnPropertyChanged();
            }
        }

        public string Bairro
        {
            get => bairro;
            set
            {
                if (string.Equals(bairro, value, StringComparison.Ordinal))
                    return;

                bairro = value;
                OnPropertyChanged();
            }
        }

        public string BairroErro
        {
            get => bairroErro;
            set
            {
                if (string.Equals(bairroErro, value, StringComparison.Ordinal))
                    return;

                bairroErro = value;
                OnPropertyChanged();
            }
        }

        public string CEP
        {
            get => cep;
            set
            {
                if (string.Equals(cep, value, StringComparison.Ordinal))
                    return;

                cep = value;
                OnPropertyChanged();
            }
        }

        public string CEPErro
        {
            get => cepErro;
            set
            {
                if (string.Equals(cepErro, value, StringComparison.Ordinal))
                    return;

                cepErro = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only after a social constructor. It makes validation skip the passwords and makes
        /// submit call CadastrarUsuarioSocial, and on that path AutenticarUsuario is not called.
        /// </summary>
        private bool loginSocialHabilitado;
        public bool LoginSocialHabilitado
        {
            get => loginSocialHabilitado;
            set
            {
                if (loginSocialHabilitado == value)
                    return;

                loginSocialHabilitado = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to true by CompletedCommandExecuted for a birth date under eighteen years. Within
        /// ValidarFormulario a true value survives the recheck, because the previous value is ORed
        /// back in.
        /// </summary>
        private bool controleParentalIdade;
        public bool ControleParentalIdade
        {
            get => controleParentalIdade;
            set
            {
                if (controleParentalIdade == value)
                    return;

                controleParentalIdade = value;
                OnPropertyChanged();
            }
        }

        private string instrucaoSocial;
        public string InstrucaoSocial
        {
            get => instrucaoSocial;
            set
            {
                if (string.Equals(instrucaoSocial, value, StringComparison.Ordinal))
                    return;

                instrucaoSocial = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Readonly, and set to Facebook or Google only by the matching constructor. The
        /// parameterless constructor leaves the enum's default value, which is what gets copied
        /// into GlobalResources.Current.LoginSocial on the password path.
        /// </summary>
        private readonly RedeSocialEnum _redeSocial;

        /// <summary>
        /// The terms acceptance. ValidarFormulario requires it to be true, and each real change
        /// recolours ColorAceite through UpdateColorAceite: true gives Blue and false gives Red.
        /// </summary>
        public bool Aceito
        {
            get => _aceito;
            set
            {
                if (_aceito != value)
                {
                    _aceito = value;
                    OnPropertyChanged();
                    UpdateColorAceite();
                }
            }
        }

        /// <summary>
        /// Recoloured by UpdateColorAceite and also set directly by ValidarFormulario, using the
        /// same Blue/Red rule.
        /// </summary>
        public Color ColorAceite
        {
            get => _colorAceite;
            set
            {
                if (_colorAceite != value)
                {
                    _colorAceite = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts false, and only CompletedCommandExecuted sets it true, for a birth date that
        /// parses and is not in the future. ValidarFormulario requires it to be true, so a form
        /// whose date never passes that check cannot submit.
        /// </summary>
        private bool aceitoMenorIdade;
        public bool AceitoMenorIdade
        {
            get => aceitoMenorIdade;
            set
            {
                if (aceitoMenorIdade == value)
                    return;

                aceitoMenorIdade = value;
                OnPropertyChanged();
            }
        }

        private string idSocial;
        /// <summary>
        /// Given by either social constructor, and sent to CadastrarUsuarioSocial along with
        /// _redeSocial.
        /// </summary>
        private string _socialId
        {
            get => idSocial;
            set
            {
                if (string.Equals(idSocial, value, StringComparison.Ordinal))
                    return;

                idSocial = value;
                OnPropertyChanged();
            }
        }

        private string tokenSocial;
        private string _socialToken
        {
            get => tokenSocial;
            set
            {
                if (string.Equals(tokenSocial, value, StringComparison.Ordinal))
                    return;

                tokenSocial = value;
                OnPropertyChanged();
            }
        }

        private FacebookUser usuarioFacebook;
        /// <summary>
        /// At most one of _facebookUser and _googleUser is non-null, depending on which constructor
        /// ran. The parameterless constructor leaves both null.
        /// </summary>
        private FacebookUser _facebookUser
        {
            get => usuarioFacebook;
            set
            {
                if (object.Equals(usuarioFacebook, value))
                    return;

                usuarioFacebook = value;
                OnPropertyChanged();
            }
        }

        private GoogleUser usuarioGoogle;
        private GoogleUser _googleUser
        {
            get => usuarioGoogle;
            set
            {
                if (object.Equals(usuarioGoogle, value))
                    return;

                usuarioGoogle = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Contructors

        /// <summary>
        /// Password sign-up. The social flags stay false, so validation asks for Senha and
        /// SenhaConfirmacao.
        /// </summary>
        public CadastroUsuarioViewModel()
        {
            Title = PageTitle;
            // Must run before anything that touches a service, because it blocks until every
            // service field, NavigationService and KeyboardHelper are assigned.
            InitializeIoC();

            ControleParentalIdade = false;
            LoginSocialHabilitado = false;
            _facebookUser = null;
            _googleUser = null;
        }

        /// <summary>
        /// Facebook sign-up. It turns on the social path, fixes _redeSocial to Facebook and stores
        /// the id, the token and the optional user object.
        /// </summary>
        public CadastroUsuarioViewModel(string socialId, string socialToken, FacebookUser facebookUser = null)
        {
            Title = PageTitle;
            InitializeIoC();

            LoginSocialHabilitado = true;

            _redeSocial = RedeSocialEnum.Facebook;
            _socialId = socialId;
            _socialToken = socialToken;
            _facebookUser = facebookUser;
            _googleUser = null;
            // Aceito is already false here, so the setter returns without recolouring. The
            // explicit UpdateColorAceite call that follows is what sets ColorAceite to Red.
            Aceito = false;
            UpdateColorAceite();
        }

        /// <summary>
        /// Maps Aceito to ColorAceite: true gives Blue and false gives Red. It is called from the
        /// Aceito setter and from the Facebook constructor.
        /// </summary>
        private void UpdateColorAceite()
        {
            ColorAceite = Aceito ? Color.Blue : Color.Red;
        }

        /// <summary>
        /// Google sign-up, the same as the Facebook constructor except for _redeSocial and the user
        /// object. It does not touch Aceito or ColorAceite, so ColorAceite keeps its default until
        /// Aceito changes or validation runs.
        /// </summary>
        public CadastroUsuarioViewModel(string socialId, string socialToken, GoogleUser googleUser = null)
        {
            Title = PageTitle;
            InitializeIoC();

            LoginSocialHabilitado = true;

            _redeSocial = RedeSocialEnum.Google;
            _socialId = socialId;
            _socialToken = socialToken;
            _facebookUser = null;
            _googleUser = googleUser;
        }

        /// <summary>
        /// Services are resolved on a thread-pool task that the constructor waits for, so
        /// NavigationService, the service fields and KeyboardHelper are set before any command or
        /// Inicializar runs.
        /// </summary>
        void InitializeIoC()
        {
            // Wait() blocks the constructing thread until the container resolves every type. A
            // failed resolve therefore surfaces from the constructor, wrapped in an
            // AggregateException.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
                _enderecoServices = IoCContainer.Container.Resolve<IEnderecoServices>();
                _appServices = IoCContainer.Container.Resolve<IAppServices>();

                _cadastrosOperacionaisService = IoCContainer.Container.Resolve<ICadastrosOperacionaisService>();

                KeyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();
            }).Wait();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Forwards only the email to SalvarLoginAppCache and ignores senha, the same call that the
        /// parameterless SalvarLoginCache makes with Email.
        /// </summary>
        private async Task SalvarLoginCache(string email, string senha)
        {
            await _appServices.SalvarLoginAppCache(email);
        }

        /// <summary>
        /// Stores the social id and token through SalvarLoginSocialAppCache.
        /// </summary>
        private async Task SalvarLoginSocialCache(string socialId, string socialToken)
        {
            await _appServices.SalvarLoginSocialAppCache(socialId, socialToken);
        }

        /// <summary>
        /// Meant to be called once the page appears: it shows a loader, loads the state list and
        /// clears the busy state.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                await CarregarEstados();

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                // An AppException shows an alert and then pops this page, so a failed state load
                // closes the form. Exceptions of other types are not caught here.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await NavigationService.PopAsync();
                });
            }
        }

        public async Task CarregarEstados()
        {
            // Every service call in this class passes GlobalResources.Current.Praca.host and
            // Praca.RawDescriptografado as its first two arguments.
            var estados = await _enderecoServices.ConsultarEstados(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado);

            // A null answer becomes an empty collection, so the picker always binds to a non-null
            // list. A new instance is assigned each time, so Estados always raises
            // PropertyChanged.
            Estados = new ObservableCollection<EstadoDTO>(estados ?? new List<EstadoDTO>());
        }

        /// <summary>
        /// Logs in with the Email and Senha just registered, then fetches the user's data by Email
        /// and caches both through LoginServices.CachearUsuario.
        /// </summary>
        private async Task<bool> AutenticarUsuario(UsuarioAutenticadoDTO usuarioCadastrado)
        {
            var usuarioAutenticado = await _usuarioServices.AutenticarUsuario(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, Email, Senha);
            var dadosUsuario = await _usuarioServices.ConsultarUsuario(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, Email);

            // The caching happens before the return test, so the user is cached even when the
            // method then returns false.
            await LoginServices.CachearUsuario(usuarioAutenticado, dadosUsuario);

            // True only when the registration result exists, is not flagged NaoEncontrado, and
            // ConsultarUsuario returned data. The value returned by AutenticarUsuario itself is
            // not part of this test.
            if (usuarioCadastrado != null && !usuarioCadastrado.NaoEncontrado && dadosUsuario != null)
                return true;

            return false;
        }

        /// <summary>
        /// Chooses the next screen after a successful sign-up, in both branches through the main
        /// thread.
        /// </summary>
        private async Task DirecionarUsuarioLogado()
        {
            // When novaSenha is set, the user is sent to AlterarSenhaViewModel with the email.
            // Otherwise SetMainPage makes a MainViewModel page the main page.
            if (GlobalResources.Current.Usuario.novaSenha)
            {
                Device.BeginInvokeOnMainThread(async () => await NavigationService.PushAsync(new AlterarSenhaViewModel(Email)));
                return;
            }

            Device.BeginInvokeOnMainThread(() => NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel())));
        }

        /// <summary>
        /// Recomputes every error string from the current field values, reruns the birth-date
        /// check, and returns true only when every error is empty and both Aceito and
        /// AceitoMenorIdade are true.
        /// </summary>
        private bool ValidarFormulario()
        {
            // Runs only when an earlier date check marked the user as a minor. It requires the
            // responsible person's name and CPF again before the date is rechecked.
            if (ControleParentalIdade)
            {
                NomeResponsavelErro = string.Empty;
                CpfResponsavelErro = string.Empty;

                if (string.IsNullOrEmpty(NomeResponsavel) || string.IsNullOrWhiteSpace(NomeResponsavel))
                {
                    NomeResponsavelErro = "Preencha o Nome do responsável";
                }

                if (string.IsNullOrEmpty(CpfResponsavel) || string.IsNullOrWhiteSpace(CpfResponsavel))
                {
                    CpfResponsavelErro = "Preencha o Cpf do responsável";
                }
                else
                {
                    DataNascimentoErro = string.Empty;
                    CpfResponsavelErro = string.Empty;
                }
            }


            // This reset overwrites whatever the birth-date check left here, and on submit the
            // date is checked again through CompletedCommandExecuted.
            DataNascimentoErro = string.Empty;
            if (string.IsNullOrEmpty(DataNascimento) || string.IsNullOrWhiteSpace(DataNascimento))
            {
                DataNascimentoErro = "Preencha a data de nascimento";
            }
            else
            {
                // CompletedCommandExecuted can reset both flags, so their values from before the
                // recheck are kept here and merged back in afterwards.
                var controleParentalIdade = ControleParentalIdade;
                var aceitoMenorIdade = AceitoMenorIdade;
                CompletedCommandExecuted();
                // Example: a minor flagged earlier (saved true) whose recheck sets the flag to
                // false still ends up true here. If nothing was flagged before, the recheck's own
                // result stands.
                ControleParentalIdade |= controleParentalIdade;
                // When the saved ControleParentalIdade was false, the right side is true and the
                // recheck's AceitoMenorIdade stands. When it was true, AceitoMenorIdade stays true
                // only if it was already true before this submit.
                AceitoMenorIdade &= aceitoMenorIdade || !controleParentalIdade;
            }

            CPFErro = string.Empty;
            if (string.IsNullOrEmpty(CPF) || string.IsNullOrWhiteSpace(CPF))
            {
                CPFErro = "Preencha o CPF.";
            }
            else
            {
                // The CPF algorithm runs only on non-blank input, so a blank CPF shows only the
                // fill-in message.
                if (!BRDocumentsUtils.IsCPFValid(CPF))
                    CPFErro = "CPF inválido";
            }

            NomeErro = string.Empty;
            if (string.IsNullOrEmpty(Nome) || string.IsNullOrWhiteSpace(Nome))
            {
                NomeErro = "Preencha o Nome";
            }

            EmailErro = string.Empty;
            if (string.IsNullOrEmpty(Email) || string.IsNullOrWhiteSpace(Email))
            {
                EmailErro = "Preencha o E-mail";
            }
            else
            {
                // Only checks that "@" and "." both occur somewhere. "ana@mail" fails, while
                // "a.b@c" passes.
                if (!Email.Contains("@") || !Email.Contains("."))
                    EmailErro = "Informe um email válido";
            }

            ConfirmacaoEmailErro = string.Empty;
            if (string.IsNullOrEmpty(ConfirmacaoEmail) || string.IsNullOrWhiteSpace(ConfirmacaoEmail))
            {
                ConfirmacaoEmailErro = "Preencha a confirmação de e-mail";
            }
            else
            {
                if (!Email.Equals(ConfirmacaoEmail))
                    ConfirmacaoEmailErro = "A confirmação do e-mail está diferente do e-mail informado";
            }

            SenhaErro = string.Empty;
            // For social sign-ups SenhaErro and SenhaConfirmacaoErro are cleared and stay empty,
            // because no password is sent on that path.
            if (!LoginSocialHabilitado)
            {
                if (string.IsNullOrEmpty(Senha) || string.IsNullOrWhiteSpace(Senha))
                {
                    SenhaErro = "Preencha a Senha";
                }
            }

            SenhaConfirmacaoErro = string.Empty;
            if (!LoginSocialHabilitado)
            {
                if (string.IsNullOrEmpty(SenhaConfirmacao) || string.IsNullOrWhiteSpace(SenhaConfirmacao))
                {
                    SenhaConfirmacaoErro = "Repita a Senha";
                }
            }

            TelefoneErro = string.Empty;
            // A 9-character entry fails and a 10-character one passes. No check is made that the
            // characters are digits.
            if (string.IsNullOrEmpty(Telefone) || string.IsNullOrWhiteSpace(Telefone) || Telefone.Length < 10)
            {
                TelefoneErro = "Preencha o Celular corretamente (mínimo de 10 dígitos)";
            }

            LogradouroErro = string.Empty;
            if (string.IsNullOrEmpty(Logradouro) || string.IsNullOrWhiteSpace(Logradouro))
            {
                LogradouroErro = "Preencha o Logradouro";
            }

            NumeroErro = string.Empty;
            if (string.IsNullOrEmpty(Numero) || string.IsNullOrWhiteSpace(Numero))
            {
                NumeroErro = "Preencha o Número";
            }

            BairroErro = string.Empty;
            if (string.IsNullOrEmpty(Bairro) || string.IsNullOrWhiteSpace(Bairro))
            {
                BairroErro = "Preencha o Bairro";
            }

            CEPErro = string.Empty;
            // Same length rule as Telefone, with a minimum of 8 characters, and no digit check.
            if (string.IsNullOrEmpty(CEP) || string.IsNullOrWhiteSpace(CEP) || CEP.Length < 8)
            {
                CEPErro = "Preencha o CEP corretamente (mínimo de 8 dígitos)";
            }

            EstadoErro = string.Empty;
            if (Estado == null)
            {
                EstadoErro = "Preencha o Estado";
            }

            CidadeErro = string.Empty;
            if (Cidade == null)
            {
                CidadeErro = "Preencha a Cidade";
            }

            // Runs after the required-field checks and can overwrite SenhaConfirmacaoErro, but
            // only when both fields are filled and the sign-up is not social.
            if (!string.IsNullOrEmpty(Senha) && !string.IsNullOrWhiteSpace(Senha) && !string.IsNullOrEmpty(SenhaConfirmacao) && !string.IsNullOrWhiteSpace(SenhaConfirmacao))
            {
                if (!LoginSocialHabilitado)
                {
                    if (!Senha.Equals(SenhaConfirmacao))
                        SenhaConfirmacaoErro = "Os valores de Senha e Repita a Senha devem ser iguais.";
                }
            }

            // Same result as UpdateColorAceite: Blue when Aceito is true, Red otherwise. It is
            // reapplied on every submit.
            ColorAceite = Color.Blue;
            if (!Aceito)
            {
                ColorAceite = Color.Red;
            }

            // Besides every error string being empty, both the terms acceptance and
            // AceitoMenorIdade must be true. The birth-date check run above sets AceitoMenorIdade
            // for an accepted date. ComplementoErro is never
            // assigned in this class, so it stays empty.
            return
                string.IsNullOrEmpty(CPFErro) && string.IsNullOrWhiteSpace(CPFErro) &&
                string.IsNullOrEmpty(NomeErro) && string.IsNullOrWhiteSpace(NomeErro) &&
                string.IsNullOrEmpty(DataNascimentoErro) && string.IsNullOrWhiteSpace(DataNascimentoErro) &&
                string.IsNullOrEmpty(NomeResponsavelErro) && string.IsNullOrWhiteSpace(NomeResponsavelErro) &&
                string.IsNullOrEmpty(CpfResponsavelErro) && string.IsNullOrWhiteSpace(CpfResponsavelErro) &&
                string.IsNullOrEmpty(EmailErro) && string.IsNullOrWhiteSpace(EmailErro) &&
                string.IsNullOrEmpty(SenhaErro) && string.IsNullOrWhiteSpace(SenhaErro) &&
                string.IsNullOrEmpty(SenhaConfirmacaoErro) && string.IsNullOrWhiteSpace(SenhaConfirmacaoErro) &&
                string.IsNullOrEmpty(TelefoneErro) && string.IsNullOrWhiteSpace(TelefoneErro) &&
                string.IsNullOrEmpty(LogradouroErro) && string.IsNullOrWhiteSpace(LogradouroErro) &&
                string.IsNullOrEmpty(NumeroErro) && string.IsNullOrWhiteSpace(NumeroErro) &&
                string.IsNullOrEmpty(ComplementoErro) && string.IsNullOrWhiteSpace(ComplementoErro) &&
                string.IsNullOrEmpty(BairroErro) && string.IsNullOrWhiteSpace(BairroErro) &&
                string.IsNullOrEmpty(CEPErro) && string.IsNullOrWhiteSpace(CEPErro) &&
                string.IsNullOrEmpty(EstadoErro) && string.IsNullOrEmpty(CidadeErro) &&
                string.IsNullOrEmpty(ConfirmacaoEmailErro) && Aceito && AceitoMenorIdade;
        }

        #endregion

        #region Click Events

        ICommand _cepCommand;
        /// <summary>
        /// Created on first read and cached in the field, so the view always gets the same Command
        /// instance.
        /// </summary>
        public ICommand CepCommand => _cepCommand ?? (_cepCommand = new Command(async () => await ExecuteCepCommand()));

        /// <summary>
        /// Fills only Bairro and Logradouro from the postal code. Unlike BuscarEnderecoCep, it
        /// leaves Estado, Cidade and CEPErro untouched and shows no loader.
        /// </summary>
        public virtual async Task ExecuteCepCommand()
        {

            if (IsBusy)
                return;

            // An empty CEP makes the command return quietly, with no alert and no error text.
            if (!string.IsNullOrEmpty(CEP))
            {
                try
                {
                    Busy();
                    var endereco = await _usuarioServices.ConsultarCep(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, CEP);

                    // The lookup counts as a miss unless bairro, rua and uf are all non-empty,
                    // even though this method does not use uf.
                    if (endereco is null || string.IsNullOrEmpty(endereco.bairro) || string.IsNullOrEmpty(endereco.rua) || string.IsNullOrEmpty(endereco.uf))
                    {
                        NotBusy();
                        Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Erro", "Endereço não encontrado para o CEP informado.", "OK"));
                        return;
                    }

                    Bairro = endereco.bairro;
                    Logradouro = endereco.rua;
                    NotBusy();
                }
                catch (AppException ex)
                {
                    NotBusy();
                    Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
                }
            }
        }

        /// <summary>
        /// BuscarEnderecoCep is async void, so this handler returns before the lookup finishes and
        /// cannot observe its errors.
        /// </summary>
        async void OnDisplayAlertButtonClicked(object sender, EventArgs e)
        {
            BuscarEnderecoCep(CEP);
        }

        /// <summary>
        /// Unlike the commands, it has no IsBusy guard. It fills street, neighbourhood, state and
        /// city from the postal code, and the finally block hides the loader and clears busy on
        /// every exit, including the early return.
        /// </summary>
        public async void BuscarEnderecoCep(string cep)
        {
            try
            {
                ShowLoading("Carregando...");
                Busy();
                var endereco = await _usuarioServices.ConsultarCep(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, cep);
                if (endereco is null || string.IsNullOrEmpty(endereco.bairro) || string.IsNullOrEmpty(endereco.rua) || string.IsNullOrEmpty(endereco.uf))
                {
                    Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Erro", "Endereço não encontrado para o CEP informado.", "OK"));
                    return;
                }

                CEPErro = "";
                Bairro = endereco.bairro;
                Logradouro = endereco.rua;

                // Maps the UF text to a value whose Codigo is parsed with int.Parse. A non-numeric
                // Codigo would throw a FormatException, which the AppException catch does not
                // handle, although finally still runs.
                var estado = UFEnum.GetCodigo(endereco.uf);

                if(Bairro == null)
                {
                    CEPErro = "Não existe endereço relacionado a este CEP.";
                    return;
                }

                // A new EstadoDTO is built from the code and description, rather than an item
                // taken from Estados.
                Estado = new EstadoDTO { id = int.Parse(estado.Codigo), descricao = estado.Descricao };

                // If no city description equals endereco.cidade exactly (ordinal ==), Cidade stays
                // null, so the form reports it as missing. With duplicate descriptions the last match
                // wins.
                Cidade = null;
                var cidades = await _enderecoServices.ConsultarCidades(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, Estado.id);
                foreach (var eachItem in cidades)
                {
                    if (eachItem.descricao == endereco.cidade)
                    {
                        Cidade = eachItem;
                    }
                }
            }
            catch (AppException ex)
            {
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        ICommand _estadoCommand;
        /// <summary>
        /// Picking another state clears the city, so a city from the previous state is not kept.
        /// </summary>
        public ICommand EstadoCommand => _estadoCommand ?? (_estadoCommand = new Command(() => Cidade = null));

        ICommand _cidadeCommand;
        public ICommand CidadeCommand => _cidadeCommand ?? (_cidadeCommand = new Command(async () => await ExecuteCidadeCommand()));

        /// <summary>
        /// Opens the city picker for the chosen state, or shows an alert when no state is chosen
        /// yet.
        /// </summary>
        public virtual async Task ExecuteCidadeCommand()
        {
            if (IsBusy)
                return;

            try
            {
                Busy();

                KeyboardHelper.HideKeyboard();

                if (Estado != null)
                {
                    // A new popup view model is created on each tap, and CidadeVM_OnSelected is
                    // subscribed to its OnSelected event, which both stores the city and closes
                    // the popup.
                    var cidadeVM = new SelecaoCidadeViewModel(Estado);
                    cidadeVM.OnSelected += CidadeVM_OnSelected;

                    Device.BeginInvokeOnMainThread(async () => await NavigationService.PushPopupAsync(cidadeVM));
                }
                else
                {
                    HideLoading();
                    Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", "Selecione o estado para então selecionar a cidade.", "OK"));
                }

                // BeginInvokeOnMainThread only queues the push, so IsBusy covers the scheduling
                // and not the popup's lifetime.
                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        ICommand _termoUsoCommand;
        public ICommand TermoUsoCommand => _termoUsoCommand ?? (_termoUsoCommand = new Command(async () => await ExecuteTermoUsoCommand()));

        /// <summary>
        /// Opens the terms popup. As with the city command, busy is cleared as soon as the push is
        /// queued.
        /// </summary>
        public virtual async Task ExecuteTermoUsoCommand()
        {
            if (IsBusy)
                return;

            try
            {
                Busy();

                Device.BeginInvokeOnMainThread(async () => await NavigationService.PushPopupAsync(new ExibirTermoUsoViewModel()));

                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        ICommand _cadastrarCommand;
        public ICommand CadastrarCommand => _cadastrarCommand ?? (_cadastrarCommand = new Command(async () => await ExecuteCadastrarCommand()));

        /// <summary>
        /// Validates, registers, and on a successful password sign-up authenticates, stores
        /// parameters and cache entries, and navigates. Any AppException along the way shows an
        /// alert and clears the loader and busy state.
        /// </summary>
        public virtual async Task ExecuteCadastrarCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // ValidarFormulario has already written the individual field errors, so this
                // exception only carries the summary message.
                if (!ValidarFormulario())
                    throw new DomainValidationException("Alguns campos apresentaram alertas, faça a correção para finalizar o cadastro.");

                UsuarioAutenticadoDTO usuarioCadastrado = null;

                // The social call sends neither DataNascimento, Senha nor the responsible person's
                // fields, and adds _socialId and _redeSocial instead.
                if (LoginSocialHabilitado)
                {
                    usuarioCadastrado =
                        await _usuarioServices.CadastrarUsuarioSocial(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, CPF, Nome, Email, Telefone, Logradouro, Numero, Complemento, Bairro, CEP, Cidade, _socialId, _redeSocial);
                }
                else
                {
                    usuarioCadastrado =
                        await _usuarioServices.CadastrarUsuario(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, CPF, Nome, DataNascimento, Email, Senha, Telefone, Logradouro, Numero, Complemento, Bairro, CEP, Cidade, NomeResponsavel, CpfResponsavel);
                }

                // A null registration result skips every branch below, so the loader just hides
                // and no message is shown.
                if (usuarioCadastrado != null)
                {
                    // A non-blank Mensagem from the service is shown, but it does not stop the
                    // flow: authentication is still tried right after.
                    if (!string.IsNullOrEmpty(usuarioCadastrado.Mensagem) && !string.IsNullOrWhiteSpace(usuarioCadastrado.Mensagem))
                    {
                        HideLoading();
                        Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", usuarioCadastrado.Mensagem, "OK"));
                    }

                    var usuarioAutenticado = false;

                    // AutenticarUsuario is called only when the sign-up is not social. Otherwise
                    // usuarioAutenticado keeps its false value and the else branch below runs.
                    if (!LoginSocialHabilitado)
                    {
                        usuarioAutenticado = await AutenticarUsuario(usuarioCadastrado);
                    }

                    if (usuarioAutenticado)
                    {
                        GlobalResources.Current.LoginSocial = _redeSocial;

                        if (!LoginSocialHabilitado)
                        {
                            // Stores Email only. The password is never passed to the cache.
                            await SalvarLoginCache();
                        }

                        // These steps run in this order. If CarregarParametrizacao throws its
                        // AppException, the catch below shows it, and neither the Praca cache nor
                        // navigation happens, even though the user is already registered and
                        // cached.
                        await CarregarParametrizacao();
                        await SalvarPracaCache();
                        await DirecionarUsuarioLogado();
                    }
                    else
                    {
                        HideLoading();
                        Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", "Não foi possível autenticar o usuário, tente novamente.", "OK"));
                    }
                }

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        /// <summary>
        /// Derives feature flags and, when allowed, the CAS parameters from
        /// GlobalResources.Current.Usuario.funcionalidade. Any failure in it becomes one
        /// AppException with a fixed message.
        /// </summary>
        private async Task CarregarParametrizacao()
        {
            try
            {
                // Recharge is on only when recargaCartao is true and the Praca id differs from 8.
                // Ticket support is on whenever ticket2d is non-null.
                GlobalResources.Current.PossuiRecarga = GlobalResources.Current.Usuario.funcionalidade.recarga.recargaCartao && GlobalResources.Current.Praca.id != 8;
                GlobalResources.Current.PossuiTicket = GlobalResources.Current.Usuario.funcionalidade.ticket2d != null;

                // Execution goes on only if recadastramento exists with an id above 0 and a
                // non-empty host list, or if the app client's code equals Barcas. A null AppClient
                // counts as not Barcas.
                if (!(GlobalResources.Current.Usuario.funcionalidade.recadastramento != null
                                  && GlobalResources.Current.Usuario.funcionalidade.recadastramento.id > 0
                                  && GlobalResources.Current.Usuario.funcionalidade.recadastramento.host != null
                                  && GlobalResources.Current.Usuario.funcionalidade.recadastramento.host.Count() > 0)
                 && GlobalResources.Current.AppClient?.Codigo != AppClientEnum.Barcas.Codigo)
                    return;

                // Looks for the product whose code matches CadastrosOperacionais. With no match,
                // FirstOrDefault gives null and no CAS parameters are set.
                var produtoCas = GlobalResources.Current.Usuario.funcionalidade.produtos.FirstOrDefault(p => p.produto.Equals(ProdutoE1URLEnum.CadastrosOperacionais.Code));

                if (produtoCas != null)
                {
                    // The two branches differ only in CasDatabase: the city id when
                    // funcionalidade.cidade exists, and 1 otherwise.
                    if (GlobalResources.Current.Usuario.funcionalidade.cidade != null)
                    {
                        GlobalResources.Current.ParametrosCas = new ParametrosCasDTO
                        {
                            CasUrl = GlobalResources.Current.Usuario.funcionalidade.cas.url,
                            CasCadastrosOperacionaisUrl = produtoCas.host,
                            CasUsername = GlobalResources.Current.Praca.RawDescriptografado.user,
                            CasPassword = GlobalResources.Current.Praca.RawDescriptografado.cred,
                            CasDatabase = GlobalResources.Current.Usuario.funcionalidade.cidade.id
                        };

                        //Carregar parametros Barcas
                        if (GlobalResources.Current.Praca.id == 1)
                        {
                            GlobalResources.Current.ParametrosBarcas = await _cadastrosOperacionaisService.ObterParametros(GlobalResources.Current.ParametrosCas);
                        }
                    }
                    else
                    {
                        GlobalResources.Current.ParametrosCas = new ParametrosCasDTO
                        {
                            CasUrl = GlobalResources.Current.Usuario.funcionalidade.cas.url,
                            CasCadastrosOperacionaisUrl = produtoCas.host,
                            CasUsername = GlobalResources.Current.Praca.RawDescriptografado.user,
                            CasPassword = GlobalResources.Current.Praca.RawDescriptografado.cred,
                            CasDatabase = 1
                        };

                        //Carregar parametros Barcas
                        if (GlobalResources.Current.Praca.id == 1)
                        {
                            GlobalResources.Current.ParametrosBarcas = await _cadastrosOperacionaisService.ObterParametros(GlobalResources.Current.ParametrosCas);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The original exception, including any null reference from the chains above, is
                // replaced, so only this fixed message reaches the caller's alert.
                throw new AppException("Não foi possível carregar os parâmetros.");
            }
        }

        /// <summary>
        /// Stores the current Praca id in the app cache. It is called after every successful
        /// authentication, social or not.
        /// </summary>
        private async Task SalvarPracaCache()
        {
            await _appServices.SalvarPracaAppCache(GlobalResources.Current.Praca.id);
        }

        private async Task SalvarLoginCache()
        {
            await _appServices.SalvarLoginAppCache(Email);
        }

        /// <summary>
        /// The as-cast makes Cidade null when the popup hands back something other than a
        /// CidadeDTO. The popup is closed in either case.
        /// </summary>
        private async void CidadeVM_OnSelected(object sender, object selectedItem)
        {
            Cidade = selectedItem as CidadeDTO;
            Device.BeginInvokeOnMainThread(async () => await NavigationService.PopPopupAsync());
        }

        ICommand _enviarCommand;
        public ICommand EnviarCommand => _enviarCommand ?? (_enviarCommand = new Command(async () => await ExecuteEnviarCommand()));

        /// <summary>
        /// Queues navigation to FaleConoscoViewModel and clears busy at once.
        /// </summary>
        async Task ExecuteEnviarCommand()
        {
            if (IsBusy)
                return;

            try
            {
                Busy();

                Device.BeginInvokeOnMainThread(async () => await NavigationService.PushAsync(new FaleConoscoViewModel()));

                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        ICommand _entryUnfocused;
        /// <summary>
        /// The async lambda contains no await, so CompletedCommandExecuted runs synchronously when
        /// the entry loses focus.
        /// </summary>
        public ICommand EntryUnfocused => _entryUnfocused ?? (_entryUnfocused = new Command(async () => CompletedCommandExecuted()));

        /// <summary>
        /// Runs when the birth-date entry loses focus and expects "dd/MM/yyyy". For example,
        /// "05/03/2010" gives day 5, month 3, year 2010. A missing part, a non-number or an
        /// impossible date throws, and the catch shows it as a field error.
        /// </summary>
        void CompletedCommandExecuted()
        {
            try
            {
                DataNascimentoErro = string.Empty;
                if (string.IsNullOrEmpty(DataNascimento) || string.IsNullOrWhiteSpace(DataNascimento))
                {
                    DataNascimentoErro = "Preencha a data de nascimento";
                }
                else
                {
                    // "5/3/2010" splits into three parts and parses. "5-3-2010" gives one part, so
                    // indexing dataNasc[1] throws and the catch reports an invalid date.
                    var dataNasc = DataNascimento.ToString().Split('/');

                    var day = int.Parse(dataNasc[0]);
                    var month = int.Parse(dataNasc[1]);
                    var year = int.Parse(dataNasc[2]);

                    var dtNasc = new DateTime(year, month, day);

                    // A future date returns here, before AceitoMenorIdade is set, so that flag
                    // keeps whatever value it had.
                    if (dtNasc > DateTime.Now)
                    {
                        DataNascimentoErro = "Data de nascimento não pode ser maior que data atual!";
                        return;
                    }

                    // The date is compared with the current time minus 18 years. Someone born 17
                    // years ago has dtNasc after that point and counts as a minor. A birthday
                    // exactly 18 years ago, at midnight, is earlier than the current time minus 18
                    // years and counts as adult.
                    DateTime dtMaioridade = DateTime.Now.AddYears(-18);

                    if (dtNasc >= dtMaioridade)
                    {
                        ControleParentalIdade = true;
                        DataNascimentoErro = "Usuário menor de idade. Informe o nome do responsável";

                        NomeResponsavelErro = string.Empty;
                        CpfResponsavelErro = string.Empty;
                        if (string.IsNullOrEmpty(NomeResponsavel) || string.IsNullOrWhiteSpace(NomeResponsavel))
                        {
                            NomeResponsavelErro = "Preencha o Nome do responsável";
                        }

                        if (string.IsNullOrEmpty(CpfResponsavel) || string.IsNullOrWhiteSpace(CpfResponsavel))
                        {
                            CpfResponsavelErro = "Preencha o CPF do responsável";
                        }
                        else
                        {
                            // A minor with a responsible CPF filled in has the flag and the date
                            // error cleared here, but NomeResponsavelErro may still be set if the
                            // name is blank.
                            ControleParentalIdade = false;
                            DataNascimentoErro = string.Empty;
                            CpfResponsavelErro = string.Empty;
                        }
                    }

                    // Reached for every date that parses and is not in the future, for minors and
                    // adults alike.
                    AceitoMenorIdade = true;
                }
            }
            catch (Exception)
            {
                // Any exception from splitting, parsing or building the DateTime, such as day 31
                // in a 30-day month, ends up as this one message.
                DataNascimentoErro = "Data de nascimento inválida";
            }
        }
        #endregion

        #endregion
    }
}
