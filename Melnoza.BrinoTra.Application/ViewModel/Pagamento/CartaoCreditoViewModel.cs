/*
 * Drives a card payment screen: it collects the card number, holder name, expiry month and year,
 * and security code, validates them, and charges an existing order through the gateway the order
 * was set up with (Adyen, Stone, Cielo or Rede). A constructor resolves the services from the
 * Autofac container and stores the order data. Inicializar then sets the title, the pay button
 * text, the expiry pickers and the Rede 3-D Secure values; until it runs, the expiry lists and
 * those values stay null. The bound PagarCommand runs ExecutePagarCommand, which asks the user to
 * confirm, validates the form and calls PagarCartao to make the gateway call. The outcome leaves
 * through the OnPagamentoAprovado and OnPagamentoNaoAprovado events. These are raised either
 * directly or, for a Rede debit with a redirect, later from the pushed Rede3DSViewModel.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;

namespace Melnoza.BrinoTra.Application.ViewModel.Pagamento
{
    /// <summary>
    /// View model for the card form; the page binds to the public properties and PagarCommand and
    /// subscribes to the two payment events.
    /// </summary>
    public class CartaoCreditoViewModel : NavigationViewModel, INotifyPropertyChanged
    {

        #region [VARIAVEIS PRIVADAS]

        /// <summary>
        /// Services resolved once in the constructor: _device supplies the browser user agent,
        /// _pagamentoServices makes the gateway calls and supplies the expiry years, and
        /// _adyenService encrypts card data for Adyen.
        /// </summary>
        private IDevice _deviceField;
        private IPagamentoServices _pagamentoServices;
        private IRecargaServices _recargaServices;
        private ITicketServices _ticketServices;
        private IAdyenService _adyenService;

        /// <summary>
        /// Order data fixed at construction; order kind, ids and amount are sent with every gateway
        /// call, while gateway and card form choose which call is made.
        /// </summary>
        private TipoPedidoEnum _tipoPedido;
        private ProdutoBarcasEnum _produtoBarcas;
        private SalvarPedidoDTO _pedidoRecarga;
        private NovoPedidoTicketDTO _pedidoTicket;
        private IntegradorPagamentoEnum _integradorPagamentoField;
        private FormaPagamentoEnum _formaPagamentoField;
        private ObservableCollection<MesEnum> _mesesValidade;
        /// <summary>
        /// Starts null so the month picker shows no choice; ValidarFormulario rejects a null month.
        /// </summary>
        private MesEnum _mesValidade = null;
        private String _mesValidadeErro;
        private ObservableCollection<int> _anosValidade;
        /// <summary>
        /// Nullable so an unchosen year stays distinguishable from any real year; ValidarFormulario
        /// requires HasValue.
        /// </summary>
        private int? _anoValidade = null;
        private String _anoValidadeErro;
        private String _numeroCartao;
        private String _numeroCartaoErro;
        private String _nomeCartao;
        private String _nomeCartaoErro;
        private String _codigoSegurancaCartao;
        private String _codigoSegurancaCartaoErro;
        /// <summary>
        /// Amount to charge; shown in the pay button and the confirmation question, and passed
        /// as-is to every gateway call.
        /// </summary>
        private double _valor = 0;
        private string _botaoPagarTexto;
        private bool _isHoraMarcada;
        private bool _isOnibus;
        /// <summary>
        /// Order id and its complement; the Rede lookup joins them into one string, while the
        /// charge calls receive them as separate arguments.
        /// </summary>
        private string _pedidoIdField;
        private string _pedidoIdComplementoField;
        private bool _reagendamentoField = false;
        /// <summary>
        /// Filled by Inicializar and sent only with Rede debit charges; the two URLs are also
        /// handed to Rede3DSViewModel.
        /// </summary>
        private string _browserUserAgentField;
        private string _redeThreeDSecureSuccessUrlField;
        private string _redeThreeDSecureFailureUrlField;

        #endregion

        #region [PROPRIEDADES PRIVADAS]

        /// <summary>
        /// Each property below stores into its backing field and raises OnPropertyChanged with its
        /// own name only when the value differs; setting the same value again raises nothing.
        /// </summary>
        private IDevice _device
        {
            get => this._deviceField;
            set
            {
                if (object.Equals(this._deviceField, value))
                {
                    return;
                }
                this._deviceField = value;
                this.OnPropertyChanged("_device");
            }
        }

        private TipoPedidoEnum TipoPedido
        {
            get => this._tipoPedido;
            set
            {
                if (object.Equals(this._tipoPedido, value))
                {
                    return;
                }
                this._tipoPedido = value;
                this.OnPropertyChanged("TipoPedido");
            }
        }

        private ProdutoBarcasEnum ProdutoBarcas
        {
            get => this._produtoBarcas;
            set
            {
                if (object.Equals(this._produtoBarcas, value))
                {
                    return;
                }
                this._produtoBarcas = value;
                this.OnPropertyChanged("ProdutoBarcas");
            }
        }

        private SalvarPedidoDTO PedidoRecarga
        {
            get => this._pedidoRecarga;
            set
            {
                if (object.Equals(this._pedidoRecarga, value))
                {
                    return;
                }
                this._pedidoRecarga = value;
                this.OnPropertyChanged("PedidoRecarga");
            }
        }

        private NovoPedidoTicketDTO PedidoTicket
        {
            get => this._pedidoTicket;
            set
            {
                if (object.Equals(this._pedidoTicket, value))
                {
                    return;
                }
                this._pedidoTicket = value;
                this.OnPropertyChanged("PedidoTicket");
            }
        }

        private IntegradorPagamentoEnum _integradorPagamento
        {
            get => this._integradorPagamentoField;
            set
            {
                if (object.Equals(this._integradorPagamentoField, value))
                {
                    return;
                }
                this._integradorPagamentoField = value;
                this.OnPropertyChanged("_integradorPagamento");
            }
        }

        private FormaPagamentoEnum _formaPagamento
        {
            get => this._formaPagamentoField;
            set
            {
                if (object.Equals(this._formaPagamentoField, value))
                {
                    return;
                }
                this._formaPagamentoField = value;
                this.OnPropertyChanged("_formaPagamento");
            }
        }

        #endregion

        #region [PROPRIEDADES PUBLICAS]
        public ObservableCollection<MesEnum> MesesValidade
        {
            get => this._mesesValidade;
            set
            {
                if (object.Equals(this._mesesValidade, value))
                {
                    return;
                }
                this._mesesValidade = value;
                this.OnPropertyChanged("MesesValidade");
            }
        }

        public MesEnum MesValidade
        {
            get => this._mesValidade;
            set
            {
                if (object.Equals(this._mesValidade, value))
                {
                    return;
                }
                this._mesValidade = value;
                this.OnPropertyChanged("MesValidade");
            }
        }

        public string MesValidadeErro
        {
            get => this._mesValidadeErro;
            set
            {
                // Ordinal comparison, so a change of letter case alone counts as a new value and
                // raises the event.
                if (string.Equals(this._mesValidadeErro, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._mesValidadeErro = value;
                this.OnPropertyChanged("MesValidadeErro");
            }
        }

        public ObservableCollection<int> AnosValidade
        {
            get => this._anosValidade;
            set
            {
                if (object.Equals(this._anosValidade, value))
                {
                    return;
                }
                this._anosValidade = value;
                this.OnPropertyChanged("AnosValidade");
            }
        }

        public int? AnoValidade
        {
            get => this._anoValidade;
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus a number as different,
                // so clearing a chosen year still raises a change.
                if (System.Nullable.Equals<int>(this._anoValidade, value))
                {
                    return;
                }
                this._anoValidade = value;
                this.OnPropertyChanged("AnoValidade");
            }
        }

        public string AnoValidadeErro
        {
            get => this._anoValidadeErro;
            set
            {
                if (string.Equals(this._anoValidadeErro, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._anoValidadeErro = value;
                this.OnPropertyChanged("AnoValidadeErro");
            }
        }

        public string NumeroCartao
        {
            get => this._numeroCartao;
            set
            {
                if (string.Equals(this._numeroCartao, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._numeroCartao = value;
                this.OnPropertyChanged("NumeroCartao");
            }
        }

        public string NumeroCartaoErro
        {
            get => this._numeroCartaoErro;
            set
            {
                if (string.Equals(this._numeroCartaoErro, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._numeroCartaoErro = value;
                this.OnPropertyChanged("NumeroCartaoErro");
            }
        }

        public string NomeCartao
        {
            get => this._nomeCartao;
            set
            {
                if (string.Equals(this._nomeCartao, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._nomeCartao = value;
                this.OnPropertyChanged("NomeCartao");
            }
        }

        public string NomeCartaoErro
        {
            get => this._nomeCartaoErro;
            set
            {
                if (string.Equals(this._nomeCartaoErro, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._nomeCartaoErro = value;
                this.OnPropertyChanged("NomeCartaoErro");
            }
        }

        public string CodigoSegurancaCartao
        {
            get => this._codigoSegurancaCartao;
            set
            {
                if (string.Equals(this._codigoSegurancaCartao, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._codigoSegurancaCartao = value;
                this.OnPropertyChanged("CodigoSegurancaCartao");
            }
        }

        public string CodigoSegurancaCartaoErro
        {
            get => this._codigoSegurancaCartaoErro;
            set
            {
                if (string.Equals(this._codigoSegurancaCartaoErro, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._codigoSegurancaCartaoErro = value;
                this.OnPropertyChanged("CodigoSegurancaCartaoErro");
            }
        }

        public double Valor
        {
            get => this._valor;
            set
            {
                // Exact double comparison; any difference, however small, stores the value and
                // raises the event.
                if (this._valor == value)
                {
                    return;
                }
                this._valor = value;
                this.OnPropertyChanged("Valor");
            }
        }

        public string BotaoPagarTexto
        {
            get => this._botaoPagarTexto;
            set
            {
                if (string.Equals(this._botaoPagarTexto, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._botaoPagarTexto = value;
                this.OnPropertyChanged("BotaoPagarTexto");
            }
        }

        public bool IsHoraMarcada
        {
            get => this._isHoraMarcada;
            set
            {
                if (this._isHoraMarcada == value)
                {
                    return;
                }
                this._isHoraMarcada = value;
                this.OnPropertyChanged("IsHoraMarcada");
            }
        }

        public bool IsOnibus
        {
            get => this._isOnibus;
            set
            {
                if (this._isOnibus == value)
                {
                    return;
                }
                this._isOnibus = value;
                this.OnPropertyChanged("IsOnibus");
            }
        }

        /// <summary>
        /// Private properties such as this one still raise PropertyChanged under their own names.
        /// </summary>
        private string _pedidoId
        {
            get => this._pedidoIdField;
            set
            {
                if (string.Equals(this._pedidoIdField, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._pedidoIdField = value;
                this.OnPropertyChanged("_pedidoId");
            }
        }

        private string _pedidoIdComplemento
        {
            get => this._pedidoIdComplementoField;
            set
            {
                if (string.Equals(this._pedidoIdComplementoField, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._pedidoIdComplementoField = value;
                this.OnPropertyChanged("_pedidoIdComplemento");
            }
        }

        private bool _reagendamento
        {
            get => this._reagendamentoField;
            set
            {
                if (this._reagendamentoField == value)
                {
                    return;
                }
                this._reagendamentoField = value;
                this.OnPropertyChanged("_reagendamento");
            }
        }

        private string _browserUserAgent
        {
            get => this._browserUserAgentField;
            set
            {
                if (string.Equals(this._browserUserAgentField, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._browserUserAgentField = value;
                this.OnPropertyChanged("_browserUserAgent");
            }
        }

        private string _redeThreeDSecureSuccessUrl
        {
            get => this._redeThreeDSecureSuccessUrlField;
            set
            {
                if (string.Equals(this._redeThreeDSecureSuccessUrlField, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._redeThreeDSecureSuccessUrlField = value;
                this.OnPropertyChanged("_redeThreeDSecureSuccessUrl");
            }
        }

        private string _redeThreeDSecureFailureUrl
        {
            get => this._redeThreeDSecureFailureUrlField;
            set
            {
                if (string.Equals(this._redeThreeDSecureFailureUrlField, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._redeThreeDSecureFailureUrlField = value;
                this.OnPropertyChanged("_redeThreeDSecureFailureUrl");
            }
        }

        #endregion

        #region [COMANDOS]
        /// <summary>
        /// Backing field for PagarCommand, filled on its first read.
        /// </summary>
        private ICommand _pagarCommand;

        #endregion

        #region [EVENTOS]

        /// <summary>
        /// Raised once a payment outcome is known: directly from ExecutePagarCommand or
        /// PagarCartao, or later from the Rede 3-D Secure handlers.
        /// </summary>
        public event EventHandler OnPagamentoAprovado;
        public event EventHandler OnPagamentoNaoAprovado;

        #endregion

        #region [CONSTRUTOR]

        public CartaoCreditoViewModel(TipoPedidoEnum tipoPedido, IntegradorPagamentoEnum integradorPagamento, FormaPagamentoEnum formaPagamento, string pedidoId, string pedidoIdComplemento, double valor, bool onibus, bool horaMarcada, bool reagendamento)
        {
            // Resolution runs on a thread-pool thread and Wait blocks the caller until it ends, so
            // every service and NavigationService is set before the order data below is stored; an
            // exception inside surfaces from Wait wrapped in an AggregateException.
            Task.Run(() =>
            {
                this._device = IoCContainer.Container.Resolve<IDevice>();

                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                this._recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                this._ticketServices = IoCContainer.Container.Resolve<ITicketServices>();
                this._pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
                this._adyenService = IoCContainer.Container.Resolve<IAdyenService>();
            }).Wait();

            // A null pedidoIdComplemento is kept as null; the Rede lookup interpolates it as empty
            // text.
            this.TipoPedido = tipoPedido;
            this._integradorPagamento = integradorPagamento;
            this._formaPagamento = formaPagamento;
            this._pedidoId = pedidoId;
            this._pedidoIdComplemento = pedidoIdComplemento;
            this.Valor = valor;
            this.IsOnibus = onibus;
            this.IsHoraMarcada = horaMarcada;
            this._reagendamento = reagendamento;
        }

        /// <summary>
        /// Shorter overload; here the payment form comes before the gateway, the reverse of the
        /// other constructor.
        /// </summary>
        public CartaoCreditoViewModel(TipoPedidoEnum tipoPedido, FormaPagamentoEnum formaPagamento, IntegradorPagamentoEnum integradorPagamento, string pedidoId, double valor)
        {
            Task.Run(() =>
            {
                this._device = IoCContainer.Container.Resolve<IDevice>();

                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                this._recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                this._ticketServices = IoCContainer.Container.Resolve<ITicketServices>();
                this._pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
                this._adyenService = IoCContainer.Container.Resolve<IAdyenService>();
            }).Wait();

            this.TipoPedido = tipoPedido;
            this._pedidoId = pedidoId;
            this._formaPagamento = formaPagamento;
            this._integradorPagamento = integradorPagamento;
            // Defaults for this overload: empty id complement, IsOnibus true, IsHoraMarcada false
            // and no rescheduling.
            this._pedidoIdComplemento = "";
            this.Valor = valor;
            this.IsOnibus = true;
            this.IsHoraMarcada = false;
            this._reagendamento = false;
        }
        #endregion

        #region [INICIALIZAÇÃO]

        /// <summary>
        /// Prepares the screen after construction; the IsBusy check makes a call made while another
        /// is running return at once.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                // Overlay and busy state are set before the first await, so a second call already
                // sees IsBusy.
                ShowLoading("Carregando...");
                Busy();

                // Title is chosen by comparing codes; a payment form that is neither debit nor
                // credit card leaves the current Title unchanged.
                if (this._formaPagamento.Codigo == FormaPagamentoEnum.CartaoDebito.Codigo)
                {
                    this.Title = "Cartão de Débito";
                }
                else if (this._formaPagamento.Codigo == FormaPagamentoEnum.CartaoCredito.Codigo)
                {
                    this.Title = "Cartão de Crédito";
                }

                // Currency format follows the current culture, so a Valor of 25 becomes that
                // culture's currency text for 25.00.
                this.BotaoPagarTexto = "PAGAR " + this.Valor.ToString("C");

                // Awaited before the overlay is hidden so both expiry lists are in place when the
                // form becomes usable.
                await CarregarValidade();

                // GetUserAgent runs on the UI thread; BeginInvokeOnMainThread only queues it, so
                // _browserUserAgent can still be null right after this line until the queued call
                // runs.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    this._browserUserAgent = _device.GetUserAgent();
                });

                // Fixed 3-D Secure return addresses sent to Rede with debit charges and passed to
                // Rede3DSViewModel together with the redirect URL.
                this._redeThreeDSecureSuccessUrl = "http://www.pagamentos-app.example/success";
                this._redeThreeDSecureFailureUrl = "http://www.pagamentos-app.example/failure";

                // Success path clears the overlay and the busy state.
                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                // On AppException the overlay is cleared first; then the message is shown and the
                // page popped on the UI thread, so the user leaves the card form.
                HideLoading();
                NotBusy();

                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await NavigationService.PopAsync();
                });
            }
        }

        /// <summary>
        /// Months come from MesEnum and years from the payment service; both lists are replaced
        /// with new ObservableCollection instances, so the bindings see a new collection.
        /// </summary>
        private async System.Threading.Tasks.Task CarregarValidade()
        {
            var meses = await MesEnum.ObterMeses();
            var anos = await _pagamentoServices.ObterAnosValidadeCartaoCredito();

            this.MesesValidade = new ObservableCollection<MesEnum>(meses);
            this.AnosValidade = new ObservableCollection<int>(anos);
        }

        /// <summary>
        /// Resets every error text to empty and sets a message for each missing or bad field. Every
        /// field is checked, so all messages show at once; the result is true only if no message
        /// was set.
        /// </summary>
        private bool ValidarFormulario()
        {
            this.NumeroCartaoErro = string.Empty;

            // Null, empty or whitespace-only text fails.
            if (string.IsNullOrEmpty(this.NumeroCartao) || string.IsNullOrWhiteSpace(this.NumeroCartao))
            {
                this.NumeroCartaoErro = "Preencha o número do cartão";
            }

            this.NomeCartaoErro = string.Empty;

            if (string.IsNullOrEmpty(this.NomeCartao) || string.IsNullOrWhiteSpace(this.NomeCartao))
            {
                this.NomeCartaoErro = "Preencha o nome impresso no cartão";
            }

            this.MesValidadeErro = string.Empty;

            if (this.MesValidade == null)
            {
                this.MesValidadeErro = "Preencha o mês de validade";
            }

            this.AnoValidadeErro = string.Empty;

            if (!this.AnoValidade.HasValue)
            {
                this.AnoValidadeErro = "Preencha o ano de validade.";
            }

            this.CodigoSegurancaCartaoErro = string.Empty;

            if (string.IsNullOrEmpty(this.CodigoSegurancaCartao) || string.IsNullOrWhiteSpace(this.CodigoSegurancaCartao))
            {
                this.CodigoSegurancaCartaoErro = "Preencha o código de segurança.";
            }
            else
            {
                // Only length is checked here: "12" fails, while "123" and "1234" pass.
                if (this.CodigoSegurancaCartao.Length < 3)
                {
                    this.CodigoSegurancaCartaoErro = "Código de segurança inválido.";
                }
            }

            // Each error text is either empty or a non-blank message, so this is true only when no
            // field set a message.
            return (
                String.IsNullOrEmpty(this.NumeroCartaoErro) && String.IsNullOrWhiteSpace(this.NumeroCartaoErro) &&
                String.IsNullOrEmpty(this.NomeCartaoErro) && String.IsNullOrWhiteSpace(this.NomeCartaoErro) &&
                String.IsNullOrEmpty(this.MesValidadeErro) && String.IsNullOrWhiteSpace(this.MesValidadeErro) &&
                String.IsNullOrEmpty(this.AnoValidadeErro) && String.IsNullOrWhiteSpace(this.AnoValidadeErro) &&
                String.IsNullOrEmpty(this.CodigoSegurancaCartaoErro) && String.IsNullOrWhiteSpace(this.CodigoSegurancaCartaoErro)
            );
        }

        /// <summary>
        /// Sends the card data to the gateway named by _integradorPagamento and returns its
        /// authorization; a null gateway, or one matching no branch, leaves the result null.
        /// </summary>
        public async Task<AutorizacaoPagamentoDTO> PagarCartao()
        {
            try
            {
                AutorizacaoPagamentoDTO autorizacaoPagamentoDTO = null;

                // Adyen receives no raw card fields: they are encrypted on the device with the
                // client key, and only that text is sent, plus a flag that is true for debit.
                if (this._integradorPagamento?.Codigo == IntegradorPagamentoEnum.Adyen.Codigo)
                {
                    // The key comes from the user's recharge payment form whose id equals the
                    // credit card code, also when the card form is debit.
                    FormasPagamentoDTO formaPagamento = GlobalResources.Current.Usuario.funcionalidade.recarga.formasPagamento.FirstOrDefault(fp => fp.id == FormaPagamentoEnum.CartaoCredito.Codigo);

                    String encryptedCreditCardData = GetAdyenEncryptedCreditCardData(formaPagamento.integrador.chaveCriptCliente);

                    autorizacaoPagamentoDTO = await _pagamentoServices.PagarCartaoAdyen(GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host, GlobalResources.Current.Praca.RawDescriptografado, TipoPedido, _pedidoId, _pedidoIdComplemento, Valor, encryptedCreditCardData, this._formaPagamento.Codigo == FormaPagamentoEnum.CartaoDebito.Codigo);
                }
                else if (this._integradorPagamento?.Codigo == IntegradorPagamentoEnum.Stone.Codigo)
                {
                    // Stone gets the raw fields; the month goes as its code's text with no
                    // padding, so a code whose text is "3" is sent as "3", while the Adyen path
                    // sends "03".
                    autorizacaoPagamentoDTO = await _pagamentoServices.PagarCartaoStone(GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host, GlobalResources.Current.Praca.RawDescriptografado, TipoPedido, _pedidoId, _pedidoIdComplemento, Valor, NumeroCartao, MesValidade.Codigo.ToString(), AnoValidade.ToString(), NomeCartao, CodigoSegurancaCartao);

                }
                else if (this._integradorPagamento?.Codigo == IntegradorPagamentoEnum.Cielo.Codigo)
                {
                    // Same fields as Stone, plus _formaPagamento.Alias ahead of the order data.
                    autorizacaoPagamentoDTO = await _pagamentoServices.PagarCartaoCielo(GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host, GlobalResources.Current.Praca.RawDescriptografado, _formaPagamento.Alias, TipoPedido, _pedidoId, _pedidoIdComplemento, Valor, NumeroCartao, MesValidade.Codigo.ToString(), AnoValidade.ToString(), NomeCartao, CodigoSegurancaCartao);

                }
                else if (this._integradorPagamento?.Codigo == IntegradorPagamentoEnum.Rede.Codigo)
                {
                    // Rede first looks up an existing payment under the joined id, so "123" and
                    // "-2" become "123-2"; a lookup with Sucesso is returned as-is and no new
                    // charge is made.
                    var responseObterPagamento = await _pagamentoServices.RedeObterPagamento(GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host, GlobalResources.Current.Praca.RawDescriptografado, $"{this._pedidoId}{this._pedidoIdComplemento}");

                    autorizacaoPagamentoDTO = responseObterPagamento;

                    // A new Rede charge is made only when the lookup gave null or no Sucesso.
                    // Customer name, contact, document and address come from DadosUsuario through
                    // null-conditionals, so any missing part is sent as null.
                    if (this._formaPagamento.Codigo == FormaPagamentoEnum.CartaoCredito.Codigo)
                    {
                        if (autorizacaoPagamentoDTO is null || !autorizacaoPagamentoDTO.Sucesso)
                        {
                            // The state is sent as the UFEnum description for estadoId; the ?.
                            // after GetEnum turns a null enum into a null state.
                            autorizacaoPagamentoDTO = await _pagamentoServices.PagarCartaoCreditoRede(GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host, GlobalResources.Current.Praca.RawDescriptografado, TipoPedido, _pedidoId, _pedidoIdComplemento, Valor, NumeroCartao, MesValidade.Codigo.ToString(), AnoValidade.ToString(), NomeCartao, CodigoSegurancaCartao, GlobalResources.Current.DadosUsuario?.nome, GlobalResources.Current.DadosUsuario?.email, 4, "00", GlobalResources.Current.DadosUsuario?.telefone, GlobalResources.Current.DadosUsuario?.cpf, GlobalResources.Current.DadosUsuario?.endereco?.logradouro, GlobalResources.Current.DadosUsuario?.endereco?.numero, GlobalResources.Current.DadosUsuario?.endereco?.cep, GlobalResources.Current.DadosUsuario?.endereco?.bairro, GlobalResources.Current.DadosUsuario?.endereco?.cidade?.descricao, UFEnum.GetEnum(GlobalResources.Current.DadosUsuario?.endereco?.cidade?.estadoId.ToString())?.Descricao);
                        }
                    }
                    else if (this._formaPagamento.Codigo == FormaPagamentoEnum.CartaoDebito.Codigo)
                    {
                        if (autorizacaoPagamentoDTO is null || !autorizacaoPagamentoDTO.Sucesso)
                        {
                            // Debit sends the same fields as credit, plus the browser user agent
                            // and the two 3-D Secure URLs.
                            autorizacaoPagamentoDTO = await _pagamentoServices.PagarCartaoDebitoRede(GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host, GlobalResources.Current.Praca.RawDescriptografado, TipoPedido, _pedidoId, _pedidoIdComplemento, Valor, NumeroCartao, MesValidade.Codigo.ToString(), AnoValidade.ToString(), NomeCartao, CodigoSegurancaCartao, GlobalResources.Current.DadosUsuario?.nome, GlobalResources.Current.DadosUsuario?.email, 4, "00", GlobalResources.Current.DadosUsuario?.telefone, GlobalResources.Current.DadosUsuario?.cpf, GlobalResources.Current.DadosUsuario?.endereco?.logradouro, GlobalResources.Current.DadosUsuario?.endereco?.numero, GlobalResources.Current.DadosUsuario?.endereco?.cep, GlobalResources.Current.DadosUsuario?.endereco?.bairro, GlobalResources.Current.DadosUsuario?.endereco?.cidade?.descricao, UFEnum.GetEnum(GlobalResources.Current.DadosUsuario?.endereco?.cidade?.estadoId.ToString())?.Descricao, this._browserUserAgent, this._redeThreeDSecureSuccessUrl, this._redeThreeDSecureFailureUrl);

                            // Set on each new debit response before its outcome is read, marking
                            // the returned DTO as a Rede debit.
                            autorizacaoPagamentoDTO.RedeDebito = true;

                            // A successful response with a non-blank redirect leads to the bank
                            // page: the 3-D Secure view model is pushed, and the outcome arrives
                            // later through Rede3DSOnSuccess or Rede3DSOnFailure.
                            if (autorizacaoPagamentoDTO.Sucesso && autorizacaoPagamentoDTO.Rede3DS != null && !String.IsNullOrEmpty(autorizacaoPagamentoDTO.Rede3DS.RedirectURL) && !String.IsNullOrWhiteSpace(autorizacaoPagamentoDTO.Rede3DS.RedirectURL))
                            {
                                var vm = new Rede3DSViewModel(autorizacaoPagamentoDTO.Rede3DS.RedirectURL, this._redeThreeDSecureSuccessUrl, this._redeThreeDSecureFailureUrl);

                                vm.OnSuccess += Rede3DSOnSuccess;
                                vm.OnFailure += Rede3DSOnFailure;

                                // Navigation is queued on the UI thread; PagarCartao returns
                                // without waiting for the push.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await this.NavigationService.PushAsync(vm);
                                });
                            }
                            else
                            {
                                // Without a redirect, approval needs both Sucesso and a Rede3DS
                                // object; any other response raises the not-approved event.
                                if (autorizacaoPagamentoDTO.Sucesso && autorizacaoPagamentoDTO.Rede3DS != null)
                                {
                                    if (this.OnPagamentoAprovado != null)
                                    {
                                        this.OnPagamentoAprovado(this, EventArgs.Empty);
                                    }
                                }
                                else
                                {
                                    if (this.OnPagamentoNaoAprovado != null)
                                    {
                                        this.OnPagamentoNaoAprovado(this, EventArgs.Empty);
                                    }
                                }
                            }
                        }
                    }
                }

                // Rede debit results also reach ExecutePagarCommand, but its event condition
                // excludes them, so their events come only from this method or the 3-D Secure
                // handlers.
                return autorizacaoPagamentoDTO;
            }
            catch (Exception ex)
            {
                // Exceptions leave this method and are caught by ExecutePagarCommand, which shows
                // their message.
                throw ex;
            }
        }

        /// <summary>
        /// Created on first read and reused; each execution awaits ExecutePagarCommand.
        /// </summary>
        public ICommand PagarCommand =>
            this._pagarCommand ?? (this._pagarCommand = new Command(async () => await ExecutePagarCommand()));

        /// <summary>
        /// Pay flow: confirm, validate, charge, then report.
        /// </summary>
        public virtual async Task ExecutePagarCommand()
        {

            if (this.IsBusy)
            {
                return;
            }

            try
            {

                bool result = true;

                // The question shows the amount in current-culture currency format; answering no
                // returns before the overlay or busy state is touched.
                result = await DisplayQuestionAsync("Atenção", "Confirmar o pagamento no valor de " + this.Valor.ToString("C") + "?\n", "Sim", "Não");

                if (!result)
                {
                    return;
                }

                ShowLoading("Carregando...");
                Busy();

                // Validation runs after the user confirms. A failure throws
                // DomainValidationException, which the catch below turns into an alert after
                // clearing the overlay; the per-field messages stay on the form.
                if (!ValidarFormulario())
                {
                    throw new DomainValidationException("Alguns campos apresentaram alertas, faça a correção para continuar com a compra.");
                }

                var autorizacaoPagamentoDTO = new AutorizacaoPagamentoDTO();

                // Both branches await the same PagarCartao call, so a null order id leads to the
                // same request.
                if (this._pedidoId != null)
                {
                    autorizacaoPagamentoDTO = await PagarCartao();
                }
                else
                {
                    autorizacaoPagamentoDTO = await PagarCartao();
                }


                // A failed authorization shows a generic alert and stops; no event is raised on
                // this path.
                if (!autorizacaoPagamentoDTO.Sucesso)
                {
                    DisplayErrorAlert("Atenção!", "Não foi possível confirmar o pagamento, verifique os dados e tente novamente.");

                    HideLoading();
                    NotBusy();
                    return;
                }

                // && binds tighter than ||, so this reads Adyen or Stone or Cielo or (Rede and not
                // debit): a Cielo debit passes and a Rede debit does not, since Rede debit reports
                // its own outcome in PagarCartao.
                if (this._integradorPagamento.Codigo == IntegradorPagamentoEnum.Adyen.Codigo || this._integradorPagamento.Codigo == IntegradorPagamentoEnum.Stone.Codigo || this._integradorPagamento.Codigo == IntegradorPagamentoEnum.Cielo.Codigo || this._integradorPagamento.Codigo == IntegradorPagamentoEnum.Rede.Codigo && this._formaPagamento.Codigo != FormaPagamentoEnum.CartaoDebito.Codigo)
                {
                    // Only a successful authorization reaches here, so the approved event is
                    // raised and the busy state cleared before returning.
                    if (this.OnPagamentoAprovado != null)
                    {
                        this.OnPagamentoAprovado(this, EventArgs.Empty);

                        HideLoading();
                        NotBusy();
                        return;
                    }
                    else if (this.OnPagamentoNaoAprovado != null)
                    {
                        this.OnPagamentoNaoAprovado(this, EventArgs.Empty);

                        HideLoading();
                        NotBusy();
                        return;
                    }
                }

                // Reached for a gateway outside the list, for a Rede debit, or when no handler is
                // subscribed.
                HideLoading();
                NotBusy();
            }
            catch (Exception ex)
            {
                // Any exception, whether from validation or a gateway, clears the overlay and busy
                // state, then shows its message on the UI thread; the user stays on the form.
                HideLoading();
                NotBusy();

                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        /// <summary>
        /// Card fields go to the Adyen encryption with the month padded to two digits, the year as
        /// text and the current UTC time.
        /// </summary>
        private string GetAdyenEncryptedCreditCardData(string adyenClientEncryptionKey)
        {
            return _adyenService.GetEncryptedCreditCardData(adyenClientEncryptionKey, this.NumeroCartao, this.NomeCartao, this.CodigoSegurancaCartao, this.MesValidade.Codigo.ToString().PadLeft(2, '0'), this.AnoValidade.ToString(), DateTime.UtcNow);
        }

        /// <summary>
        /// Handler for the success event of Rede3DSViewModel; forwards it as OnPagamentoAprovado,
        /// with this view model as sender.
        /// </summary>
        private void Rede3DSOnSuccess(object sender, object selectedItem)
        {
            try
            {
                if (this.OnPagamentoAprovado != null)
                {
                    this.OnPagamentoAprovado(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Failure counterpart; forwards it as OnPagamentoNaoAprovado, with this view model as
        /// sender.
        /// </summary>
        private void Rede3DSOnFailure(object sender, object selectedItem)
        {
            try
            {
                if (this.OnPagamentoNaoAprovado != null)
                {
                    this.OnPagamentoNaoAprovado(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
