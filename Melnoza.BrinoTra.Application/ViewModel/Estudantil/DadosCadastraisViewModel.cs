/*
 * Backs a screen that loads, shows, validates and saves a student's registration record, then
 * moves on to school selection or to the photo step. Inicializar loads the state list first, then
 * fetches the record either by a stored user id or through the card, and then decides which
 * identity fields to show. ValidarFormulario fills the per-field error properties,
 * atualizarUsuario normalizes and sends the record, and ExecuteNavigateFowardCommand chains
 * validation, confirmation, saving and navigation. UsuarioDados, Estado, Cidade and Estados are
 * shared by loading, city selection, validation and saving. Services are resolved in the
 * constructor, so they exist before any of these run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Endereco;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    /// <summary>
    /// Every bindable property below uses the same setter pattern: it returns early when the new
    /// value equals the stored one, so OnPropertyChanged is raised only on a real change.
    /// </summary>
    public class DadosCadastraisViewModel : NavigationViewModel, INotifyPropertyChanged
    {

        #region Propriedades

        #region Campos
        /// <summary>
        /// Backing stores for the bindable properties; only the property setters should write them,
        /// so that change notification is not skipped.
        /// </summary>
        private IEnderecoServices _backingenderecoServices;
        private IRecadastramentoService _backingrecadastramentoService;
        private CartaoDTO _backingCartao;
        private DadosUsuarioRecEstudDTO _backingUsuarioDados;
        /// <summary>
        /// The *Erro fields hold one validation message per form field; null or empty means the
        /// field passed the last ValidarFormulario run.
        /// </summary>
        private string _backingNomeErro;
        private string _backingNomeMaeErro;
        private string _backingTelefoneErro;
        private string _backingCepErro;
        private string _backingBairroErro;
        private string _backingLogradouroErro;
        private string _backingNumeroErro;
        private string _backingComplementoErro;
        private string _backingEstadoErro;
        private string _backingCidadeErro;
        private string _backingDataNascimentoErro;
        private string _backingTipoCartao;
        private string _backingUsuarioId;
        private string _backingGrau;
        private string _backingSerie;
        /// <summary>
        /// Only passed forward to FotoViewModel when there is no card; nothing on this screen reads
        /// it.
        /// </summary>
        private bool _backingStatusAguardarAprovacao;
        /// <summary>
        /// These visibility flags start false and are only ever set to true in this class, so a
        /// field that was shown once stays shown.
        /// </summary>
        private bool _backingIsVisibleNome;
        private bool _backingIsVisibleDataNascimento;
        private bool _backingIsVisibleNomeMae;
        /// <summary>
        /// Filled by CarregarEstados; Estado is always looked up by id inside this collection.
        /// </summary>
        private ObservableCollection<EstadoDTO> _backingEstados;
        private EstadoDTO _backingEstado;
        private ObservableCollection<CidadeDTO> _backingCidades;
        private CidadeDTO _backingCidade;
        #endregion

        #region Services
        /// <summary>
        /// Used only by BuscarEnderecoCep to look an address up by CEP.
        /// </summary>
        private IUsuarioServices _usuarioServices;
        /// <summary>
        /// Assigned once in InitializeIoC and used by CarregarEstados and CunsultarCidade.
        /// </summary>
        protected IEnderecoServices _enderecoServices
        {
            get { return _backingenderecoServices; }
            set
            {
                if (Equals(_backingenderecoServices, value))
                {
                    return;
                }
                _backingenderecoServices = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Used to hide the on-screen keyboard before the city popup opens.
        /// </summary>
        protected IKeyboardHelper _keyboardHelper;
        /// <summary>
        /// Reads the registration record in ObterDadosUsuario and writes it back in
        /// atualizarUsuario.
        /// </summary>
        protected IRecadastramentoService _recadastramentoService
        {
            get { return _backingrecadastramentoService; }
            set
            {
                if (Equals(_backingrecadastramentoService, value))
                {
                    return;
                }
                _backingrecadastramentoService = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region "Propriedades"

        /// <summary>
        /// Not used on this screen; it is handed unchanged to whichever view model comes next.
        /// </summary>
        ParametrosRecEstudantilDTO PeriodoRec;

        /// <summary>
        /// Set only by the two-argument constructor; when it is non-null, Inicializar loads data
        /// through the card and the forward command follows the card branch.
        /// </summary>
        public CartaoDTO Cartao
        {
            get { return _backingCartao; }
            set
            {
                if(Equals(_backingCartao, value))
                {
                    return;
                }
                _backingCartao = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The record being edited; it is replaced on load, has its text fields rewritten in place
        /// by atualizarUsuario and BuscarEnderecoCep, and has its state and city ids changed by
        /// CidadeVM_OnSelected.
        /// </summary>
        public DadosUsuarioRecEstudDTO UsuarioDados
        {
            get { return _backingUsuarioDados; }
            set
            {
                if (Equals(_backingUsuarioDados, value))
                {
                    return;
                }
                _backingUsuarioDados = value;
                OnPropertyChanged();
            }
        }

        public string NomeErro
        {
            get { return _backingNomeErro; }
            set
            {
                // The static string.Equals compares ordinally and treats two nulls as equal, so
                // assigning the same message twice raises no second notification.
                if (string.Equals(_backingNomeErro, value))
                {
                    return;
                }
                _backingNomeErro = value;
                OnPropertyChanged();
            }
        }

        public string NomeMaeErro
        {
            get { return _backingNomeMaeErro; }
            set
            {
                if (string.Equals(_backingNomeMaeErro, value))
                {
                    return;
                }
                _backingNomeMaeErro = value;
                OnPropertyChanged();
            }
        }

        public string TelefoneErro
        {
            get { return _backingTelefoneErro; }
            set
            {
                if (string.Equals(_backingTelefoneErro, value))
                {
                    return;
                }
                _backingTelefoneErro = value;
                OnPropertyChanged();
            }
        }

        public string CepErro
        {
            get { return _backingCepErro; }
            set
            {
                if (string.Equals(_backingCepErro, value))
                {
                    return;
                }
                _backingCepErro = value;
                OnPropertyChanged();
            }
        }

        public string BairroErro
        {
            get { return _backingBairroErro; }
            set
            {
                if (string.Equals(_backingBairroErro, value))
                {
                    return;
                }
                _backingBairroErro = value;
                OnPropertyChanged();
            }
        }

        public string LogradouroErro
        {
            get { return _backingLogradouroErro; }
            set
            {
                if (string.Equals(_backingLogradouroErro, value))
                {
                    return;
                }
                _backingLogradouroErro = value;
                OnPropertyChanged();
            }
        }

        public string NumeroErro
        {
            get { return _backingNumeroErro; }
            set
            {
                if (string.Equals(_backingNumeroErro, value))
                {
                    return;
                }
                _backingNumeroErro = value;
                OnPropertyChanged();
            }
        }

        public string ComplementoErro
        {
            get { return _backingComplementoErro; }
            set
            {
                if (string.Equals(_backingComplementoErro, value))
                {
                    return;
                }
                _backingComplementoErro = value;
                OnPropertyChanged();
            }
        }

        public string EstadoErro
        {
            get { return _backingEstadoErro; }
            set
            {
                if (string.Equals(_backingEstadoErro, value))
                {
                    return;
                }
                _backingEstadoErro = value;
                OnPropertyChanged();
            }
        }

        public string CidadeErro
        {
            get { return _backingCidadeErro; }
            set
            {
                if (string.Equals(_backingCidadeErro, value))
                {
                    return;
                }
                _backingCidadeErro = value;
                OnPropertyChanged();
            }
        }

        public string DataNascimentoErro
        {
            get { return _backingDataNascimentoErro; }
            set
            {
                if (string.Equals(_backingDataNascimentoErro, value))
                {
                    return;
                }
                _backingDataNascimentoErro = value;
                OnPropertyChanged();
            }
        }

        public string TipoCartao
        {
            get { return _backingTipoCartao; }
            set
            {
                if (string.Equals(_backingTipoCartao, value))
                {
                    return;
                }
                _backingTipoCartao = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// When non-null, Inicializar loads the record by this id instead of through Cartao; the
        /// two-argument constructor leaves it null.
        /// </summary>
        public string usuarioId
        {
            get { return _backingUsuarioId; }
            set
            {
                if (string.Equals(_backingUsuarioId, value))
                {
                    return;
                }
                _backingUsuarioId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Grau and Serie replace the record's values in atualizarUsuario only when they are not
        /// null; otherwise the loaded values are sent back.
        /// </summary>
        public string Grau
        {
            get { return _backingGrau; }
            set
            {
                if (string.Equals(_backingGrau, value))
                {
                    return;
                }
                _backingGrau = value;
                OnPropertyChanged();
            }
        }

        public string Serie
        {
            get { return _backingSerie; }
            set
            {
                if (string.Equals(_backingSerie, value))
                {
                    return;
                }
                _backingSerie = value;
                OnPropertyChanged();
            }
        }

        public bool StatusAguardarAprovacao
        {
            get { return _backingStatusAguardarAprovacao; }
            set
            {
                // Bool properties compare with ==, with the same early return as the
                // reference-typed ones.
                if (_backingStatusAguardarAprovacao == value)
                {
                    return;
                }
                _backingStatusAguardarAprovacao = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisibleNome
        {
            get { return _backingIsVisibleNome; }
            set
            {
                if (_backingIsVisibleNome == value)
                {
                    return;
                }
                _backingIsVisibleNome = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisibleDataNascimento
        {
            get { return _backingIsVisibleDataNascimento; }
            set
            {
                if (_backingIsVisibleDataNascimento == value)
                {
                    return;
                }
                _backingIsVisibleDataNascimento = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisibleNomeMae
        {
            get { return _backingIsVisibleNomeMae; }
            set
            {
                if (_backingIsVisibleNomeMae == value)
                {
                    return;
                }
                _backingIsVisibleNomeMae = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<EstadoDTO> Estados
        {
            get { return _backingEstados; }
            set
            {
                if (Equals(_backingEstados, value))
                {
                    return;
                }
                _backingEstados = value;
                OnPropertyChanged();
            }
        }

        public EstadoDTO Estado
        {
            get { return _backingEstado; }
            set
            {
                if (Equals(_backingEstado, value))
                {
                    return;
                }
                _backingEstado = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<CidadeDTO> Cidades
        {
            get { return _backingCidades; }
            set
            {
                if (Equals(_backingCidades, value))
                {
                    return;
                }
                _backingCidades = value;
                OnPropertyChanged();
            }
        }

        public CidadeDTO Cidade
        {
            get { return _backingCidade; }
            set
            {
                if (Equals(_backingCidade, value))
                {
                    return;
                }
                _backingCidade = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// True only when the constructor receives flagOrganizacao equal to 1; it picks school
        /// selection over the photo step when there is no card.
        /// </summary>
        public bool selecionaOrg;

        #endregion

        #region "Construtor"
        /// <summary>
        /// Entry for the flow without a card: Cartao stays null and usuarioId is filled, so
        /// Inicializar loads the record by id.
        /// </summary>
        public DadosCadastraisViewModel(
            CartaoDTO cartao,
            ParametrosRecEstudantilDTO periodoRec,
            int flagOrganizacao,
            string tipoCartao,
            bool statusAguardarAprovacao)
        {
            Title = "Dados Cadastrais";

            // For example, a flag of 1 gives true, while 0 or 2 gives false.
            selecionaOrg = (flagOrganizacao == 1);
            this.PeriodoRec = periodoRec;
            // A non-null id here sends Inicializar down the ObterDadosUsuario(string) path.
            this.usuarioId = GlobalResources.Current.usuarioTransporte.ToString();
            this.TipoCartao = tipoCartao;
            this.StatusAguardarAprovacao = statusAguardarAprovacao;

            // Runs last so the services are resolved before Inicializar can be called on this
            // instance.
            InitializeIoC();
        }

        /// <summary>
        /// Entry for the card-based flow: usuarioId stays null, so Inicializar reads the record
        /// through Cartao.
        /// </summary>
        public DadosCadastraisViewModel(CartaoDTO cartao, ParametrosRecEstudantilDTO periodoRec)
        {
            Title = "Dados Cadastrais";

            Cartao = cartao;
            PeriodoRec = periodoRec;

            InitializeIoC();
        }

        /// <summary>
        /// DateTime.TryParse uses the current culture, so whether a text such as "31/12/2000"
        /// counts as a date depends on the device settings; null or empty input returns false.
        /// </summary>
        public static bool IsDateTime(string txtDate)
        {
            DateTime tempDate;
            return DateTime.TryParse(txtDate, out tempDate);
        }

        #endregion

        #region "Métodos"

        /// <summary>
        /// Loads everything the screen needs in order: states, then the user record, then the
        /// visibility of the identity fields.
        /// </summary>
        public async Task Inicializar()
        {
            // Ignores the call while another operation holds the busy flag, so repeated
            // appearances do not start overlapping loads.
            if (IsBusy)
            {
                return;
            }

            try
            {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();

                // Must finish before the record is read, because both ObterDadosUsuario overloads
                // look up Estado inside Estados.
                await CarregarEstados();

                // The two-argument constructor leaves usuarioId null, which selects the card-based
                // lookup.
                if (this.usuarioId == null)
                {
                    await ObterDadosUsuario();
                }
                else
                {
                    await ObterDadosUsuario(this.usuarioId);
                }

                // Runs after the record is loaded, so only the identity fields missing from the
                // server data become visible.
                this.ValidarDadosSensiveis();

                HideLoading();
                NotBusy();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                // The alert is posted to the UI thread, so this method can finish before the
                // message appears.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                // Clears the loading and busy state whether the load succeeded or failed, so the
                // screen is not left locked.
                HideLoading();
                NotBusy();
                SetHasRecords();
            }
        }

        /// <summary>
        /// Replaces Estados with a fresh collection; a null service result becomes an empty list,
        /// so after a successful call Estados is never null.
        /// </summary>
        public async Task CarregarEstados()
        {
            try
            {
                var result = await _enderecoServices.ConsultarEstados(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado);

                Estados = new ObservableCollection<EstadoDTO>(result ?? new List<EstadoDTO>());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Resolves all services on a thread-pool task and blocks with Wait, so the constructor
        /// only returns after every field below is set.
        /// </summary>
        private void InitializeIoC()
        {
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
                _enderecoServices = IoCContainer.Container.Resolve<IEnderecoServices>();
                _keyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();
                _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();
            }).Wait();
        }

        /// <summary>
        /// Shows the name, guardian name and birth date inputs only when the loaded value is
        /// missing; if UsuarioDados is null, the null-conditional reads yield null and all three
        /// become visible.
        /// </summary>
        private void ValidarDadosSensiveis()
        {
            // A value made only of spaces counts as missing, the same as null or empty.
            if (string.IsNullOrEmpty(this.UsuarioDados?.nome) || (string.IsNullOrWhiteSpace(this.UsuarioDados?.nome)))
            {
                this.IsVisibleNome = true;
            }

            if (string.IsNullOrEmpty(this.UsuarioDados?.nomeMae) || (string.IsNullOrWhiteSpace(this.UsuarioDados?.nomeMae)))
            {
                this.IsVisibleNomeMae = true;
            }

            if (string.IsNullOrEmpty(this.UsuarioDados?.birthDate) || (string.IsNullOrWhiteSpace(this.UsuarioDados?.birthDate)))
            {
                this.IsVisibleDataNascimento = true;
            }
        }

        /// <summary>
        /// Clears each field's message before checking it, so errors fixed since the last run
        /// disappear, and returns true only when every error property is null or empty.
        /// </summary>
        private bool ValidarFormulario()
        {
            this.NomeErro = string.Empty;

            if (string.IsNullOrEmpty(this.UsuarioDados?.nome) || (string.IsNullOrWhiteSpace(this.UsuarioDados?.nome)) )
            {
                // A failing identity field is also made visible, so the user can fill it even if
                // it was hidden after loading.
                this.NomeErro = "Preencha o nome";
                this.IsVisibleNome = true;
            }

            this.NomeMaeErro = string.Empty;
            if (string.IsNullOrEmpty(this.UsuarioDados?.nomeMae) || (string.IsNullOrWhiteSpace(this.UsuarioDados?.nomeMae)))
            {
                this.NomeMaeErro = "Preencha o nome do responsável";
                this.IsVisibleNomeMae = true;
            }

            this.DataNascimentoErro = string.Empty;

            if (string.IsNullOrEmpty(this.UsuarioDados?.birthDate) || (string.IsNullOrWhiteSpace(this.UsuarioDados?.birthDate)))
            {
                this.DataNascimentoErro = "Preencha a data de nascimento com uma data válida";
                this.IsVisibleDataNascimento = true;
            }

            this.TelefoneErro = string.Empty;

            // The length is taken from the raw text before atualizarUsuario strips non-digits, so
            // mask characters count: "1199998888" passes with 10 characters and "119999888" fails
            // with 9.
            if (string.IsNullOrEmpty(this.UsuarioDados?.telefone) || (string.IsNullOrWhiteSpace(this.UsuarioDados?.telefone)) || (this.UsuarioDados?.telefone.Length < 10))
            {
                this.TelefoneErro = "Preencha o Celular corretamente (mínimo de 10 dígitos)";
            }

            this.CepErro = string.Empty;

            // Same rule as the phone with a minimum of 8 characters: "12345678" passes and
            // "1234567" fails.
            if (string.IsNullOrEmpty(this.UsuarioDados?.cep) || (string.IsNullOrWhiteSpace(this.UsuarioDados?.cep)) || (this.UsuarioDados?.cep.Length < 8))
            {
                this.CepErro = "Preencha o CEP corretamente (mínimo de 8 dígitos)";
            }

            this.BairroErro = string.Empty;

            if (string.IsNullOrEmpty(this.UsuarioDados?.bairro) || (string.IsNullOrWhiteSpace(this.UsuarioDados?.bairro)))
            {
                this.BairroErro = "Preencha o bairro";
            }

            this.LogradouroErro = string.Empty;

            if (string.IsNullOrEmpty(this.UsuarioDados?.logradouro) || (string.IsNullOrWhiteSpace(this.UsuarioDados?.logradouro)))
            {
                this.LogradouroErro = "Preencha o logradouro";
            }

            this.EstadoErro = string.Empty;

            // State and city are checked through the selected Estado and Cidade objects, not
            // through the ids stored in UsuarioDados.
            if (string.IsNullOrEmpty(this.Estado?.descricao) || (string.IsNullOrWhiteSpace(this.Estado?.descricao)))
            {
                this.EstadoErro = "Preencha o estado";
            }

            this.CidadeErro = string.Empty;

            if (string.IsNullOrEmpty(this.Cidade?.descricao) || (string.IsNullOrWhiteSpace(this.Cidade?.descricao)))
            {
                this.CidadeErro = "Preencha a cidade";
            }

            // NumeroErro and ComplementoErro are part of this result but are not assigned anywhere
            // in this class, so they stay null and do not block submission.
            return string.IsNullOrEmpty(this.NomeErro) && string.IsNullOrWhiteSpace(this.NomeErro) &&
                string.IsNullOrEmpty(this.NomeMaeErro) && string.IsNullOrWhiteSpace(this.NomeMaeErro) &&
                string.IsNullOrEmpty(this.DataNascimentoErro) && string.IsNullOrWhiteSpace(this.DataNascimentoErro) &&
                string.IsNullOrEmpty(this.TelefoneErro) && string.IsNullOrWhiteSpace(this.TelefoneErro) &&
                string.IsNullOrEmpty(this.CepErro) && string.IsNullOrWhiteSpace(this.CepErro) &&
                string.IsNullOrEmpty(this.BairroErro) && string.IsNullOrWhiteSpace(this.BairroErro) &&
                string.IsNullOrEmpty(this.LogradouroErro) && string.IsNullOrWhiteSpace(this.LogradouroErro) &&
                string.IsNullOrEmpty(this.NumeroErro) && string.IsNullOrWhiteSpace(this.NumeroErro) &&
                string.IsNullOrEmpty(this.ComplementoErro) && string.IsNullOrWhiteSpace(this.ComplementoErro) &&
                string.IsNullOrEmpty(this.EstadoErro) && string.IsNullOrWhiteSpace(this.EstadoErro) &&
                string.IsNullOrEmpty(this.CidadeErro) && string.IsNullOrWhiteSpace(this.CidadeErro);
        }

        #endregion

        #region "Comandos"

        /// <summary>
        /// The command is created on first access and cached in _navigateBackCommand, so bindings
        /// always receive the same instance.
        /// </summary>
        public ICommand NavigateBackCommand
        {
            get { return _navigateBackCommand ?? (_navigateBackCommand = new Command(async () => await ExecuteNavigateBackCommand())); }
        }

        /// <summary>
        /// The pop is posted to the UI thread, so the returned task completes before the page
        /// actually closes.
        /// </summary>
        public virtual async Task ExecuteNavigateBackCommand()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PopAsync();
            });
        }

        public ICommand NavigateFowardCommand
        {
            get { return _navigateFowardCommand ?? (_navigateFowardCommand = new Command(async () => await ExecuteNavigateFowardCommand())); }
        }

        /// <summary>
        /// Runs validation, then asks for confirmation, then saves, then navigates; each step runs
        /// only if the one before it succeeded.
        /// </summary>
        public virtual async Task ExecuteNavigateFowardCommand()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                // When validation fails, the error properties are already filled for the view to
                // show, and only a general alert is added below.
                if (this.ValidarFormulario())
                {
                    if (await DisplayQuestionAsync("Atenção!", "Seus dados serão atualizados, você deseja continuar?"))
                    {
                        Busy();
                        ShowLoading("Carregando...");

                        // A false result from the save leaves the user on this screen with no
                        // message, and the busy state is cleared further down.
                        if (await this.atualizarUsuario())
                        {
                            // Without a card, the selecionaOrg flag from the constructor decides
                            // the next screen.
                            if (Cartao == null)
                            {
                                if (selecionaOrg)
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await NavigationService.PushAsync(new SelecaoEscolaViewModel(PeriodoRec, TipoCartao));
                                    });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await NavigationService.PushAsync(new FotoViewModel(
                                             null,
                                            PeriodoRec,
                                            TipoCartao,
                                            StatusAguardarAprovacao,
                                            IoCContainer.Container.Resolve<IRecargaServices>()));
                                    });
                                }
                            }
                            else
                            {
                                // With a card, the decision comes from the global registration
                                // settings: the card type whose id matches the card's TipoCartaoId
                                // says whether a school must be selected.
                                if (GlobalResources.Current.Usuario.funcionalidade.recadastramento.tiposCartao.FirstOrDefault(tc => tc.id == Cartao.AreaPermiteRecarga.TipoCartaoId).selecionaOrg == true)
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await NavigationService.PushAsync(new SelecaoEscolaViewModel(Cartao, PeriodoRec));
                                    });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await NavigationService.PushAsync(new FotoViewModel(
                                            null,
                                            Cartao,
                                            PeriodoRec,
                                            IoCContainer.Container.Resolve<IRecargaServices>()));
                                    });
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Shown only when ValidarFormulario returned false; a declined confirmation
                    // shows nothing.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlertAsync("O formulário apresentou problemas de preenchimento. Faça as correções antes de continuar.");
                    });
                }

                // Reached on every path that does not throw; the navigation above is only queued,
                // so the new page may open after the busy state has already been cleared.
                NotBusy();
                HideLoading();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        /// <summary>
        /// Normalizes the record and sends it; any failure, including a null cep or telefone, is
        /// turned into one AppException with a generic message.
        /// </summary>
        async Task<bool> atualizarUsuario()
        {
            try
            {
                // Removes every non-digit, so "12345-678" becomes "12345678"; telefone is handled
                // the same way, so "(11) 98888-7777" becomes "11988887777".
                UsuarioDados.cep = Regex.Replace(UsuarioDados.cep, "[^0-9]", "");
                // A null numero stays null instead of going through Regex.Replace.
                UsuarioDados.numero = UsuarioDados.numero != null ? Regex.Replace(UsuarioDados.numero, "[^0-9]", "") : null;
                UsuarioDados.telefone = Regex.Replace(UsuarioDados.telefone, "[^0-9]", "");
                

                // Values set on this view model win over the loaded ones; a null Grau or Serie
                // keeps what came from the server.
                UsuarioDados.grau = this.Grau != null ? this.Grau : UsuarioDados.grau;
                UsuarioDados.serie = this.Serie != null ? this.Serie : UsuarioDados.serie;


                // The CAS credentials and database come from global settings, and the host comes
                // from the user's registration configuration; the boolean result is passed
                // straight back to the forward command.
                return await _recadastramentoService.putDadosCadastrais(
                    GlobalResources.Current.ParametrosCas.CasUsername,
                    GlobalResources.Current.ParametrosCas.CasPassword,
                    GlobalResources.Current.ParametrosCas.CasUrl,
                    GlobalResources.Current.ParametrosCas.CasDatabase,
                    GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                    UsuarioDados
                );
            }
            catch (Exception)
            {
                throw new AppException("Ocorreu erro ao salvar os dados");
            }
        }

        /// <summary>
        /// Loads the record for an explicit user id, scoped to the global organization id.
        /// </summary>
        private async Task ObterDadosUsuario(string usuarioId)
        {
            try
            {
                var result = await _recadastramentoService.getDadosCadastrais(
                    GlobalResources.Current.ParametrosCas.CasUsername,
                    GlobalResources.Current.ParametrosCas.CasPassword,
                    GlobalResources.Current.ParametrosCas.CasUrl,
                    GlobalResources.Current.ParametrosCas.CasDatabase,
                    GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                    usuarioId.ToString(),
                    GlobalResources.Current.organizacaoId.ToString()
                );
                UsuarioDados = result;
                // Estados must already be loaded, because the state is found by matching its id
                // against UsuarioDados.estado; a null record clears Estado and leaves Cidade as it
                // was.
                this.Estado = UsuarioDados == null ? null : this.Estados.FirstOrDefault(e => e.id == UsuarioDados.estado);
                if (this.Estado != null)
                {
                    // A temporary city that carries only the stored id, because CunsultarCidade
                    // reads Cidade.id; it is then replaced by the service's first match, which can
                    // be null.
                    this.Cidade = new CidadeDTO { id = UsuarioDados.cidade };
                    this.Cidade = await this.CunsultarCidade();
                }
            }
            catch (Exception tg)
            {
                throw tg;
            }
        }

        /// <summary>
        /// Loads the record for the card's user, first scoped to the entity of the card's recharge
        /// area.
        /// </summary>
        private async Task ObterDadosUsuario()
        {
            try
            {
                var result = await _recadastramentoService.getDadosCadastrais(
                    GlobalResources.Current.ParametrosCas.CasUsername,
                    GlobalResources.Current.ParametrosCas.CasPassword,
                    GlobalResources.Current.ParametrosCas.CasUrl,
                    GlobalResources.Current.ParametrosCas.CasDatabase,
                    GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                    Cartao.UsuarioId,
                    Cartao.AreaPermiteRecarga.EntidadeId.ToString()
                );
                UsuarioDados = result;
                // For example, if the scoped call returns a record with an empty nome, the second
                // call without the entity argument replaces it, whatever that call returns.
                if (UsuarioDados == null || string.IsNullOrEmpty(UsuarioDados.nome))
                {
                    result = await _recadastramentoService.getDadosCadastrais(
                        GlobalResources.Current.ParametrosCas.CasUsername,
                        GlobalResources.Current.ParametrosCas.CasPassword,
                        GlobalResources.Current.ParametrosCas.CasUrl,
                        GlobalResources.Current.ParametrosCas.CasDatabase,
                        GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                        Cartao.UsuarioId
                    );
                    UsuarioDados = result;
                }

                // Same state and city resolution as in the id-based overload, applied to whichever
                // result was kept.
                this.Estado = UsuarioDados == null ? null : this.Estados.FirstOrDefault(e => e.id == UsuarioDados.estado);
                if (this.Estado != null)
                {
                    this.Cidade = new CidadeDTO { id = UsuarioDados.cidade };
                    this.Cidade = await this.CunsultarCidade();
                }
            }
            catch (Exception tg)
            {
                throw tg;
            }
        }

        /// <summary>
        /// Meant for a change of state: it discards the selected city so a city from the previous
        /// state is not kept.
        /// </summary>
        public ICommand EstadoCommand
        {
            get { return _estadoCommand ?? (_estadoCommand = new Command(async () => await ExecuteEstadoCommand())); }
        }

        public virtual async Task ExecuteEstadoCommand()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                // Replaces the city with an empty object instead of null; UsuarioDados.cidade
                // keeps its old id until a new city is picked.
                Cidade = new CidadeDTO();
                Busy();
            }
            catch (AppException ex)
            {
                HideLoading();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                NotBusy();
            }
        }

        public ICommand CidadeCommand
        {
            get { return _cidadeCommand ?? (_cidadeCommand = new Command(async () => await ExecuteCidadeCommand())); }
        }

        /// <summary>
        /// Opens the city picker for the selected state, or asks the user to pick a state first.
        /// </summary>
        public virtual async Task ExecuteCidadeCommand()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                Busy();

                // Hides the keyboard so it does not cover the popup.
                _keyboardHelper.HideKeyboard();

                if (Estado != null)
                {
                    SelecaoCidadeViewModel cidadeVM = new SelecaoCidadeViewModel(Estado);

                    // Each call creates a new picker, so the handler is attached once per popup
                    // instance.
                    cidadeVM.OnSelected += CidadeVM_OnSelected;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The popup is pushed on the UI thread; the finally block clears the busy
                        // flag before it appears.
                        await NavigationService.PushPopupAsync(cidadeVM);
                    });
                }
                else
                {
                    HideLoading();

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlertAsync("Atenção!", "Selecione o estado para então selecionar a cidade.", "OK");
                    });
                }
            }
            catch (AppException ex)
            {
                HideLoading();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                NotBusy();
            }
        }

        /// <summary>
        /// Called by the picker; it stores the chosen city and copies the state and city ids into
        /// the record, because that is the only place where UsuarioDados.estado and cidade change.
        /// </summary>
        private async void CidadeVM_OnSelected(object sender, object selectedItem)
        {
            Cidade = selectedItem as CidadeDTO;

            // If the selection is not a CidadeDTO, Cidade becomes null and the record's ids are
            // left as they were.
            if (Cidade != null)
            {
                this.UsuarioDados.estado = Estado.id;
                this.UsuarioDados.cidade = Cidade.id;
            }

            // The popup is closed whether or not a valid city was chosen.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PopPopupAsync();
            });
        }

        /// <summary>
        /// Cache fields for the lazily created commands above; each is set the first time its
        /// command property is read.
        /// </summary>
        ICommand _navigateBackCommand;
        ICommand _navigateFowardCommand;
        ICommand _estadoCommand;
        ICommand _cidadeCommand;

        #endregion

        /// <summary>
        /// Fills bairro and logradouro from a CEP lookup; being async void, callers cannot await it
        /// or see its errors, and only an AppException reaches the user as an alert.
        /// </summary>
        public async void BuscarEnderecoCep(string cep)
        {
            try
            {
                ShowLoading("Carregando...");
                Busy();

                // The CEP is sent exactly as given; this method does not strip its formatting.
                var endereco = await _usuarioServices.ConsultarCep(
                    GlobalResources.Current.UrlEstudantil,
                    GlobalResources.Current.Praca.RawDescriptografado,
                    cep);

                // These overwrite whatever the user typed in those fields; number and complement
                // are left as they were.
                UsuarioDados.bairro = endereco.bairro;
                UsuarioDados.logradouro = endereco.rua;
            }
            catch (AppException ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }
        /// <summary>
        /// Needs both Estado and Cidade to be non-null, because it queries the cities of Estado.id
        /// filtered by Cidade.id; it returns the first match, or null when the list is empty.
        /// </summary>
        private async Task<CidadeDTO> CunsultarCidade()
        {
            try
            {
                return (await _enderecoServices.ConsultarCidades(
                 GlobalResources.Current.Praca.host,
                 GlobalResources.Current.Praca.RawDescriptografado,
                 Estado.id,
                 Cidade.id.ToString())).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
