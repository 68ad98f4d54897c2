/*
 * Drives a Xamarin.Forms card options menu: it decides which card actions the signed-in user sees
 * and runs the flows behind them (first card, second copy, block, recadastramento, statement,
 * requests). The constructor resolves services from the IoC container. Inicializar must run next,
 * because it loads the card types, fills the parallel string lists that
 * ExecuteNavigateFowardCommand parses, and sets the menu flags. Most inputs come from
 * GlobalResources.Current, and several steps write back into it (usuarioTransporte, organizacaoId,
 * UsuarioIdRecadastramento, CartoesUsuario, recadastramento data), so later service calls depend
 * on what earlier steps stored. Flows end by pushing a view model on the main thread or by
 * resetting the main page.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Inicio
{
    /// <summary>
    /// Bindable state for the menu page. Every property setter returns early when the new value
    /// equals the current one (object.Equals for reference types, == for bool and double, ordinal
    /// comparison for the string), so reassigning the same value raises no PropertyChanged.
    /// </summary>
    public class MenuCartaoViewModel : NavigationViewModel
    {
        /// <summary>
        /// Backing store for the private _device property. It is written once, in the constructor,
        /// and is read by MinimizeApp.
        /// </summary>
        private IDevice _privateDevice;        
        private IUsuarioServices _usuarioServices;
        private ICartaoServices _cartaoServices;
        /// <summary>
        /// Protected, unlike the other services, so derived view models can reuse the same recarga
        /// and taxa services. All service fields are filled in the constructor before any method
        /// can run.
        /// </summary>
        protected IRecargaServices _recargaServices;
        private IRecadastramentoService _recadastramentoService;
        protected ITaxaServices _taxaServices;

        /// <summary>
        /// Periods that are current today for the card type chosen in ExecuteNavigateFowardCommand.
        /// The value is null when the service returns null. ExecuteRecadastroEstudantilCommand
        /// declares a local with the same name and does not touch this field.
        /// </summary>
        private List<ParametrosRecEstudantilDTO> PeriodoRec;

        private bool _permiteRecadastramentoEstudantil;
        private bool _menuRecadastramentoEstudantil;
        private bool _popUpRedirecionamento;
        /// <summary>
        /// Card types that may be ordered as a first card, loaded in Inicializar. Each entry feeds
        /// one item into every parallel string list built there.
        /// </summary>
        private ICollection<CartoesPermitidosParaPrimeiraViaDTO> _cartoes;
        private CartoesPermitidosParaPrimeiraViaDTO _cartao;
        /// <summary>
        /// Backs the lowercase cartao property, which is a different member from Cartao even though
        /// the names differ only in case.
        /// </summary>
        private CartaoDTO _fullcartao;
        private AreaDTO _area;
        /// <summary>
        /// Entries shaped "id - nome" for each allowed card type, shown to the user.
        /// </summary>
        private ObservableCollection<string> _tiposCartao;
        private List<string> _tiposControleVisual;
        private List<string> _organizacaoSelecionada;
        private List<string> _organizacaoTipoCartao;
        private List<string> _valorOganizacaoTipoCartao;
        /// <summary>
        /// Subset of TiposCartao, also "id - nome", for types the user may order again even though
        /// they already hold a card.
        /// </summary>
        private ObservableCollection<string> _tiposPermitePrimeiraViaNovamente;
        /// <summary>
        /// Backs the private TipoPedido property. This field is separate from _tipoPedido, which
        /// backs the public tipoPedido used by the first card flow.
        /// </summary>
        private TipoPedidoEnum _tipopedido;
        private ValorServicoDTO _valorServico;
        private TaxaCalculadaDTO _taxaServico;
        private ICollection<MotivosRestricoesCartoesDTO> _motivosRestricoes;
        private MotivosRestricoesCartoesDTO _motivoRestricao;
        private ObservableCollection<string> _motivosRestricao;
        private bool _naoPossuiCartao;
        private bool _possuiBloqueioCartao;
        private bool _exibeExtratoUsuario;
        private bool _bloqueioCartao;
        private bool _segundavia;
        private bool _menuPrimeiraVia;
        private bool _menuPrimeiraViaNovamente;
        private bool _menuRecargaCartao;
        private bool _menuSolicitacoesCartao;
        private double _valor;
        private ObservableCollection<DetalheTaxaDTO> _taxaDetalhe;
        private bool _haTaxas;
        private double _valorComTaxa;
        private ObservableCollection<FormasPagamentoDTO> _formasPagamento;
        private FormasPagamentoDTO _formaPagamento;
        private string _formaPagamentoErro;
        private bool _haFormaPagamento;
        private TipoPedidoEnum _tipoPedido;
        private ConsultarSiteDTO _consultarSite;
        private UsuByUssDTO _usuByUss;
        private ConsumerParameterDTO _paramVerificarAreaPrioritaria;

        /// <summary>
        /// Private, yet it still raises PropertyChanged under the literal name "_device".
        /// </summary>
        private IDevice _device
        {
            get => _privateDevice;
            set
            {
                if (object.Equals(_privateDevice, value))
                {
                    return;
                }
                _privateDevice = value;
                OnPropertyChanged("_device");
            }
        }

        /// <summary>
        /// Starts as true in the constructor. Inicializar recomputes it only when recadastramento
        /// is enabled. When it is false, ExecuteRecadastroEstudantilCommand collects no user ids
        /// and ends with the "no card found" warning.
        /// </summary>
        public bool PermiteRecadastramentoEstudantil
        {
            get => _permiteRecadastramentoEstudantil;
            set
            {
                if (_permiteRecadastramentoEstudantil == value)
                {
                    return;
                }
                _permiteRecadastramentoEstudantil = value;
                OnPropertyChanged("PermiteRecadastramentoEstudantil");
            }
        }

        /// <summary>
        /// Set to true only when recadastramento is enabled and the site popup is inactive
        /// (indAtivo other than 1). Set to false when the user has no card.
        /// </summary>
        public bool MenuRecadastramentoEstudantil
        {
            get => _menuRecadastramentoEstudantil;
            set
            {
                if (_menuRecadastramentoEstudantil == value)
                {
                    return;
                }
                _menuRecadastramentoEstudantil = value;
                OnPropertyChanged("MenuRecadastramentoEstudantil");
            }
        }

        /// <summary>
        /// Set to true when consultarSite.indAtivo is 1, which makes the view offer
        /// PopUpRedirecionamentoCommand instead of the recadastramento menu.
        /// </summary>
        public bool PopUpRedirecionamento
        {
            get => _popUpRedirecionamento;
            set
            {
                if (_popUpRedirecionamento == value)
                {
                    return;
                }
                _popUpRedirecionamento = value;
                OnPropertyChanged("PopUpRedirecionamento");
            }
        }

        public ICollection<CartoesPermitidosParaPrimeiraViaDTO> Cartoes
        {
            get => _cartoes;
            set
            {
                if (object.Equals(_cartoes, value))
                {
                    return;
                }
                _cartoes = value;
                OnPropertyChanged("Cartoes");
            }
        }

        public CartoesPermitidosParaPrimeiraViaDTO Cartao
        {
            get => _cartao;
            set
            {
                if (object.Equals(_cartao, value))
                {
                    return;
                }
                _cartao = value;
                OnPropertyChanged("Cartao");
            }
        }

        public CartaoDTO cartao
        {
            get => _fullcartao;
            set
            {
                if (object.Equals(_fullcartao, value))
                {
                    return;
                }
                _fullcartao = value;
                OnPropertyChanged("cartao");
            }
        }

        public AreaDTO Area
        {
            get => _area;
            set
            {
                if (object.Equals(_area, value))
                {
                    return;
                }
                _area = value;
                OnPropertyChanged("Area");
            }
        }

        public ObservableCollection<string> TiposCartao
        {
            get => _tiposCartao;
            set
            {
                if (object.Equals(_tiposCartao, value))
                {
                    return;
                }
                _tiposCartao = value;
                OnPropertyChanged("TiposCartao");
            }
        }

        /// <summary>
        /// Entries shaped "verificarControleVisual- nome". ExecuteNavigateFowardCommand parses the
        /// part before '-' as an int, and a value of 1 means the card type needs a photo.
        /// </summary>
        public List<string> controleVisual
        {
            get => _tiposControleVisual;
            set
            {
                if (object.Equals(_tiposControleVisual, value))
                {
                    return;
                }
                _tiposControleVisual = value;
                OnPropertyChanged("controleVisual");
            }
        }

        /// <summary>
        /// Entries shaped "selecionaEscola- nome". The parsed number becomes
        /// flagOrganizacaoCadastramento, which is passed to the recadastramento screens.
        /// </summary>
        public List<string> selecionarOrganizacao
        {
            get => _organizacaoSelecionada;
            set
            {
                if (object.Equals(_organizacaoSelecionada, value))
                {
                    return;
                }
                _organizacaoSelecionada = value;
                OnPropertyChanged("selecionarOrganizacao");
            }
        }

        /// <summary>
        /// Entries shaped "flagVerificaAprovacao- nome". A parsed value of 1 makes the first card
        /// request take its organization from valorOrganizacaoTipoCartao and wait for approval.
        /// </summary>
        public List<string> selecionarOrganizacaoTipoCartao
        {
            get => _organizacaoTipoCartao;
            set
            {
                if (object.Equals(_organizacaoTipoCartao, value))
                {
                    return;
                }
                _organizacaoTipoCartao = value;
                OnPropertyChanged("selecionarOrganizacaoTipoCartao");
            }
        }
        /// <summary>
        /// Entries shaped "valorOrganizacao- nome". This list is read only when the matching
        /// approval flag is 1, and its number replaces GlobalResources.Current.organizacaoId.
        /// </summary>
        public List<string> valorOrganizacaoTipoCartao
        {
            get => _valorOganizacaoTipoCartao;
            set
            {
                if (object.Equals(_valorOganizacaoTipoCartao, value))
                {
                    return;
                }
                _valorOganizacaoTipoCartao = value;
                OnPropertyChanged("valorOrganizacaoTipoCartao");
            }
        }
        public ObservableCollection<string> TiposPermitePrimeiraViaNovamente
        {
            get => _tiposPermitePrimeiraViaNovamente;
            set
            {
                if (object.Equals(_tiposPermitePrimeiraViaNovamente, value))
                {
                    return;
                }
                _tiposPermitePrimeiraViaNovamente = value;
                OnPropertyChanged("TiposPermitePrimeiraViaNovamente");
            }
        }

        /// <summary>
        /// Private and backed by _tipopedido. The first card flow reads and writes the public
        /// tipoPedido instead.
        /// </summary>
        private TipoPedidoEnum TipoPedido
        {
            get => _tipopedido;
            set
            {
                if (object.Equals(_tipopedido, value))
                {
                    return;
                }
                _tipopedido = value;
                OnPropertyChanged("TipoPedido");
            }
        }
        /// <summary>
        /// Replaced with a fresh instance at the start of each paid first card flow. It may hold
        /// the first card price plus the recarga price.
        /// </summary>
        public ValorServicoDTO valorServico
        {
            get => _valorServico;
            set
            {
                if (object.Equals(_valorServico, value))
                {
                    return;
                }
                _valorServico = value;
                OnPropertyChanged("valorServico");
            }
        }

        public TaxaCalculadaDTO taxaServico
        {
            get => _taxaServico;
            set
            {
                if (object.Equals(_taxaServico, value))
                {
                    return;
                }
                _taxaServico = value;
                OnPropertyChanged("taxaServico");
            }
        }
        /// <summary>
        /// Restriction reasons loaded only when the second copy or block menu is enabled.
        /// MotivosRestricao is the display form of the same items.
        /// </summary>
        public ICollection<MotivosRestricoesCartoesDTO> MotivosRestricoes
        {
            get => _motivosRestricoes;
            set
            {
                if (object.Equals(_motivosRestricoes, value))
                {
                    return;
                }
                _motivosRestricoes = value;
                OnPropertyChanged("MotivosRestricoes");
            }
        }

        public MotivosRestricoesCartoesDTO MotivoRestricao
        {
            get => _motivoRestricao;
            set
            {
                if (object.Equals(_motivoRestricao, value))
                {
                    return;
                }
                _motivoRestricao = value;
                OnPropertyChanged("MotivoRestricao");
            }
        }

        /// <summary>
        /// Entries shaped "id-descricao", with no spaces around the dash, unlike the card type
        /// lists.
        /// </summary>
        public ObservableCollection<string> MotivosRestricao
        {
            get => _motivosRestricao;
            set
            {
                if (object.Equals(_motivosRestricao, value))
                {
                    return;
                }
                _motivosRestricao = value;
                OnPropertyChanged("MotivosRestricao");
            }
        }

        /// <summary>
        /// Set to true when the CPF lookup in Inicializar returns an empty sequence. It then forces
        /// the first card menu on and the other card menus off.
        /// </summary>
        public bool NaoPossuiCartao
        {
            get => _naoPossuiCartao;
            set
            {
                if (_naoPossuiCartao == value)
                {
                    return;
                }
                _naoPossuiCartao = value;
                OnPropertyChanged("NaoPossuiCartao");
            }
        }

        public bool PossuiBloqueioCartao
        {
            get => _possuiBloqueioCartao;
            set
            {
                if (_possuiBloqueioCartao == value)
                {
                    return;
                }
                _possuiBloqueioCartao = value;
                OnPropertyChanged("PossuiBloqueioCartao");
            }
        }

        public bool ExtratoUsuario
        {
            get => _exibeExtratoUsuario;
            set
            {
                if (_exibeExtratoUsuario == value)
                {
                    return;
                }
                _exibeExtratoUsuario = value;
                OnPropertyChanged("ExtratoUsuario");
            }
        }
        public bool BloqueioCartao
        {
            get => _bloqueioCartao;
            set
            {
                if (_bloqueioCartao == value)
                {
                    return;
                }
                _bloqueioCartao = value;
                OnPropertyChanged("BloqueioCartao");
            }
        }
        public bool SegundaVia
        {
            get => _segundavia;
            set
            {
                if (_segundavia == value)
                {
                    return;
                }
                _segundavia = value;
                OnPropertyChanged("SegundaVia");
            }
        }
        public bool MenuPrimeiraVia
        {
            get => _menuPrimeiraVia;
            set
            {
                if (_menuPrimeiraVia == value)
                {
                    return;
                }
                _menuPrimeiraVia = value;
                OnPropertyChanged("MenuPrimeiraVia");
            }
        }
        public bool MenuPrimeiraViaNovamente
        {
            get => _menuPrimeiraViaNovamente;
            set
            {
                if (_menuPrimeiraViaNovamente == value)
                {
                    return;
                }
                _menuPrimeiraViaNovamente = value;
                OnPropertyChanged("MenuPrimeiraViaNovamente");
            }
        }

        public bool MenuRecargaCartao
        {
            get => _menuRecargaCartao;
            set
            {
                if (_menuRecargaCartao == value)
                {
                    return;
                }
                _menuRecargaCartao = value;
                OnPropertyChanged("MenuRecargaCartao");
            }
        }

        public bool MenuSolicitacoesCartao
        {
            get => _menuSolicitacoesCartao;
            set
            {
                if (_menuSolicitacoesCartao == value)
                {
                    return;
                }
                _menuSolicitacoesCartao = value;
                OnPropertyChanged("MenuSolicitacoesCartao");
            }
        }
        public double Valor
        {
            get => _valor;
            set
            {
                if (_valor == value)
                {
                    return;
                }
                _valor = value;
                OnPropertyChanged("Valor");
            }
        }

        /// <summary>
        /// Detail lines of the most recently computed tax. They are passed on to the block, second
        /// copy and first card screens together with HaTaxas.
        /// </summary>
        public ObservableCollection<DetalheTaxaDTO> Taxas
        {
            get => _taxaDetalhe;
            set
            {
                if (object.Equals(_taxaDetalhe, value))
                {
                    return;
                }
                _taxaDetalhe = value;
                OnPropertyChanged("Taxas");
            }
        }
        public bool HaTaxas
        {
            get => _haTaxas;
            set
            {
                if (_haTaxas == value)
                {
                    return;
                }
                _haTaxas = value;
                OnPropertyChanged("HaTaxas");
            }
        }
        public double ValorComTaxa
        {
            get => _valorComTaxa;
            set
            {
                if (_valorComTaxa == value)
                {
                    return;
                }
                _valorComTaxa = value;
                OnPropertyChanged("ValorComTaxa");
            }
        }
        public ObservableCollection<FormasPagamentoDTO> FormasPagamento
        {
            get => _formasPagamento;
            set
            {
                if (object.Equals(_formasPagamento, value))
                {
                    return;
                }
                _formasPagamento = value;
                OnPropertyChanged("FormasPagamento");
            }
        }

        public FormasPagamentoDTO FormaPagamento
        {
            get => _formaPagamento;
            set
            {
                if (object.Equals(_formaPagamento, value))
                {
                    return;
                }
                _formaPagamento = value;
                OnPropertyChanged("FormaPagamento");
            }
        }

        /// <summary>
        /// The ordinal comparison treats null and "" as different, so changing from one to the
        /// other raises PropertyChanged.
        /// </summary>
        public string FormaPagamentoErro
        {
            get => _formaPagamentoErro;
            set
            {
                if (string.Equals(_formaPagamentoErro, value, StringComparison.Ordinal))
                {
                    return;
                }
                _formaPagamentoErro = value;
                OnPropertyChanged("FormaPagamentoErro");
            }
        }
        public bool HaFormaPagamento
        {
            get => _haFormaPagamento;
            set
            {
                if (_haFormaPagamento == value)
                {
                    return;
                }
                _haFormaPagamento = value;
                OnPropertyChanged("HaFormaPagamento");
            }
        }
        /// <summary>
        /// Either PrimeriaViaCartao or PrimeiraViaComRecarga after the paid first card flow has
        /// priced the request. It is sent along to SolicitarPrimeiraVia and the payment screen.
        /// </summary>
        public TipoPedidoEnum tipoPedido
        {
            get => _tipoPedido;
            set
            {
                if (object.Equals(_tipoPedido, value))
                {
                    return;
                }
                _tipoPedido = value;
                OnPropertyChanged("tipoPedido");
            }
        }
        /// <summary>
        /// Loaded in Inicializar only when recadastramento is enabled and the user holds a card.
        /// Otherwise it keeps its previous value, which is null on a new instance, and that value
        /// is what the redirection popup receives.
        /// </summary>
        public ConsultarSiteDTO consultarSite
        {
            get => _consultarSite;
            set
            {
                if (object.Equals(_consultarSite, value))
                {
                    return;
                }
                _consultarSite = value;
                OnPropertyChanged("consultarSite");
            }
        }
        public UsuByUssDTO UsuByUss
        {
            get => _usuByUss;
            set
            {
                if (object.Equals(_usuByUss, value))
                {
                    return;
                }
                _usuByUss = value;
                OnPropertyChanged("UsuByUss");
            }
        }

        /// <summary>
        /// Filled by verificarAreaPrioritaria. Inicializar copies its active flag into
        /// GlobalResources.
        /// </summary>
        private ConsumerParameterDTO paramVerificarAreaPrioritaria
        {
            get => _paramVerificarAreaPrioritaria;
            set
            {
                if (object.Equals(_paramVerificarAreaPrioritaria, value))
                {
                    return;
                }
                _paramVerificarAreaPrioritaria = value;
                OnPropertyChanged("paramVerificarAreaPrioritaria");
            }
        }
       

        /// <summary>
        /// The services are resolved inside Task.Run and the constructor blocks on Wait, so every
        /// field is assigned before the constructor returns. A resolution failure surfaces as an
        /// AggregateException thrown from Wait.
        /// </summary>
        public MenuCartaoViewModel()
        {

            Title = "Opções de cartão";

            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _device = IoCContainer.Container.Resolve<IDevice>();
                _cartaoServices = IoCContainer.Container.Resolve<ICartaoServices>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
                _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();
                _taxaServices = IoCContainer.Container.Resolve<ITaxaServices>();
            }).Wait();
            // Default value, which stays in place when the user has no card or recadastramento is
            // disabled.
            PermiteRecadastramentoEstudantil = true;
            //INICIALIZA LISTS
            TiposCartao = new ObservableCollection<string>();
            // These collections are created only once. Inicializar clears and refills the same
            // instances, so views bound to them keep one collection object.
            MotivosRestricao = new ObservableCollection<string>();
            TiposPermitePrimeiraViaNovamente = new ObservableCollection<string>();
        }
        /// <summary>
        /// Loads everything the menu needs in a fixed order: area priority parameter, the user's
        /// cards, the transport user, the feature flags, the card types and their parallel lists,
        /// the menu decisions, and the restriction reasons. A call made while IsBusy is set returns
        /// at once, so overlapping runs are ignored.
        /// </summary>
        public async Task Inicializar()
        {
            
            if (IsBusy)
            {
                return;
            }
            try
            {
                ShowLoading("Carregando...");
                Busy();

                //SE O PARAMETRO WEB EXISTIR, APLICA AS RESTRIÇÕES DE MENU
                ShowLoading("Carregando parametrizações...");

                // verificarAreaPrioritaria creates the DTO before its first awaited call, and its
                // catch swallows failures. The next line can therefore read active, which stays
                // false after a failure or a null result.
                await verificarAreaPrioritaria();

                // Stored globally so that later card lookups which pass areaPrioritatia (the
                // non-CPF branch of ConsultarCartoes) see the current value.
                GlobalResources.Current.Usuario.funcionalidade.recarga.areaPrioritatia = paramVerificarAreaPrioritaria.active;


                ///////Busca os cartoes para ver se possui algum cartao///////////
                var possuiCartao = await ConsultarCartoes(cpf: true, isRecadastramento: false);
                // An empty result marks the user as having no card. The same result is used below
                // to decide which types allow another first card.
                NaoPossuiCartao = possuiCartao.Count() == 0;

                ShowLoading("Carregando informações do usuário.");

                //BUSCA IDENTIFICADOR DO USUARIO NO UTD - transporte
                UsuByUss = await _usuarioServices.ConsultarUsuPeloUss(
                     GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado,
                         int.Parse(GlobalResources.Current.Usuario.usuarioId));
                // These two globals are later read by the first card flow.
                // ExecuteNavigateFowardCommand refreshes them and may overwrite organizacaoId with
                // the organization configured for the card type.
                GlobalResources.Current.usuarioTransporte = UsuByUss.usuId;
                GlobalResources.Current.organizacaoId = UsuByUss.orgId;

                // Menu visibility starts as the recarga feature flags. MenuPrimeiraVia can be
                // overridden below, depending on whether the user has a card and whether
                // recadastramento is enabled.
                ExtratoUsuario = GlobalResources.Current.Usuario.funcionalidade.recarga.extratoUsuario;
                BloqueioCartao = GlobalResources.Current.Usuario.funcionalidade.recarga.bloquearCartao;
                SegundaVia = GlobalResources.Current.Usuario.funcionalidade.recarga.segundaViaCartao;
                MenuRecargaCartao = GlobalResources.Current.Usuario.funcionalidade.recarga.recargaCartao;
                MenuPrimeiraVia = GlobalResources.Current.Usuario.funcionalidade.recarga.primeiraViaCartao;
                MenuSolicitacoesCartao = GlobalResources.Current.Usuario.funcionalidade.recarga.solicitacoesCartao;

                //CARREGA TIPOS DE CARTÃO PERMITIDOS PARA PRIMEIRA VIA

                ShowLoading("Carregando..");
                Cartoes = await _recargaServices.CartoesPermitidosParaPrimeiraVia(
                   GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado);

                // CRIADO PARA IMPLEMENTAÇÃO DA FOTO
                controleVisual = new List<string>();
                // CRIADO PARA ORGANIZAÇÃO DA TELA DE RECADASTRAMENTO
                selecionarOrganizacao = new List<string>();
                //CRIADO PARA IMPLEMENTAÇÃO DA ORGANIZAÇÃO DO CARTAO
                valorOrganizacaoTipoCartao = new List<string>();
                selecionarOrganizacaoTipoCartao = new List<string>();


                //PERCORRE PARA ADICIONAR NA CONTROLLER
                TiposCartao.Clear();
                TiposPermitePrimeiraViaNovamente.Clear();
                // The four lists filled below are parallel to Cartoes and use the "value- name"
                // layout that ExecuteNavigateFowardCommand splits on '-'. TiposCartao uses "id -
                // name" instead. Changing a separator here means changing that parsing too.
                foreach (var cartao in Cartoes)
                {
                    TiposCartao.Add(cartao.id + " - " + cartao.nome);
                    controleVisual.Add(cartao.verificarControleVisual + "- " + cartao.nome);
                    selecionarOrganizacao.Add(cartao.selecionaEscola + "- " + cartao.nome);
                    selecionarOrganizacaoTipoCartao.Add(cartao.flagVerificaAprovacao + "- " + cartao.nome);
                    valorOrganizacaoTipoCartao.Add(cartao.valorOrganizacao + "- " + cartao.nome);

                    // A type is added when it allows a repeat first card and any of the user's
                    // cards has any area whose TipoCartaoDesc differs from the type's name. For
                    // example, a card with areas A and B makes type A eligible, because area B
                    // differs from A.
                    if ((cartao.permitePrimeiraViaNovamente == 1) && (possuiCartao.Any(p => p.Areas.Any(a => !a.TipoCartaoDesc.Equals(cartao.nome)))))
                    {
                        TiposPermitePrimeiraViaNovamente.Add(cartao.id + " - " + cartao.nome);
                    }
                }

                // Without a card, the first card menu is shown even if the feature flag was off,
                // and both the repeat and recadastramento menus are hidden.
                if (NaoPossuiCartao)
                {
                    MenuPrimeiraVia = true;
                    MenuPrimeiraViaNovamente = false;
                    MenuRecadastramentoEstudantil = false;
                }
                else
                {
                    //PARAMETROS PARA EXIBIR OU OCULTAR RECADASTRAMENTO ESTUDANTIL
                    ShowLoading("Carregando parametrizações...");
                    // The null-conditional comparison makes a missing recadastramento count as
                    // disabled. In that case the menu flags keep the feature values set above, and
                    // MenuPrimeiraViaNovamente keeps its current value.
                    if (GlobalResources.Current.Usuario.funcionalidade.recadastramento?.habilitaRecadastramento == true)
                    {
                        // This needs a positive id and a non-empty host. It may end up false and
                        // then be forced back to true when the site popup is active.
                        PermiteRecadastramentoEstudantil = (GlobalResources.Current.Usuario.funcionalidade.recadastramento != null &&
                                                            GlobalResources.Current.Usuario.funcionalidade.recadastramento.id > 0 &&
                                                            GlobalResources.Current.Usuario.funcionalidade.recadastramento.host != null &&
                                                            GlobalResources.Current.Usuario.funcionalidade.recadastramento.host.Count() > 0);

                        consultarSite = await _usuarioServices.HabilitarPopUpSite(
                           GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado);

                        // With indAtivo 1 the popup replaces the recadastramento menu, and
                        // MenuRecadastramentoEstudantil is left unchanged. Any other value hides
                        // the popup and shows the menu.
                        if (consultarSite.indAtivo == 1)
                        {
                            PopUpRedirecionamento = true;
                            PermiteRecadastramentoEstudantil = true;
                        }
                        else
                        {
                            PopUpRedirecionamento = false;

                            MenuRecadastramentoEstudantil = true;
                        }

                        //CONFIGURA O MENU DE PRIMEIRA VIA COM BASE NA QUANTIDADE DA  LISTA QUE TIPO POSSUI
                        if (TiposPermitePrimeiraViaNovamente.Count == 0)
                        {
                            //Primeira Via Novamente n é possivel.
                            MenuPrimeiraViaNovamente = false;
                        }
                        else
                        {
                            //Libera menu
                            MenuPrimeiraViaNovamente = true;
                        }

                        // A user who holds a card and has recadastramento enabled never sees the
                        // plain first card menu. Only the repeat menu can appear, when eligible
                        // types exist.
                        MenuPrimeiraVia = false;
                    }
                }

                // Restriction reasons are fetched only when a screen that uses them is reachable,
                // which saves a call when both menus are off.
                if (SegundaVia == true || BloqueioCartao == true)
                {
                    //MOTIVOS RESTRICOES:
                    ShowLoading("Carregando parametrizações...");
                    MotivosRestricoes = await _recargaServices.MotivosRestricoesCartoes(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado);

                    // The list is cleared and refilled so that repeated initialisation keeps one
                    // entry per reason.
                    MotivosRestricao.Clear();
                    foreach (var m in MotivosRestricoes)
                    {
                        MotivosRestricao.Add(m.id + "-" + m.descricao);
                    }
                }

                // The finally block below repeats these calls, so busy and loading state are reset
                // on every exit path, including exceptions that are not AppException.
                NotBusy();
                HideLoading();

            }
            catch (AppException ex)
            {
                HideLoading();
                // Only AppException is turned into an alert. Any other exception propagates to the
                // caller after the finally block has run.
                await DisplayAlertAsync("Atenção!", ex.Message, "OK");
            }
            finally
            {
                HideLoading();
                NotBusy();
                // Runs after every attempt, whether it succeeded or failed.
                SetHasRecords();
            }
        }

        /// <summary>
        /// Picks the card lookup. With cpf set it calls ConsultarCartoesCpf, filtered by
        /// recadastramento.tiposCartao when isRecadastramento is set and by recarga.tiposPermitidos
        /// otherwise. Without cpf it calls ConsultarCartoes with the recadastramento type ids, the
        /// stored areaPrioritatia and an empty final argument. It returns null after a warning when
        /// the recarga feature is missing.
        /// </summary>
        private async Task<IEnumerable<CartaoDTO>> ConsultarCartoes(bool cpf, bool isRecadastramento)
        {
            if(cpf)
            {
                if (GlobalResources.Current.Usuario.funcionalidade.recarga == null)
                {
                    DisplayWarningAlert("Atenção!", "O serviço de recarga não está instalado. Favor verificar o parâmetro no banco de dados, conforme manual.");
                    return null;
                }
                if (isRecadastramento)
                {
                    return await _cartaoServices.ConsultarCartoesCpf(
                    GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                        GlobalResources.Current.Praca.RawDescriptografado,
                          GlobalResources.Current.Usuario.usuarioId,
                          GlobalResources.Current.Usuario.funcionalidade.recadastramento.tiposCartao,
                          GlobalResources.Current.DadosUsuario.cpf);
                }
                return await _cartaoServices.ConsultarCartoesCpf(
                    GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                        GlobalResources.Current.Praca.RawDescriptografado,
                          GlobalResources.Current.Usuario.usuarioId,
                          GlobalResources.Current.Usuario.funcionalidade.recarga.tiposPermitidos,
                          GlobalResources.Current.DadosUsuario.cpf);
            }
            else
            {
                if (GlobalResources.Current.Usuario.funcionalidade.recarga == null)
                {
                    DisplayWarningAlert("Atenção!", "O serviço de recarga não está instalado. Favor verificar o parâmetro no banco de dados, conforme manual.");
                    return null;
                }
                return await _cartaoServices.ConsultarCartoes(
                    GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                        GlobalResources.Current.Praca.RawDescriptografado,
                          GlobalResources.Current.Usuario.funcionalidade.recadastramento.tiposCartao.Select(c => c.id).ToList(),
                          GlobalResources.Current.Usuario.usuarioId,
                          GlobalResources.Current.Usuario.funcionalidade.recarga.areaPrioritatia,
                          "");
            }
        }

        /// <summary>
        /// Copies id, value and active from the service result into paramVerificarAreaPrioritaria.
        /// A null result sets active to false. A failure hides the loading indicator and clears
        /// busy state, and Inicializar then continues with IsBusy already cleared.
        /// </summary>
        private async Task verificarAreaPrioritaria()
        {
            try
            {
                paramVerificarAreaPrioritaria = new ConsumerParameterDTO();
                var parametro = await _recargaServices.VerificarAreaPrioritaria(
                    GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado
                    );

                if (parametro != null)
                {
                    paramVerificarAreaPrioritaria.id = parametro.id;
                    paramVerificarAreaPrioritaria.value = parametro.value;
                    paramVerificarAreaPrioritaria.active = parametro.active;
                    return;
                }
                paramVerificarAreaPrioritaria.active = false;
            }
            catch (Exception)
            {
                HideLoading();
                NotBusy();

            }
        }

        /// <summary>
        /// Reads GlobalResources.Current.UsuarioIdRecadastramento and CartoesUsuario, so the caller
        /// must set both first. The result overwrites recadastramento.Periodos on each call, which
        /// is why callers that loop copy it into their own list.
        /// </summary>
        private async Task<ICollection<ParametrosRecEstudantilDTO>> CarregarPeriodosRecadastramento()
        {
            try
            {
                var z = GlobalResources.Current.Usuario.funcionalidade.recadastramento;
                ICollection<ParametrosRecEstudantilDTO> periodos = await _recadastramentoService.getPeriodosRecadastramento(
                        GlobalResources.Current.ParametrosCas.CasUsername,
                        GlobalResources.Current.ParametrosCas.CasPassword,
                        GlobalResources.Current.ParametrosCas.CasUrl,
                        GlobalResources.Current.ParametrosCas.CasDatabase,
                        GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                        GlobalResources.Current.UsuarioIdRecadastramento,
                        GlobalResources.Current.CartoesUsuario.ToList());
                // z refers to the same recadastramento object that the return statement reads, so
                // the method returns the periods it has just stored.
                z.Periodos = periodos;
                return GlobalResources.Current.Usuario.funcionalidade.recadastramento.Periodos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Looks up the block history for a card serial number through the recadastramento service,
        /// using the CAS credentials and the recadastramento host. The recadastramento flow uses
        /// statusCartao and bloqueiaRecadastro to stop re-registration of blocked cards.
        /// </summary>
        private async Task<CardHistoryDTO> BuscarHistoricoDeBloqueio(string numeroCartao)
        {
            try
            {
                return await _recadastramentoService.getHistoricoDeBloqueio(
                    GlobalResources.Current.ParametrosCas.CasUsername,
                    GlobalResources.Current.ParametrosCas.CasPassword,
                    GlobalResources.Current.ParametrosCas.CasUrl,
                    GlobalResources.Current.ParametrosCas.CasDatabase,
                    GlobalResources.Current.Usuario.funcionalidade.recadastramento.host, numeroCartao
                );
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Fetches the records for the current UsuarioIdRecadastramento and the given carId, which
        /// must be set before the call. The result overwrites recadastramento.Recadastramentos and
        /// is returned from there. The first card flow passes carId 0.
        /// </summary>
        private async Task<ICollection<GetRecadastramentoDTO>> getRecadastramentos(int carId)
        {
            try
            {
                var z = GlobalResources.Current.Usuario.funcionalidade.recadastramento;
                ICollection<GetRecadastramentoDTO> cadastros = await _recadastramentoService.
                    getRecadastramentos(
                            GlobalResources.Current.ParametrosCas.CasUsername,
                            GlobalResources.Current.ParametrosCas.CasPassword,
                            GlobalResources.Current.ParametrosCas.CasUrl,
                            GlobalResources.Current.ParametrosCas.CasDatabase,
                            GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                            GlobalResources.Current.Usuario.funcionalidade.recadastramento.id,
                            GlobalResources.Current.UsuarioIdRecadastramento,
                            carId);
                z.Recadastramentos = cadastros;
                return GlobalResources.Current.Usuario.funcionalidade.recadastramento.Recadastramentos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Each command is created lazily on first access and cached, so bindings always receive
        /// the same ICommand instance.
        /// </summary>
        ICommand _recargaCommand;
        public ICommand RecargaCommand => _recargaCommand ?? (_recargaCommand = new Command(
            async () => await ExecuteRecargaCommand()));
        /// <summary>
        /// Navigation is queued on the main thread, so this task completes before the recarga page
        /// has been pushed.
        /// </summary>
        public virtual async Task ExecuteRecargaCommand()
        {

            Device.BeginInvokeOnMainThread(async () => 
                await NavigationService.PushAsync(new RecargaCartaoViewModel()));

        }
        /// <summary>
        /// Prices a card block: it gets the BloquearViaCartao service value, computes the block tax
        /// for card type id, and derives operacaoTaxa from the first tax detail. It then asks for
        /// confirmation, with a payment wording when the service has a value. Confirming opens
        /// BloquearCartaoViewModel, and declining pushes a new menu instance.
        /// </summary>
        public virtual async Task ExecuteCancelarCartaoCommand(string id, string nome)
        {
            int operacaoTaxa = 0;
            bool ok = false;
            var VerificaValor = false;

            var valorDTO = await _recargaServices.ValorServico(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                                                                GlobalResources.Current.Praca.RawDescriptografado, TipoPedidoEnum.BloquearViaCartao);
            ValorServicoDTO valorServico = new ValorServicoDTO();
            valorServico.valor = valorDTO.valor;
            valorServico.hasValor = valorDTO.hasValor;

            var taxaCalculadaPedidoV = await _taxaServices.CalcularTaxaBloqueio(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                                                                  GlobalResources.Current.Praca.RawDescriptografado,
                                                                                    valorServico.valor, int.Parse(id));
            TaxaCalculadaDTO taxaCalculada = taxaCalculadaPedidoV;
            if (taxaCalculadaPedidoV != null)
            {
                HaTaxas = taxaCalculadaPedidoV.valorTaxa > 0;
                Taxas = new ObservableCollection<DetalheTaxaDTO>(taxaCalculadaPedidoV.detalhes);
                if (Taxas.FirstOrDefault() != null)
                {
                    // operacaoTaxa is 1 when the text before the first double quote is exactly
                    // "(-) ", and 0 otherwise. For example, (-) "x" gives 1, while "(-) 5%"
                    // contains no quote, is compared whole and gives 0.
                    operacaoTaxa = Taxas.FirstOrDefault().operacao.Split('"')[0] == "(-) " ? 1 : 0;
                }
            }
            // This reassignment leaves HaTaxas false when no tax object was returned.
            HaTaxas = (taxaCalculadaPedidoV != null && taxaCalculadaPedidoV.valorTaxa > 0);
            Taxas = new ObservableCollection<DetalheTaxaDTO>(taxaCalculadaPedidoV.detalhes);

            if (valorServico.hasValor)
            {
                VerificaValor = await DisplayQuestionAsync("Atenção!", "Você será redirecionado para a tela de pagamento. Deseja continuar?");
            }
            else
            {
                ok = await DisplayQuestionAsync("Atenção!", "Tem certeza que deseja continuar com o bloqueio de cartão?");
            }

            // Either answer counts, because only one of the two dialogs is shown.
            if (VerificaValor || ok)
            {
                 Device.BeginInvokeOnMainThread(async () =>
                    await NavigationService.PushAsync(new BloquearCartaoViewModel(id, nome,
                        valorServico.valor, Taxas,
                        taxaCalculada.valorTaxa, HaTaxas, operacaoTaxa)));
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await NavigationService.PushAsync(new MenuCartaoViewModel()));
            }
        }
        /// <summary>
        /// Starts a first card request for card type id. The flags for the type are found in the
        /// parallel lists built by Inicializar, so Inicializar must have run. If a recadastramento
        /// period is current for the type, it routes to the recadastramento screens. Otherwise it
        /// prices the request, asks for confirmation and either opens payment or creates the order
        /// directly.
        /// </summary>
        public virtual async Task ExecuteNavigateFowardCommand(string id, string nome)
        {
            int flagOrganizacaoCadastramento = 0;
            //pegar o valor da organizacao selecionada
            string[] parametroOrganizacaoCadastramento = this.selecionarOrganizacao.FirstOrDefault(item => item.EndsWith("- " + nome.Trim())).ToString().Split('-');
            flagOrganizacaoCadastramento = int.Parse(parametroOrganizacaoCadastramento[0]);

            //CRIADO PARA IMPLEMENTAÇÃO DA ORGANIZAÇÃO DO CARTÃO
            var flagOrganizacaoDefault = selecionarOrganizacaoTipoCartao.FirstOrDefault(item => item.EndsWith("- " + nome.Trim()));
            string[] parametroOrganizacaoDefault = flagOrganizacaoDefault.ToString().Split('-');
            flagOrganizacaoDefault = parametroOrganizacaoDefault[0];
            // CRIADO PARA IMPLEMENTAÇÃO DA FOTO
            string[] parametroControlePost = controleVisual.FirstOrDefault(item => item.EndsWith("- " + nome.Trim())).ToString().Split('-');
            int ControleVisual = int.Parse(parametroControlePost[0]);
            ShowLoading("Carregando informações  do usuário...");
            // The transport user is fetched again and written to the globals here, so this flow
            // does not depend on values left by Inicializar.
            var userByuss = await _usuarioServices.ConsultarUsuPeloUss(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado,
                       int.Parse(GlobalResources.Current.Usuario.usuarioId));
            var usuId = userByuss;
            GlobalResources.Current.usuarioTransporte = usuId.usuId;
            GlobalResources.Current.organizacaoId = usuId.orgId;

            bool StatusAguardarAprovacao = false;    

            // Types that need approval take their organization from valorOrganizacaoTipoCartao,
            // and their order is created as AguardarAprovacao. An organization of 0 aborts with an
            // alert before any order is created.
            if (int.Parse(flagOrganizacaoDefault) == 1)
            {
                string[] parametroValorOrganizacaoDefault = valorOrganizacaoTipoCartao.FirstOrDefault(item => item.EndsWith("- " + nome.Trim())).ToString().Split('-');
                GlobalResources.Current.organizacaoId = int.Parse(parametroValorOrganizacaoDefault[0]);
                StatusAguardarAprovacao = true;
                if (GlobalResources.Current.organizacaoId == 0 )
                {
                    await DisplayAlertAsync("Não foi possivel carregar a organização parametrizada, tente novamente mais tarde.");
                    HideLoading();
                    return;
                }
            }
         
            ShowLoading("Carregando as parametrizações do cartão...");
            ICollection<ParametrosRecEstudantilDTO> parametrosRecEstudantilDTOs = await _recadastramentoService
              .getPeriodosPorTipoCartao(GlobalResources.Current.ParametrosCas.CasUsername,
                                        GlobalResources.Current.ParametrosCas.CasPassword,
                                        GlobalResources.Current.ParametrosCas.CasUrl,
                                        GlobalResources.Current.ParametrosCas.CasDatabase,
                                        GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                                        tipoCartaoId: id);

            // Must be set before getRecadastramentos, because that call reads
            // UsuarioIdRecadastramento from the globals.
            GlobalResources.Current.UsuarioIdRecadastramento = usuId.usuId.ToString();     
            // The service filters the type's periods down to those current today. The first of
            // them is the period the screens below work with.
            PeriodoRec = _recadastramentoService.ObterPeriodoRecadastramentoEstudantilNaDataAtual(parametrosRecEstudantilDTOs);
            var periodo = PeriodoRec != null ? PeriodoRec.FirstOrDefault() : null;

            ShowLoading("Carregando...");
            var recadastramento = await getRecadastramentos(carId: 0);
            // Inside a current period, a record that matches the period by name and both dates
            // shows its status popup. Without such a record, the registration form opens for this
            // card type.
            if (PeriodoRec != null)
            {
                var registroMaisRecente = recadastramento.FirstOrDefault(r => r.periodoRecadastramento.name == periodo.name && r.periodoRecadastramento.dataInicial == periodo.dataInicial && r.periodoRecadastramento.dataFinal == periodo.dataFinal);

                if (registroMaisRecente != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                        await NavigationService.PushPopupAsync(new StatusRecadastramentoViewModel(registroMaisRecente,flagOrganizacaoCadastramento, int.Parse(id),false)));
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                        await NavigationService.PushAsync(new DadosCadastraisViewModel(cartao: null, periodoRec: periodo, flagOrganizacao: flagOrganizacaoCadastramento, tipoCartao: id, statusAguardarAprovacao: StatusAguardarAprovacao)));
                }
            }
            else
            {
                // Outside any period the request is priced: first card value, optional recarga
                // value added on, then the tax. Both the value and the tax decide whether the user
                // pays or the order is created at once.
                valorServico = new ValorServicoDTO();
                taxaServico = new TaxaCalculadaDTO();
                bool ok = false;
                int operacaoTaxa = 0;

                if (PeriodoRec == null) 
                {
                    var valorDTO = await _recargaServices.ValorServico(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                                                                GlobalResources.Current.Praca.RawDescriptografado, TipoPedidoEnum.PrimeriaViaCartao);
                    // When the service returns nothing, the price stays at its default of 0 with
                    // hasValor false.
                    if (valorDTO != null)
                    {
                        valorServico.valor = valorDTO.valor;
                        valorServico.hasValor = valorDTO.hasValor;
                    }
                    taxaServico = await _taxaServices.CalcularTaxaPrimeiraVia(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                                                              GlobalResources.Current.Praca.RawDescriptografado,
                                                                                valorServico.valor, int.Parse(id));
                    tipoPedido = TipoPedidoEnum.PrimeriaViaCartao;

                    // VERIFICAR SE TEM RECARGA NA PRIMEIRA VIA
                    var valorDTOComRecarga = await _recargaServices.ValorServico(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                                                                        GlobalResources.Current.Praca.RawDescriptografado,
                                                                                        TipoPedidoEnum.PrimeiraViaComRecarga);
                    // When a recarga value exists it is added to the first card value and the
                    // order type changes. For example, 10 plus 5 gives 15 with
                    // PrimeiraViaComRecarga, and hasValor then comes from the recarga DTO.
                    if (valorDTOComRecarga != null && valorDTOComRecarga.valor > 0)
                    {
                        valorServico.valor += valorDTOComRecarga.valor;
                        valorServico.hasValor = valorDTOComRecarga.hasValor;
                        tipoPedido = TipoPedidoEnum.PrimeiraViaComRecarga;
                    }

                    // This result replaces the tax from CalcularTaxaPrimeiraVia, computed on the
                    // possibly summed value. It replaces it even when tipoPedido stayed
                    // PrimeriaViaCartao.
                    taxaServico = await _taxaServices.CalcularTaxaPrimeiraViaComRecarga(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                                                              GlobalResources.Current.Praca.RawDescriptografado,
                                                                                valorServico.valor, int.Parse(id));

                    if (taxaServico != null )
                    {
                        HaTaxas = taxaServico.valorTaxa > 0;
                        Taxas = new ObservableCollection<DetalheTaxaDTO>(taxaServico.detalhes);
                        if (Taxas.FirstOrDefault() != null)
                        {
                            operacaoTaxa = Taxas.FirstOrDefault().operacao.Split('"')[0] == "(-) " ? 1 : 0;
                        }
                    }


                    // A price or any tax sends the user to the payment screen. Otherwise the order
                    // is created here without payment.
                    if (valorServico.hasValor || HaTaxas)
                    {
                        bool VerificaValor = false;

                        VerificaValor = await DisplayQuestionAsync("Atenção!", $"Você será redirecionado para a tela de pagamento. Deseja continuar com o pedido de {tipoPedido.Descricao}?");
                        // Declining pushes a fresh menu instance instead of popping back to the
                        // previous page.
                        if (VerificaValor == false)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                                await NavigationService.PushAsync(new MenuCartaoViewModel()));
                        }
                        else
                        {                            
                            Device.BeginInvokeOnMainThread(async () =>
                                await NavigationService.PushAsync(new PrimeiraViaCartaoViewModel(valorServico.valor, Taxas, taxaServico.valorTaxa,
                                                                                                HaTaxas, ControleVisual, operacaoTaxa, usuId: usuId.usuId, orgId: GlobalResources.Current.organizacaoId, tipocartao: id, nome: nome, tipo: tipoPedido)));
                        }
                        
                    }
                    else
                    {
                        // Approval-bound types get a message that the request goes to the city
                        // hall. Other types get a plain confirmation that names the card.
                        if (StatusAguardarAprovacao == true)
                        {

                           ok = await DisplayQuestionAsync("Atenção!", "Este cartão possui benefício regulamentado por decreto. " +
                                                                        "Esta solicitação será encaminhada para a prefeitura de sua cidade. Deseja continuar ?");
                        }
                        else
                        {                           
                            ok = await DisplayQuestionAsync("Atenção!", "Tem certeza que você deseja solicitar um novo cartão " + nome + " ?");
                        }

                        ShowLoading("Carregando...");
                        Busy();

                        // A refusal replaces the whole main page with MainViewModel, which
                        // discards the navigation stack.
                        if (!ok)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                            });
                            HideLoading();
                            NotBusy();
                        }
                        else
                        {
                            try
                            {
                                // The order status follows the approval flag computed from
                                // selecionarOrganizacaoTipoCartao.
                                var StatusPedido = (StatusAguardarAprovacao == true ? StatusPedidoEnum.AguardarAprovacao : StatusPedidoEnum.AguardarAtendimento);
                                ShowLoading("Criando o pedido...");

                                var response = await _recargaServices.SolicitarPrimeiraVia(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                                                            GlobalResources.Current.Praca.RawDescriptografado, usuId.usuId, int.Parse(GlobalResources.Current.Usuario.usuarioId),
                                                                            GlobalResources.Current.organizacaoId, int.Parse(id),
                                                                              valorServico.valor, taxaServico.valorTaxa, operacaoTaxa, TipoPedido: tipoPedido, FormaPagamentoEnum:null, StatusPedidoEnum:StatusPedido);

                                string end = null;
                                if (response.pedidos != null)
                                {
                                    // The pickup address is built only when the response carries
                                    // orders. Otherwise end stays null and is concatenated as
                                    // empty text in later messages.
                                    end = endereçoRetirada(response);
                                    response.pedidos.FirstOrDefault().itens.ToString();
                                }

                                // An existing order is recognised by code 400 and a message
                                // containing "existe um pedido". Fields 2, 4 and 6 of the
                                // ':'-separated message are taken as pedId, status and address, so
                                // the message must have at least seven parts.
                                if(response.codigo == 400 && response.mensagem.Contains("existe um pedido")){
                                    string[] responseSplit = response.mensagem.Split(':');
                                    string pedId = responseSplit[2];
                                    string status = responseSplit[4];
                                    string enderecoRetirada = responseSplit[6].Replace(" - Item","");

                                    if (PeriodoRec != null)
                                    {
                                        Device.BeginInvokeOnMainThread(async () =>
                                            await NavigationService.PushAsync(new DadosCadastraisViewModel(cartao: null, periodoRec: periodo)));
                                    }
                                    else if(status.Equals("Aguardando Aprovacao"))
                                    {
                                        await DisplayAlertAsync("Atenção!", "Há um pedido aguardando a aprovação, dirija-se a um posto da prefeitura da sua cidade portando os documentos necessários para prosseguir. Se aprovado, o endereço para retirar o cartão será informado aqui neste menu, caso contrário solicite novamente.");
                                    }
                                    else if(status.Equals("Aguardando Pagamento"))
                                    {
                                        Device.BeginInvokeOnMainThread(async () =>
                                            await NavigationService.PushAsync(new PrimeiraViaCartaoViewModel(valorServico.valor, Taxas, taxaServico.valorTaxa,
                                                                                                            HaTaxas, ControleVisual, operacaoTaxa, usuId: usuId.usuId,
                                                                                                            tipoPedido: tipoPedido, enderecoRetirada: enderecoRetirada, pedId: pedId)));
                                    }
                                    else//Aguardando Atendimento
                                    {
                                        //Aqui existe uma segunda parte: verifica se é (controle post), se for havera uma cobrança adicional
                                        //que so pode acontecer depois de ter recebido o endereço a ser retirado		

                                        await DisplayAlertAsync("Atenção!", "O pedido deste usuário já está pendente de retirada, dirija - se ao posto de atendimento. " + enderecoRetirada + ", portando seu documento de idenficação.", "OK");

                                        // For photo-controlled types, the user can add or change
                                        // the photo for the pending order, or go back to the main
                                        // page.
                                        if (ControleVisual == 1)
                                        {
                                            //mostra alerta e verifica se quer mudar a foto
                                            bool alteraFoto = await DisplayQuestionAsync("Atenção!", "Deseja inserir ou alterar a foto anexada?");
                                            if (alteraFoto)
                                            {
                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    await NavigationService.PushAsync(new FotoViewModel(usuId.usuId));
                                                    NotBusy();
                                                    HideLoading();
                                                });
                                            }
                                            else
                                            {
                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                                                });
                                            }
                                        }
                                    }
                                }
                                else if (response.codigo == 400)
                                {
                                    await DisplayAlertAsync("Atenção!", response.mensagem, " OK");
                                }
                                else if (ControleVisual == 1)
                                {
                                    await DisplayAlertAsync("Atenção!", "Para o cartão selecionado é necessário anexar uma foto.");

                                    ShowLoading("Carregando...");

                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await NavigationService.PushAsync(new FotoViewModel(usuId.usuId, end: end));
                                        NotBusy();
                                        HideLoading();
                                    });
                                }
                                else
                                {
                                    if(StatusAguardarAprovacao == true)
                                    {
                                         base.DisplaySuccessAlert("Sucesso", "Solicitação enviada para aprovação. Dirija-se a um posto de atendimento da prefeitura da sua cidade portando os documentos necessários para prosseguir com o pedido.");
                                    }
                                    else
                                    {
                                         base.DisplaySuccessAlert("Sucesso", "Dirija - se a ao posto de atendimento para retirar seu cartão. " + end + ", portando seu documento de idenficação.");
                                    }
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                                    });
                                }
                                HideLoading();
                                NotBusy();
                            }
                            catch (Exception ex)
                            {
                                HideLoading();
                                NotBusy();
                                Device.BeginInvokeOnMainThread(async () =>
                               {
                                   await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                               });
                            }
                        }

                        HideLoading();
                        NotBusy();

                    }
                }
            }
        }
        /// <summary>
        /// Builds the pickup address from the first order only, as "rua, numero, bairro, cidade -
        /// estado - cep". numero and estado come from the order, not the organization.
        /// pedidos must hold at least one order.
        /// </summary>
        public string endereçoRetirada(SolicitarPrimeiraViaDTO response)
        {

            // Worked example: rua R, numero 10, bairro B, cidade C, estado E and cep Z produce "R,
            // 10, B, C - E - Z". The carId, id and usuarioId are copied into the holder object but
            // are not part of the returned text.
            PedidoViaCartaoDTO endereco = new PedidoViaCartaoDTO();
            endereco.rua = response.pedidos.FirstOrDefault().organizacao.entEnd;
            endereco.numero = response.pedidos.FirstOrDefault().numero;
            endereco.bairro = response.pedidos.FirstOrDefault().organizacao.entBairro;
            endereco.cidade = response.pedidos.FirstOrDefault().organizacao.entCidade;
            endereco.estado = response.pedidos.FirstOrDefault().estado;
            endereco.cep = response.pedidos.FirstOrDefault().organizacao.entCEP;
            endereco.carId = response.pedidos.FirstOrDefault().carId;
            endereco.id = response.pedidos.FirstOrDefault().id;
            endereco.usuarioId = response.pedidos.FirstOrDefault().usuarioId;
            return endereco.rua + ", " + endereco.numero.ToString() + ", " + endereco.bairro + ", " + endereco.cidade + " - " + endereco.estado + " - " + endereco.cep;
        }
        /// <summary>
        /// Prices a second copy for card type id with the SegundaViaCartao value and the second
        /// copy tax. It asks for confirmation and then opens SelecionarSegundaViaCartaoViewModel or
        /// pushes a new menu. The IsBusy guard only rejects calls while another operation has set
        /// busy; this method never sets it.
        /// </summary>
        public virtual async Task Solicitar2ViaCartao(string id, string nome)
        {
            if (IsBusy)
            {
                return;
            }
            int operacaoTaxa = 0;
            bool semCobranca = false;
            var VerificaValor = false;

            var valorDTO = await _recargaServices.ValorServico(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                                                                  GlobalResources.Current.Praca.RawDescriptografado, TipoPedidoEnum.SegundaViaCartao);
            ValorServicoDTO valorServico = new ValorServicoDTO();
            valorServico.valor = valorDTO.valor;
            valorServico.hasValor = valorDTO.hasValor;

            var taxaCalculadaPedidoV = await _taxaServices.CalcularTaxa2Via(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                                                               GlobalResources.Current.Praca.RawDescriptografado,
                                                                                 valorServico.valor, int.Parse(id));

            TaxaCalculadaDTO taxaCalculada = taxaCalculadaPedidoV;
            if (taxaCalculadaPedidoV != null)
            {
                HaTaxas = taxaCalculadaPedidoV.valorTaxa > 0;
                Taxas = new ObservableCollection<DetalheTaxaDTO>(taxaCalculadaPedidoV.detalhes);
                if (Taxas.FirstOrDefault() != null)
                {
                    // Same rule as in the block flow: 1 only when the text before the first double
                    // quote is exactly "(-) ".
                    operacaoTaxa = Taxas.FirstOrDefault().operacao.Split('"')[0] == "(-) " ? 1 : 0;
                }
            }

            if (valorServico.hasValor)
            {
                VerificaValor = await DisplayQuestionAsync("Atenção!", "Após selecionar o cartão, você será redirecionado para a tela de pagamento. Continuar?");
            }
            else
            {
                semCobranca = await DisplayQuestionAsync("Atenção!", "Tem certeza que deseja continuar?");
            }

            if (semCobranca || VerificaValor)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await NavigationService.PushAsync(new SelecionarSegundaViaCartaoViewModel(id, nome,
                        valorServico.valor, Taxas,
                        taxaCalculada.valorTaxa, HaTaxas, operacaoTaxa
                        )));
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await NavigationService.PushAsync(new MenuCartaoViewModel()));
            }
        }

        ICommand _popUpRedirecionamentoCommand;
        public ICommand PopUpRedirecionamentoCommand => _popUpRedirecionamentoCommand ?? (_popUpRedirecionamentoCommand = new Command(
            async () => await ExecutePopUpRedirecionamento()));
        /// <summary>
        /// Opens the redirection popup with the consultarSite value that Inicializar loaded, or
        /// null when it was never loaded.
        /// </summary>
        public virtual async Task ExecutePopUpRedirecionamento()
        {
            Device.BeginInvokeOnMainThread(async () =>
                await NavigationService.PushPopupAsync(new RedirecionamentoSiteViewModel(consultarSite)));

            NotBusy();
            HideLoading();
        }

        ICommand _recadastroEstudantilCommand;
        public ICommand RecadastroEstudantilCommand => _recadastroEstudantilCommand ?? (_recadastroEstudantilCommand = new Command(
            async () => await ExecuteRecadastroEstudantilCommand()));
        /// <summary>
        /// Runs the recadastramento entry flow. It loads the user's cards by CPF into
        /// CartoesUsuario, collects their user ids, and gathers the periods for each id. It links
        /// cards to periods and looks for a record in a current period. Then it either shows that
        /// record's status, opens the form for a single card, or lets the user pick among several
        /// cards. Blocked cards stop the flow with an alert.
        /// </summary>
        public virtual async Task ExecuteRecadastroEstudantilCommand()
        {
            try
            {
                ShowLoading("Carregando...");
                Busy();

                List<string> userIds = new List<string>();
                IEnumerable<CartaoDTO> cartoesPermitidos = new List<CartaoDTO>();

                var usuario = GlobalResources.Current.Usuario;
                var dadosUsuario = GlobalResources.Current.DadosUsuario;
                // Without configured recadastramento card types, the flow ends at the "no periods
                // available" warning at the bottom.
                if (usuario?.funcionalidade?.recadastramento?.tiposCartao != null)
                {
                    if (!string.IsNullOrEmpty(dadosUsuario?.cpf))
                    {
                        GlobalResources.Current.CartoesUsuario = await ConsultarCartoes(cpf: true, isRecadastramento: true);
                        if (PermiteRecadastramentoEstudantil)
                        {
                            cartoesPermitidos = GlobalResources.Current.CartoesUsuario;
                            if (cartoesPermitidos != null && cartoesPermitidos.Any())
                            {
                                // One id is added per card, so two cards of the same user add that
                                // id twice and that user's periods are loaded twice.
                                userIds.AddRange(cartoesPermitidos.Select(cartao => cartao.UsuarioId));
                            }
                        }
                    }

                    // No ids remain when the CPF is empty, when PermiteRecadastramentoEstudantil
                    // is false, or when the lookup found no cards.
                    if (userIds.Count == 0)
                    {
                        HideLoading();
                        NotBusy();
                        DisplayWarningAlert("Atenção!", "Não encontramos nenhum cartão associado ao CPF cadastrado em período de recadastramento. Em caso de dúvidas entre em contato pelo Fale Conosco.");
                    }
                    else
                    {
                        var periodosEncontrados = new List<ParametrosRecEstudantilDTO>();
                        foreach (var userId in userIds)
                        {
                            // Set before each call, because CarregarPeriodosRecadastramento reads
                            // it, and each call overwrites the stored Periodos.
                            GlobalResources.Current.UsuarioIdRecadastramento = userId;
                            var periodos = await CarregarPeriodosRecadastramento();
                            if (periodos != null && periodos.Any())
                            {
                                periodosEncontrados.AddRange(periodos);
                            }
                        }
                        var PeriodoRec = _recadastramentoService.ObterPeriodoRecadastramentoEstudantilNaDataAtual(periodosEncontrados);

                        if (PeriodoRec != null && PeriodoRec.Count > 0)
                        {
                            // Each card gets the period whose cartoes list contains the type of
                            // one of its areas. When several periods match, the last one visited
                            // wins. Matching uses every period found, not only the ones current
                            // today.
                            foreach (var cartaoPermitido in cartoesPermitidos)
                            {
                                foreach (var area in cartaoPermitido.Areas)
                                {
                                    foreach (var periodoEncontrado in periodosEncontrados)
                                    {
                                        foreach (var cartaoPeriodo in periodoEncontrado.cartoes)
                                        {
                                            if (area.TipoCartaoId == cartaoPeriodo.cardType.id)
                                            {
                                                cartaoPermitido.Periodo = periodoEncontrado;
                                            }
                                        }
                                    }
                                }
                            }

                            // Keeps only the cards whose AreaPermiteRecarga type is one of the
                            // configured recadastramento types.
                            var cartoesRecadastramento = GlobalResources.Current.CartoesUsuario.Where(cartao => GlobalResources.Current.Usuario.funcionalidade.recadastramento.tiposCartao.Any(t => t.id == cartao.AreaPermiteRecarga.TipoCartaoId)).ToList();
                            var recadastramento = new List<GetRecadastramentoDTO>();
                            foreach (var cartao in cartoesRecadastramento)
                            {
                                // Set per card, because getRecadastramentos reads the user id from
                                // the globals.
                                GlobalResources.Current.UsuarioIdRecadastramento = cartao.UsuarioId;
                                var recadastros = await getRecadastramentos(carId: cartao.CartaoId);
                                // Only cards that return a record contribute, and only their
                                // highest-id record.
                                if (recadastros != null && recadastros.Count > 0)
                                {
                                    recadastramento.Add(recadastros.OrderByDescending(t => t.id).First());
                                }
                            }
                            // Records are kept only when their period equals a current period by
                            // name, start date and end date.
                            recadastramento = recadastramento.Where(re => PeriodoRec.Any(periodoRec => re.periodoRecadastramento.name == periodoRec.name && re.periodoRecadastramento.dataInicial == periodoRec.dataInicial && re.periodoRecadastramento.dataFinal == periodoRec.dataFinal)).ToList();

                            if (recadastramento != null && recadastramento.Any())
                            {
                                // Among the kept records, the one with the highest id is treated
                                // as the latest.
                                var registroMaisRecente = recadastramento.OrderByDescending(r => r.id).First();
                                if (registroMaisRecente.cartao.cardSerialNumber == null || registroMaisRecente.cartao.id == 0)
                                {
                                    registroMaisRecente.cartao = new Cartao() { id = registroMaisRecente.cartao.id, cardSerialNumber = registroMaisRecente.cartao.cardSerialNumber };
                                }

                                var historicoBloqueio = await BuscarHistoricoDeBloqueio(registroMaisRecente.cartao.cardSerialNumber);
                                // Only status 2 combined with bloqueiaRecadastro stops the flow
                                // here. The alert helper clears loading and busy state itself,
                                // because the return skips the cleanup further down.
                                if (historicoBloqueio.statusCartao == 2 && historicoBloqueio.bloqueiaRecadastro)
                                {
                                    exibirALertaBloqueioCartao();
                                    return;
                                }
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await NavigationService.PushPopupAsync(new StatusRecadastramentoViewModel(registroMaisRecente, cartoesRecadastramento, registroMaisRecente.periodoRecadastramento));
                                });
                            }
                            else
                            {
                                // With no current record, a single card goes straight to the form
                                // after a block check on bloqueiaRecadastro alone. Any other
                                // count, zero included, opens the selection screen.
                                if (cartoesRecadastramento.Count == 1)
                                {
                                    var hasBloqueio = await BuscarHistoricoDeBloqueio(cartoesRecadastramento.First().NumeroSerieCartao);

                                    if (hasBloqueio.bloqueiaRecadastro)
                                    {
                                        exibirALertaBloqueioCartao();
                                        return;
                                    }

                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await NavigationService.PushAsync(new DadosCadastraisViewModel(cartoesRecadastramento.First(), cartoesRecadastramento.First().Periodo));
                                    });
                                }
                                else
                                {
                                    // Selection flags are reset so that the selection screen
                                    // starts with no card chosen.
                                    foreach (var selecionado in cartoesRecadastramento)
                                    {
                                        selecionado.Selecionado = false;
                                    }
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await NavigationService.PushAsync(new SelecionarCartaoViewModel(cartoesRecadastramento));
                                    });
                                }
                            }

                            HideLoading();
                            NotBusy();
                        }
                        else
                        {
                            HideLoading();
                            NotBusy();
                            DisplayWarningAlert("Atenção!", "Você não possui cartão em período de recadastramento");
                        }
                    }
                }
                else
                {
                    // Loading and busy state are reset after the warning is queued.
                    DisplayWarningAlert("Atenção!", "Não há períodos de recadastramento disponíveis agora. Tente fazer o recadastro em um outro momento.");
                    HideLoading();
                    NotBusy();
                }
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

        ICommand _extratoUsuario;
        public ICommand ExtratoUsuarioCommand => _extratoUsuario ?? (_extratoUsuario = new Command(
            async () => await ExecuteExtratoUsuarioCommand()));
        /// <summary>
        /// Queues navigation to the user statement screen on the main thread and returns at once.
        /// </summary>
        public virtual async Task ExecuteExtratoUsuarioCommand()
        {
            Device.BeginInvokeOnMainThread(async () =>
                    await NavigationService.PushAsync(new ExtratoUsuarioViewModel()));

        }

        ICommand _solicitacoesUsuario;
        public ICommand SolicitacoesUsuarioCommand => _solicitacoesUsuario ?? (_solicitacoesUsuario = new Command(
            async () => await ExecuteSolicitacoesUsuarioCommand()));

        /// <summary>
        /// Queues navigation to the user's request list on the main thread.
        /// </summary>
        public virtual async Task ExecuteSolicitacoesUsuarioCommand()
        {
            Device.BeginInvokeOnMainThread(async () =>
                    await NavigationService.PushAsync(new SolicitacoesUsuarioViewModel()));
        }
        /// <summary>
        /// Uses the device service resolved in the constructor.
        /// </summary>
        public void MinimizeApp()
        {
            _device.MinimizeApp();
        }

        /// <summary>
        /// Loading and busy state are cleared inside the main-thread callback, after the user
        /// dismisses the alert, so the indicator stays visible until then.
        /// </summary>
        private void exibirALertaBloqueioCartao()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlertAsync("Atenção!",
                "Verifique a situação do cartão antes de realizar o recadastramento. Para mais informações entre em contato com um posto de atendimento.", "OK");
                HideLoading();
                NotBusy();
            });
        }
    }
}
