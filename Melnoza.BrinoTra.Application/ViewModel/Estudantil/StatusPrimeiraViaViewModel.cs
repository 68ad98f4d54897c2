/*
 * Backs a screen that shows the status of a student re-registration or of a first-copy card
 * request, with change-notifying properties for the view to bind to. Each of the four constructors
 * sets up one mode and first resolves the navigation and domain services from the IoC container,
 * so every later service call depends on that step. The async loaders send CAS credentials and the
 * re-registration host from GlobalResources to the re-registration and address services and store
 * the results in the bound properties. Inicializar works only on the Pedido and PrimeiraVia set by
 * the first-copy constructor, and CarregarPostosAtendimento needs PeriodoRec to be set. The
 * commands close the current popup and push the next view model on the main thread.
 */
using Autofac;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    public class StatusPrimeiraViaViewModel : NavigationViewModel
    {
        /// <summary>
        /// Backing field for the protected service property. Its setter stores a value and raises
        /// change notification only when object.Equals says the value differs from the current one.
        /// The other notifying properties below follow the same guard.
        /// </summary>
        private IRecadastramentoService _recadastramentoServiceValue;
        protected IRecadastramentoService _recadastramentoService
        {
            get { return _recadastramentoServiceValue; }
            set
            {
                if (Equals(_recadastramentoServiceValue, value))
                {
                    return;
                }

                _recadastramentoServiceValue = value;
                OnPropertyChanged(nameof(_recadastramentoService));
            }
        }

        private IEnderecoServices _enderecoServicesValue;
        protected IEnderecoServices _enderecoServices
        {
            get { return _enderecoServicesValue; }
            set
            {
                if (Equals(_enderecoServicesValue, value))
                {
                    return;
                }

                _enderecoServicesValue = value;
                OnPropertyChanged(nameof(_enderecoServices));
            }
        }

        /// <summary>
        /// Resolved in InitializeIoC together with the other services. It is a plain field, so
        /// assigning it raises no notification.
        /// </summary>
        protected IRecargaServices _recargaServices;

        private ICartaoServices _cartaoServices;

        private IRecadastramentoRestService _recadastramentoRestService;

        /// <summary>
        /// CarregarPostosAtendimento fills this, and ObterDadosRecadastramento reads its first
        /// entry to build the service-point address text.
        /// </summary>
        private ICollection<PostoAtendimentoDTO> _listaPostoAtendimento;
        public ICollection<PostoAtendimentoDTO> ListaPostoAtendimento
        {
            get { return _listaPostoAtendimento; }
            set
            {
                if (Equals(_listaPostoAtendimento, value))
                {
                    return;
                }

                _listaPostoAtendimento = value;
                OnPropertyChanged(nameof(ListaPostoAtendimento));
            }
        }

        private bool _permiteRecadastramentoEstudantil;
        public bool PermiteRecadastramentoEstudantil
        {
            get
            {
                return _permiteRecadastramentoEstudantil;
            }

            set
            {
                if (_permiteRecadastramentoEstudantil == value)
                {
                    return;
                }

                _permiteRecadastramentoEstudantil = value;
                OnPropertyChanged(nameof(PermiteRecadastramentoEstudantil));
            }
        }

        /// <summary>
        /// The constructor that takes ParametrosRecEstudantilDTO sets this in its card branch, and
        /// carregarPeriodo also sets it. CarregarPostosAtendimento reads its id, and the no-card
        /// path of the re-registration command passes it to DadosCadastraisViewModel. It is null
        /// until one of these runs, and carregarPeriodo sets it to null when no period matches
        /// today.
        /// </summary>
        private ParametrosRecEstudantilDTO PeriodoRec;

        private DadosUsuarioRecEstudDTO _usuarioDados;
        public DadosUsuarioRecEstudDTO UsuarioDados
        {
            get { return _usuarioDados; }
            set
            {
                if (Equals(_usuarioDados, value))
                {
                    return;
                }

                _usuarioDados = value;
                OnPropertyChanged(nameof(UsuarioDados));
            }
        }

        private GetRecadastramentoDTO _recadastramento;
        public GetRecadastramentoDTO Recadastramento
        {
            get { return _recadastramento; }
            set
            {
                if (Equals(_recadastramento, value))
                {
                    return;
                }

                _recadastramento = value;
                OnPropertyChanged(nameof(Recadastramento));
            }
        }

        private CartaoDTO _cartao;
        public CartaoDTO Cartao
        {
            get { return _cartao; }
            set
            {
                if (Equals(_cartao, value))
                {
                    return;
                }

                _cartao = value;
                OnPropertyChanged(nameof(Cartao));
            }
        }

        /// <summary>
        /// Holds the description text that ObterDadosRecadastramento maps from
        /// Recadastramento.statusRecad, not the raw status code.
        /// </summary>
        private String _statusRecadastramento;
        public String StatusRecadastramento
        {
            get { return _statusRecadastramento; }
            set
            {
                if (String.Equals(_statusRecadastramento, value, StringComparison.Ordinal))
                {
                    return;
                }

                _statusRecadastramento = value;
                OnPropertyChanged(nameof(StatusRecadastramento));
            }
        }

        private AgendamentoRecadastramentoDTO _agendamento;
        public AgendamentoRecadastramentoDTO Agendamento
        {
            get { return _agendamento; }
            set
            {
                if (Equals(_agendamento, value))
                {
                    return;
                }

                _agendamento = value;
                OnPropertyChanged(nameof(Agendamento));
            }
        }

        private OrganizacaoDTO _escola;
        public OrganizacaoDTO Escola
        {
            get { return _escola; }
            set
            {
                if (Equals(_escola, value))
                {
                    return;
                }

                _escola = value;
                OnPropertyChanged(nameof(Escola));
            }
        }

        private ObservableCollection<EstadoDTO> _estados;
        public ObservableCollection<EstadoDTO> Estados
        {
            get { return _estados; }
            set
            {
                if (Equals(_estados, value))
                {
                    return;
                }

                _estados = value;
                OnPropertyChanged(nameof(Estados));
            }
        }

        private EstadoDTO _estado;
        public EstadoDTO Estado
        {
            get { return _estado; }
            set
            {
                if (Equals(_estado, value))
                {
                    return;
                }

                _estado = value;
                OnPropertyChanged(nameof(Estado));
            }
        }

        private ObservableCollection<CidadeDTO> _cidades;
        public ObservableCollection<CidadeDTO> Cidades
        {
            get { return _cidades; }
            set
            {
                if (Equals(_cidades, value))
                {
                    return;
                }

                _cidades = value;
                OnPropertyChanged(nameof(Cidades));
            }
        }

        /// <summary>
        /// ObterDadosUsuario first sets this to a placeholder that carries only an id. It then
        /// replaces it with the looked-up city, which may be null.
        /// </summary>
        private CidadeDTO _cidade;
        public CidadeDTO Cidade
        {
            get { return _cidade; }
            set
            {
                if (Equals(_cidade, value))
                {
                    return;
                }

                _cidade = value;
                OnPropertyChanged(nameof(Cidade));
            }
        }

        private bool _statusAprovacao;
        public bool StatusAprovacao
        {
            get
            {
                return _statusAprovacao;
            }

            set
            {
                if (_statusAprovacao == value)
                {
                    return;
                }

                _statusAprovacao = value;
                OnPropertyChanged(nameof(StatusAprovacao));
            }
        }

        private bool _agendamentoVisivel;
        public bool AgendamentoVisivel
        {
            get
            {
                return _agendamentoVisivel;
            }

            set
            {
                if (_agendamentoVisivel == value)
                {
                    return;
                }

                _agendamentoVisivel = value;
                OnPropertyChanged(nameof(AgendamentoVisivel));
            }
        }

        /// <summary>
        /// ObterDadosRecadastramento sets this true only when the status is neither APROVADO nor
        /// EM_ANALISE.
        /// </summary>
        private bool _isVisible;
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Plain field set only by the post-registration constructor and forwarded unchanged to
        /// DadosCadastraisViewModel.
        /// </summary>
        public int SelecionaOrg;

        private bool _possui_cartao;
        public bool PossuiCartao
        {
            get
            {
                return _possui_cartao;
            }

            set
            {
                if (_possui_cartao == value)
                {
                    return;
                }

                _possui_cartao = value;
                OnPropertyChanged(nameof(PossuiCartao));
            }
        }

        /// <summary>
        /// Display text for the card, built in the card constructors as the prefix "Cartão: " plus
        /// the card serial number.
        /// </summary>
        private string _cartaoDescricao;
        public string cartaoDescricao
        {
            get { return _cartaoDescricao; }
            set
            {
                if (String.Equals(_cartaoDescricao, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cartaoDescricao = value;
                OnPropertyChanged(nameof(cartaoDescricao));
            }
        }

        /// <summary>
        /// Display text for the card type, with the prefix "Tipo: ". It is a different property
        /// from TipoCartao below, even though the names differ only in case.
        /// </summary>
        private string _tipoCartao;
        public string tipoCartao
        {
            get { return _tipoCartao; }
            set
            {
                if (String.Equals(_tipoCartao, value, StringComparison.Ordinal))
                {
                    return;
                }

                _tipoCartao = value;
                OnPropertyChanged(nameof(tipoCartao));
            }
        }

        /// <summary>
        /// Holds the card type id as a string, set from tipId in the post-registration constructor.
        /// carregarPeriodo sends it to the period query, and the no-card path of the
        /// re-registration command forwards it.
        /// </summary>
        private string _tipCartao;
        public string TipoCartao
        {
            get { return _tipCartao; }
            set
            {
                if (String.Equals(_tipCartao, value, StringComparison.Ordinal))
                {
                    return;
                }

                _tipCartao = value;
                OnPropertyChanged(nameof(TipoCartao));
            }
        }

        /// <summary>
        /// Service-point address text, built for APROVADO re-registrations in
        /// ObterDadosRecadastramento.
        /// </summary>
        private string _enderecoOrganizacao;
        public string enderecoOrganizacao
        {
            get { return _enderecoOrganizacao; }
            set
            {
                if (String.Equals(_enderecoOrganizacao, value, StringComparison.Ordinal))
                {
                    return;
                }

                _enderecoOrganizacao = value;
                OnPropertyChanged(nameof(enderecoOrganizacao));
            }
        }

        /// <summary>
        /// Plain field with no change notification, set true only in the APROVADO branch of
        /// ObterDadosRecadastramento.
        /// </summary>
        public bool exibirEndereco;

        private bool _exibirOpcaoAlteraCartao;
        /// <summary>
        /// True only when the re-registration is neither APROVADO nor EM_ANALISE and more than one
        /// card is available.
        /// </summary>
        public bool exibirOpcaoAlteraCartao
        {
            get
            {
                return _exibirOpcaoAlteraCartao;
            }

            set
            {
                if (_exibirOpcaoAlteraCartao == value)
                {
                    return;
                }

                _exibirOpcaoAlteraCartao = value;
                OnPropertyChanged(nameof(exibirOpcaoAlteraCartao));
            }
        }
        public bool alterarCartao = false;

        /// <summary>
        /// The user's cards, passed to the card constructors. Its count decides whether the
        /// change-card option appears, and AlterarCartaoCommand hands it to
        /// SelecionarCartaoViewModel.
        /// </summary>
        private List<CartaoDTO> _listCartoes;
        public List<CartaoDTO> listCartoes
        {
            get { return _listCartoes; }
            set
            {
                if (Equals(_listCartoes, value))
                {
                    return;
                }

                _listCartoes = value;
                OnPropertyChanged(nameof(listCartoes));
            }
        }

        #region Params 2

        /// <summary>
        /// Set by the first-copy constructor. Inicializar reads its justificativa and may overwrite
        /// it with "Ok".
        /// </summary>
        private StatusPrimeiraViaDTO _primeiraVia;
        public StatusPrimeiraViaDTO PrimeiraVia
        {
            get { return _primeiraVia; }
            set
            {
                if (Equals(_primeiraVia, value))
                {
                    return;
                }

                _primeiraVia = value;
                OnPropertyChanged(nameof(PrimeiraVia));
            }
        }

        private PedidoDTO _pedido;
        public PedidoDTO Pedido
        {
            get { return _pedido; }
            set
            {
                if (Equals(_pedido, value))
                {
                    return;
                }

                _pedido = value;
                OnPropertyChanged(nameof(Pedido));
            }
        }

        /// <summary>
        /// Set in Inicializar to the first item of Pedido.Itens, or null when the order has no
        /// items.
        /// </summary>
        private ItemPedidoDTO _item;
        public ItemPedidoDTO Item
        {
            get { return _item; }
            set
            {
                if (Equals(_item, value))
                {
                    return;
                }

                _item = value;
                OnPropertyChanged(nameof(Item));
            }
        }

        private string _tipo;
        public string Tipo
        {
            get { return _tipo; }
            set
            {
                if (String.Equals(_tipo, value, StringComparison.Ordinal))
                {
                    return;
                }

                _tipo = value;
                OnPropertyChanged(nameof(Tipo));
            }
        }

        /// <summary>
        /// Starts true in the first-copy constructor. Inicializar may switch it off when there is
        /// no justification and back on for served orders.
        /// </summary>
        private bool _exibirJustificativa;
        public bool ExibirJustificativa
        {
            get { return _exibirJustificativa; }
            set
            {
                if (_exibirJustificativa == value)
                {
                    return;
                }

                _exibirJustificativa = value;
                OnPropertyChanged(nameof(ExibirJustificativa));
            }
        }
        #endregion
        /// <summary>
        /// Cartão padrão
        /// </summary>
        public StatusPrimeiraViaViewModel(GetRecadastramentoDTO recadastramento, List<CartaoDTO> cartoes, ParametrosRecEstudantilDTO periodo)
        {
            // Services must be resolved before anything else, because the later loaders and
            // commands call them and NavigationService.
            InitializeIoC();

            Recadastramento = recadastramento;

            AgendamentoVisivel = false;

            // The card branch needs both a card object and its serial number. Otherwise the title
            // becomes "Cadastramento" and all card fields keep their defaults.
            if (recadastramento.cartao != null && recadastramento.cartao.cardSerialNumber != null)
            {
                this.Title = "Recadastramento Estudantil";
                PossuiCartao = true;

                // Finds the user's card by exact equality of its serial number with the
                // re-registration card serial. FirstOrDefault yields null when nothing matches.
                Cartao = GlobalResources.Current.CartoesUsuario.FirstOrDefault(c => c.NumeroSerieCartao == Recadastramento.cartao.cardSerialNumber);
                cartaoDescricao = "Cartão: " + this.Cartao.NumeroSerieCartao;
                tipoCartao = "Tipo: " + this.Cartao.AreaPermiteRecarga.TipoCartaoDesc;
                listCartoes = cartoes;

                // The period is stored only in the card branch, so in the no-card case PeriodoRec
                // stays null.
                PeriodoRec = periodo;
            }
            else
                this.Title = "Cadastramento";
        }

        /// <summary>
        /// View cartão selecionado pelo usuario
        /// </summary>
        public StatusPrimeiraViaViewModel(GetRecadastramentoDTO recadastramento, List<CartaoDTO> cartoes, PeriodoRecadastramento periodo)
        {
            // Same resolution step as the other constructors, needed before the services and
            // NavigationService are used.
            InitializeIoC();

            Recadastramento = recadastramento;

            AgendamentoVisivel = false;

            if (recadastramento.cartao != null && recadastramento.cartao.cardSerialNumber != null)
            {
                this.Title = "Recadastramento Estudantil";
                PossuiCartao = true;

                Cartao = GlobalResources.Current.CartoesUsuario.FirstOrDefault(c => c.NumeroSerieCartao == Recadastramento.cartao.cardSerialNumber);
                
                // When no user card matches the serial, it closes the popup and shows an alert on
                // the main thread. It then returns early, so Title and PossuiCartao are already
                // set but the card texts and listCartoes stay unset.
                if (Cartao == null) 
                {
                   Device.BeginInvokeOnMainThread(async () =>
                   {
                        await NavigationService.PopPopupAsync();
                        await this.DisplayAlertAsync("Atenção!", "Houve um problema ao associar a solicitação de recadastramento com o CPF autenticado. Entre em contato pelo fale conosco para saber mais.", "OK");
                    });

                    return;
                }

                cartaoDescricao = "Cartão: " + this.Cartao.NumeroSerieCartao;
                tipoCartao = "Tipo: " + this.Cartao.AreaPermiteRecarga.TipoCartaoDesc;
                listCartoes = cartoes;
            }
            else
                this.Title = "Cadastramento";
        }

        /// <summary>
        /// View após finalizar o recadastramento
        /// </summary>
        public StatusPrimeiraViaViewModel(GetRecadastramentoDTO recadastramento, int selecionaOrg, int tipId, bool StatusAguardarAprovacao)
        {
            // Used after re-registration finishes. It stores the organization, the card type and
            // the approval flag so the no-card path of the re-registration command can forward
            // them.
            InitializeIoC();

            Recadastramento = recadastramento;

            AgendamentoVisivel = false;

            // The numeric id becomes text, so for example tipId 3 is stored as "3".
            // carregarPeriodo then sends that text as the card-type filter.
            TipoCartao = tipId.ToString();
            SelecionaOrg = selecionaOrg;
            StatusAprovacao = StatusAguardarAprovacao;

            this.Title = "Cadastramento";
        }

        /// <summary>
        /// View primeira via
        /// </summary>
        public StatusPrimeiraViaViewModel(StatusPrimeiraViaDTO primeiraVia, PedidoDTO pedido)
        {
            // First-copy mode: it stores the request and its order. Inicializar must run later to
            // derive the card and justification flags from them.
            InitializeIoC();

            PrimeiraVia = primeiraVia;
            Pedido = pedido;

            Tipo = "Solicitação de Primeira Via";
            ExibirJustificativa = true;

            this.Title = "Cadastramento";
        }

        public async Task carregarPeriodo()
        {
            try
            {
               // Fetches every re-registration period configured for the card type in TipoCartao,
               // authenticating with the CAS parameters held in GlobalResources.
               ICollection<ParametrosRecEstudantilDTO> listaPeriodos = await _recadastramentoService.getPeriodosPorTipoCartao(
                    GlobalResources.Current.ParametrosCas.CasUsername,
                    GlobalResources.Current.ParametrosCas.CasPassword,
                    GlobalResources.Current.ParametrosCas.CasUrl,
                    GlobalResources.Current.ParametrosCas.CasDatabase,
                    GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                    this.TipoCartao);

                // The service narrows the list to the periods valid on the current date.
                List<ParametrosRecEstudantilDTO> listaNaDataAtual = _recadastramentoService.ObterPeriodoRecadastramentoEstudantilNaDataAtual(listaPeriodos);

                // Takes the first current period, or null when none is current, and that value
                // replaces PeriodoRec.
                ParametrosRecEstudantilDTO periodo = listaNaDataAtual.FirstOrDefault();
                PeriodoRec = periodo;
            }
            catch (AppException ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                // The loading indicator and busy state are cleared whether the query succeeded or
                // failed.
                HideLoading();
                NotBusy();
            }
        }

        private void InitializeIoC()
        {
            // Resolves the services on a pool thread and blocks with Wait until it finishes, so
            // the constructor returns with every service set. A failure during resolution surfaces
            // from Wait wrapped in an AggregateException.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();

                _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();

                _enderecoServices = IoCContainer.Container.Resolve<IEnderecoServices>();

                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
            }).Wait();
        }

        public async Task Inicializar()
        {
            try
            {
                // The loading indicator is also cleared in finally, so an exception thrown before
                // the success path ends still dismisses it.
                ShowLoading("Carregando...");
                this.Busy();

                // Needs Pedido from the first-copy constructor. Item becomes null when the order
                // has no items.
                Item = Pedido.Itens.FirstOrDefault();

                // With no item, PossuiCartao keeps its previous value. Otherwise it is true only
                // when the item carries a card serial number.
                if (Item != null) 
                {
                    if (Item.NumeroSerieCartao != null)
                       PossuiCartao = true;
                    else
                       PossuiCartao = false;
                }

                // A missing justification hides the justification area that the constructor turned
                // on.
                if (PrimeiraVia.justificativa == null) 
                {
                    ExibirJustificativa = false;
                }

                // A served order overrides the previous step. For example, with status equal to
                // the Atendido description and a null justification, the area is first hidden,
                // then justificativa becomes "Ok" and it is shown again.
                if (Pedido.Status.Equals(StatusPedidoRecargaEnum.Atendido.Descricao))
                {
                    PrimeiraVia.justificativa = "Ok";
                    ExibirJustificativa = true;
                }

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        private async Task ObterDadosUsuario()
        {
            try
            {
                // First asks for the user's registration data scoped to the re-registration
                // organization id.
                UsuarioDados = await _recadastramentoService.getDadosCadastrais(
                    GlobalResources.Current.ParametrosCas.CasUsername,
                    GlobalResources.Current.ParametrosCas.CasPassword,
                    GlobalResources.Current.ParametrosCas.CasUrl,
                    GlobalResources.Current.ParametrosCas.CasDatabase,
                    GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                    GlobalResources.Current.UsuarioIdRecadastramento,
                    Recadastramento.organizacao.id.ToString());

                // If that returns nothing or a blank name, it asks again without the organization
                // id.
                if (UsuarioDados == null || String.IsNullOrEmpty(UsuarioDados.nome))
                {
                    UsuarioDados = await _recadastramentoService.getDadosCadastrais(
                        GlobalResources.Current.ParametrosCas.CasUsername,
                        GlobalResources.Current.ParametrosCas.CasPassword,
                        GlobalResources.Current.ParametrosCas.CasUrl,
                        GlobalResources.Current.ParametrosCas.CasDatabase,
                        GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                        GlobalResources.Current.UsuarioIdRecadastramento);
                }

                // Loads the state list for the configured host. The state is then chosen by
                // matching its id to UsuarioDados.estado, and it is null when nothing matches.
                var estados = await _enderecoServices.ConsultarEstados(
                   GlobalResources.Current.Praca.host,
                   GlobalResources.Current.Praca.RawDescriptografado);

                this.Estado = estados.FirstOrDefault(e => e.id == UsuarioDados.estado);
                // CunsultarCidade reads this.Cidade.id and this.Estado.id, so Estado and this
                // placeholder must be set before the next call.
                this.Cidade = new CidadeDTO() { id = UsuarioDados.cidade};
                this.Cidade = await CunsultarCidade();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task<CidadeDTO> CunsultarCidade()
        {
            try
            {
                // Queries the cities of the selected state, filtered by the current city id sent
                // as text, and returns the first result or null.
                return (await _enderecoServices.ConsultarCidades(
                 GlobalResources.Current.Praca.host,
                 GlobalResources.Current.Praca.RawDescriptografado,
                 this.Estado.id,
                 this.Cidade.id.ToString()))
                   .FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        private async Task CarregarAgendamento()
        {
            try
            {
              // Loads the appointment identified by the re-registration agenda id.
              Agendamento = await _recadastramentoService.ConsultarAgendamento(
                GlobalResources.Current.ParametrosCas.CasUsername,
                GlobalResources.Current.ParametrosCas.CasPassword,
                GlobalResources.Current.ParametrosCas.CasUrl,
                GlobalResources.Current.ParametrosCas.CasDatabase,
                GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                this.Recadastramento.agendaRecad.id);

                // The appointment is shown only when it exists and has an organization with a
                // positive id. An organization id of 0 keeps it hidden.
                AgendamentoVisivel = this.Agendamento != null && this.Agendamento.organizacao != null && this.Agendamento.organizacao.id > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task CarregarEscola()
        {
            try
            {
                // Loads the organization of the re-registration by its id into Escola.
                Escola = await _recadastramentoService.ConsultarOrganizacao(
                GlobalResources.Current.ParametrosCas.CasUsername,
                GlobalResources.Current.ParametrosCas.CasPassword,
                GlobalResources.Current.ParametrosCas.CasUrl,
                GlobalResources.Current.ParametrosCas.CasDatabase,
                GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                this.Recadastramento.organizacao.id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task ObterDadosRecadastramento()
        {
            try
            {
              // Maps the raw status code to its description through StatusRecadastramentoEnum.Get.
              StatusRecadastramento = (StatusRecadastramentoEnum.Get(Recadastramento.statusRecad)).Description;
              // APROVADO and EM_ANALISE hide both the main action and the change-card option. Only
              // APROVADO also loads the service points, which needs PeriodoRec, and builds the
              // address from the first one.
              if (Recadastramento.statusRecad == "APROVADO" || Recadastramento.statusRecad == "EM_ANALISE")
              {
                IsVisible = false;
                exibirOpcaoAlteraCartao = false;
                if (Recadastramento.statusRecad == "APROVADO")
                {
                   await CarregarPostosAtendimento();
                   exibirEndereco = true;
                   enderecoOrganizacao = "Posto de atendimento: " + ListaPostoAtendimento.FirstOrDefault().EnderecoCompleto;
                }
              }
              else
              {
                // For any other status, the change-card option appears only with more than one
                // card. For example, 2 cards give true, while 1 card or a null list give false.
                if (listCartoes != null && listCartoes.Count() > 1)
                {
                   exibirOpcaoAlteraCartao = true;
                }
                else
                {
                   exibirOpcaoAlteraCartao = false;
                }

                IsVisible = true;
              }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region commands
        public ICommand RecadastroEstudantilCommand
        {
            get
            {
                // The command is created on first access and cached, so bindings always get the
                // same instance.
                return _recadastroEstudantilCommand ??
                    (_recadastroEstudantilCommand = new Command(async () => await ExecuteRecadastroEstudantilCommand()));
            }
        }

        private ICommand _recadastroEstudantilCommand;

        public virtual async Task ExecuteRecadastroEstudantilCommand()
        {
            try
            {

              // Without a matched card, it opens the registration form with a null card plus the
              // period, organization, card type and approval state that were stored earlier.
              // Otherwise it passes the card and the card's own Periodo.
              if (Cartao == null)
              {
                // The pop and the push are posted to the main thread and are not awaited here, so
                // the loading indicator is cleared right after they are queued, not after
                // navigation completes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                   await NavigationService.PopPopupAsync();
                });

                ShowLoading("Carregando...");
                this.Busy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                   await NavigationService.PushAsync(new DadosCadastraisViewModel(null, PeriodoRec, SelecionaOrg, TipoCartao, StatusAprovacao));
                });

                HideLoading();
                NotBusy();
              }
              else
              {
                Device.BeginInvokeOnMainThread(async () =>
                {
                   await NavigationService.PopPopupAsync();
                });

                ShowLoading("Carregando...");
                this.Busy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                   await NavigationService.PushAsync(new DadosCadastraisViewModel(Cartao, Cartao.Periodo));
                });


                HideLoading();
                NotBusy();
              }

              HideLoading();
              NotBusy();
            }
            catch (AppException ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        public ICommand CancelarCommand
        {
            get
            {
                return _cancelarCommand ??
                    (_cancelarCommand = new Command(async () => await ExecuteCancelarCommand()));
            }
        }

        private ICommand _cancelarCommand;

        public virtual async Task ExecuteCancelarCommand()
        {
            // Only closes the popup. The posted action is not awaited, so the returned task
            // completes before the popup is gone.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PopPopupAsync();
            });
        }

        public ICommand AlterarCartaoCommand
        {
            get
            {
                return _alterarCartaoCommand ??
                    (_alterarCartaoCommand = new Command(async () => await ExecuteAlterarCartaoCommand()));
            }
        }

        private ICommand _alterarCartaoCommand;

        public virtual async Task ExecuteAlterarCartaoCommand()
        {
            // Closes the popup, then posts a separate action that pushes the card selection screen
            // with listCartoes. The two are queued in that order.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PopPopupAsync();
            });

            Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.PushAsync(new SelecionarCartaoViewModel(listCartoes));
                });
        }
        #endregion

        private async Task CarregarPostosAtendimento()
        {
            try
            {
                // Loads the service points for the current period id, so PeriodoRec must not be
                // null here.
                ICollection<PostoAtendimentoDTO> listaPostoAtendimento = await _recadastramentoService.ConsultarPostosAtendimento(
                GlobalResources.Current.ParametrosCas.CasUsername,
                GlobalResources.Current.ParametrosCas.CasPassword,
                GlobalResources.Current.ParametrosCas.CasUrl,
                GlobalResources.Current.ParametrosCas.CasDatabase,
                GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                PeriodoRec.id);

                 // Copies the result into a new ObservableCollection, which ListaPostoAtendimento
                 // then exposes.
                 ListaPostoAtendimento = new ObservableCollection<PostoAtendimentoDTO>(listaPostoAtendimento);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
