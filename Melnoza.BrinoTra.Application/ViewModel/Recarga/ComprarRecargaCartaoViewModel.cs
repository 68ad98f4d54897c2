/*
 * Runs the screen where a user buys a top-up for one card. It works out the fee on the amount,
 * checks the order, saves it and hands payment to a card, boleto or PIX view model. The
 * constructor resolves the services and stores the card. Inicializar then loads the payment
 * methods, the fee figures and the info-template flags. ValorCommand recomputes the fee when the
 * amount changes. ComprarCommand validates and calls SolicitarPedidoRecarga, which keeps the saved
 * order in _pedidoRecarga and pushes the payment page. That page's events come back to the
 * handlers at the end, which may poll the order status before opening the recharge statement.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Pagamento;
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    /// <summary>
    /// Every setter below compares the new value with the stored one and returns early, so
    /// PropertyChanged fires only on a real change.
    /// </summary>
    public class ComprarRecargaCartaoViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Resolved from the IoC container in the constructor, before any method or command can use
        /// them.
        /// </summary>
        protected IRecargaServices _recargaServices;
        protected IPagamentoServices _pagamentoServices;
        protected ITaxaServices _taxaServices;

        private CartaoDTO _cartao;
        private ObservableCollection<FormasPagamentoDTO> _formasPagamento;
        private FormasPagamentoDTO _formaPagamento;
        private string _formaPagamentoErro;
        private bool _haFormaPagamento;
        private ObservableCollection<DetalheTaxaDTO> _taxas;
        private bool _haTaxas;
        private double _taxa;
        private double _valor;
        private string _valorErro;
        private double _valorComTaxa;
        /// <summary>
        /// Set to 1 when the first fee detail subtracts from the amount and to 0 otherwise, then
        /// sent to SalvarPedido with the order.
        /// </summary>
        private int _operacaoTaxa;

        private bool _haTextoInformativo;
        private bool _haImagemInformativo;
        private bool _haInfoAdicional;

        /// <summary>
        /// Filled by ExecuteComprarCommand. ConferirPagamentoAprovado reads it to find the order,
        /// and OnBoletoGerado reads it to key the saved boleto.
        /// </summary>
        private SalvarPedidoDTO _pedidoRecarga;
        /// <summary>
        /// Lets ExecuteComprarCommand tell a null order caused by the maximum-purchase check, which
        /// has already shown its own alert, from a failed save.
        /// </summary>
        private bool _valorAcimaMaximo;

        private ICommand _valorCommand;
        private ICommand _comprarCommand;
        #endregion

        #region ViewBinding
        public CartaoDTO Cartao
        {
            get => _cartao;
            set
            {
                // For the collection properties this compares references, so assigning a new
                // ObservableCollection always raises the event even when its items are the same.
                if (object.Equals(_cartao, value))
                    return;
                _cartao = value;
                OnPropertyChanged(nameof(Cartao));
            }
        }

        public ObservableCollection<FormasPagamentoDTO> FormasPagamento
        {
            get => _formasPagamento;
            set
            {
                if (object.Equals(_formasPagamento, value))
                    return;
                _formasPagamento = value;
                OnPropertyChanged(nameof(FormasPagamento));
            }
        }

        public FormasPagamentoDTO FormaPagamento
        {
            get => _formaPagamento;
            set
            {
                if (object.Equals(_formaPagamento, value))
                    return;
                _formaPagamento = value;
                OnPropertyChanged(nameof(FormaPagamento));
            }
        }

        public string FormaPagamentoErro
        {
            get => _formaPagamentoErro;
            set
            {
                if (string.Equals(_formaPagamentoErro, value))
                    return;
                _formaPagamentoErro = value;
                OnPropertyChanged(nameof(FormaPagamentoErro));
            }
        }

        public bool HaFormaPagamento
        {
            get => _haFormaPagamento;
            set
            {
                if (_haFormaPagamento == value)
                    return;
                _haFormaPagamento = value;
                OnPropertyChanged(nameof(HaFormaPagamento));
            }
        }

        public ObservableCollection<DetalheTaxaDTO> Taxas
        {
            get => _taxas;
            set
            {
                if (object.Equals(_taxas, value))
                    return;
                _taxas = value;
                OnPropertyChanged(nameof(Taxas));
            }
        }

        public bool HaTaxas
        {
            get => _haTaxas;
            set
            {
                if (_haTaxas == value)
                    return;
                _haTaxas = value;
                OnPropertyChanged(nameof(HaTaxas));
            }
        }

        public double Taxa
        {
            get => _taxa;
            set
            {
                // Exact double comparison: any recomputed fee that differs even slightly counts as
                // a change.
                if (_taxa == value)
                    return;
                _taxa = value;
                OnPropertyChanged(nameof(Taxa));
            }
        }

        public double Valor
        {
            get => _valor;
            set
            {
                if (_valor == value)
                    return;
                _valor = value;
                OnPropertyChanged(nameof(Valor));
            }
        }

        public string ValorErro
        {
            get => _valorErro;
            set
            {
                if (string.Equals(_valorErro, value))
                    return;
                _valorErro = value;
                OnPropertyChanged(nameof(ValorErro));
            }
        }

        public double ValorComTaxa
        {
            get => _valorComTaxa;
            set
            {
                if (_valorComTaxa == value)
                    return;
                _valorComTaxa = value;
                OnPropertyChanged(nameof(ValorComTaxa));
            }
        }

        /// <summary>
        /// Private, yet it still raises PropertyChanged like the public ones.
        /// </summary>
        private int OperacaoTaxa
        {
            get => _operacaoTaxa;
            set
            {
                if (_operacaoTaxa == value)
                    return;
                _operacaoTaxa = value;
                OnPropertyChanged(nameof(OperacaoTaxa));
            }
        }

        public bool HaTextoInformativo
        {
            get => _haTextoInformativo;
            set
            {
                if (_haTextoInformativo == value)
                    return;
                _haTextoInformativo = value;
                OnPropertyChanged(nameof(HaTextoInformativo));
            }
        }

        public bool HaImagemInformativo
        {
            get => _haImagemInformativo;
            set
            {
                if (_haImagemInformativo == value)
                    return;
                _haImagemInformativo = value;
                OnPropertyChanged(nameof(HaImagemInformativo));
            }
        }

        public bool HaInfoAdicional
        {
            get => _haInfoAdicional;
            set
            {
                if (_haInfoAdicional == value)
                    return;
                _haInfoAdicional = value;
                OnPropertyChanged(nameof(HaInfoAdicional));
            }
        }
        #endregion

        #region Constructors
        public ComprarRecargaCartaoViewModel(CartaoDTO cartao)
        {
            Title = "Recarga de Cartão";

            // The services are resolved on a thread-pool thread, and Wait blocks the constructor
            // until all four are set, so they are ready before Cartao is assigned and before any
            // caller gets the instance.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
                _taxaServices = IoCContainer.Container.Resolve<ITaxaServices>();
            }).Wait();

            Cartao = cartao;
        }
        #endregion

        #region Methods
        public async Task Inicializar()
        {
            // Returns at once while another operation of this view model is running, so repeated
            // appearances of the page do not start overlapping loads.
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");

                Busy();

                // Payment methods are loaded first because CalcularTaxas reads FormaPagamento.id.
                // When only one method exists it is preselected here, so the first fee query
                // already uses its id; otherwise the query uses 0.
                CarregarFormasPagamento();
                await CalcularTaxas();

                // Template codes are compared in lower case. A null template list gives null here,
                // which leaves both info flags unchanged.
                var template = GlobalResources.Current.Usuario.templates?.FirstOrDefault(t => t.codigo.ToLower().Equals(TemplateEnum.TemplateInfoCharge.Codigo.ToLower()));

                if (template != null)
                {
                    HaTextoInformativo = template.texto != null && !string.IsNullOrEmpty(template.texto);
                    HaImagemInformativo = template.imagem != null && !string.IsNullOrEmpty(template.imagem);
                }

                // The additional-info area is shown when the template has either text or an image.
                HaInfoAdicional = HaTextoInformativo || HaImagemInformativo;

                HideLoading();

                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();

                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await this.NavigationService.PopAsync();
                });

                return;
            }
        }

        private void CarregarFormasPagamento()
        {
            // A missing user, feature or recarga entry at any level yields an empty collection, so
            // FormasPagamento is never null after this line.
            FormasPagamento = new ObservableCollection<FormasPagamentoDTO>(GlobalResources.Current.Usuario?.funcionalidade?.recarga?.formasPagamento ?? Enumerable.Empty<FormasPagamentoDTO>());

            // Exactly one method is picked automatically. With several, the user must choose; with
            // none, HaFormaPagamento becomes false.
            if (FormasPagamento.Count == 1) FormaPagamento = FormasPagamento[0];

            HaFormaPagamento = FormasPagamento != null && FormasPagamento.Count > 0;
        }

        /// <summary>
        /// Asks for the fee tied to the selected payment method and falls back to the generic
        /// recharge fee. The total is always amount plus fee here, e.g. Valor 50 and valorTaxa 2.5
        /// give ValorComTaxa 52.5.
        /// </summary>
        private async Task CalcularValorTotal()
        {
            try
            {
                var taxaResult = new TaxaCalculadaDTO();

                this.Taxa = 0;

                var formaPagamentoId = this.FormaPagamento != null ? this.FormaPagamento.id : 0;

                taxaResult = await _taxaServices.CalcularTaxaRecargaPorPagamento(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, this.Valor, Cartao.AreaPermiteRecarga.TipoCartaoId, formaPagamentoId);

                // An empty detail list means no method-specific fee exists, so the
                // method-independent fee is requested instead.
                if (taxaResult.detalhes.Count == 0)
                {
                    taxaResult = await _taxaServices.CalcularTaxaRecarga(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, this.Valor, Cartao.AreaPermiteRecarga.TipoCartaoId);
                }

                this.ValorComTaxa = this.Valor + taxaResult.valorTaxa;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reloads the fee details shown on screen and sets Taxa, ValorComTaxa and OperacaoTaxa,
        /// which SalvarPedido and the payment pages later use. It uses the same lookup and fallback
        /// as CalcularValorTotal.
        /// </summary>
        private async Task CalcularTaxas()
        {
            try
            {
                // Starts as true and is narrowed below, once the result is known.
                this.HaTaxas = true;
                this.Taxa = 0;

                var formaPagamentoId = this.FormaPagamento != null ? this.FormaPagamento.id : 0;

                var result = await _taxaServices.CalcularTaxaRecargaPorPagamento(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, this.Valor, Cartao.AreaPermiteRecarga.TipoCartaoId, formaPagamentoId);

                if (result.detalhes.Count == 0)
                {
                    result = await _taxaServices.CalcularTaxaRecarga(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, this.Valor, Cartao.AreaPermiteRecarga.TipoCartaoId);
                }

                Taxas = new ObservableCollection<DetalheTaxaDTO>(result.detalhes);

                if (string.IsNullOrEmpty(result.mensagem))
                {
                    result.mensagem = $"Não há taxas.";
                }

                // Only the first fee detail decides whether the fee is added to or subtracted from
                // the amount.
                if (Taxas.FirstOrDefault() != null)
                {
                    // With Valor 0 the totals are not touched: Taxa stays at the 0 set above and
                    // ValorComTaxa keeps its previous value.
                    if (this.Valor > 0)
                    {
                        // Takes the text before the first double quote of operacao. For example,
                        // (-) followed by a quoted label yields "(-) ", so Valor 100 with
                        // valorTaxa 5 gives ValorComTaxa 95 and OperacaoTaxa 1; any other prefix
                        // gives 105 and OperacaoTaxa 0.
                        if (Taxas.FirstOrDefault().operacao.Split('"')[0] == "(-) ")
                        {
                            this.ValorComTaxa = this.Valor - result.valorTaxa;
                            this.Taxa = result.valorTaxa;
                            this.OperacaoTaxa = 1;
                        }
                        else
                        {
                            this.ValorComTaxa = this.Valor + result.valorTaxa;
                            this.Taxa = result.valorTaxa;
                            this.OperacaoTaxa = 0;
                        }
                    }

                    // The fee area stays visible only when the computed fee is positive, even if
                    // details were returned.
                    HaTaxas = result != null && result.valorTaxa > 0;
                }
                else
                {
                    // No fee details means no fee: the total equals the amount.
                    this.HaTaxas = false;

                    this.ValorComTaxa = this.Valor;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gathers every problem first, so the user sees the missing amount and the missing method
        /// in one message. It throws instead of returning false, which means a returned value is
        /// always true.
        /// </summary>
        private bool ValidarFormulario()
        {
            var errorBuilder = new StringBuilder();

            if (this.Valor <= 0)
            {
                errorBuilder.AppendLine("Preencha o valor.");
            }
            if (this.FormaPagamento == null)
            {
                errorBuilder.AppendLine("Selecione a forma de pagamento.");
            }

            if (errorBuilder.Length > 0)
            {
                throw new DomainValidationException(errorBuilder.ToString());
            }

            return true;
        }

        /// <summary>
        /// Fetches a payment authorisation by order id from the payment-integration host instead of
        /// the recharge host.
        /// </summary>
        private async Task<AutorizacaoPagamentoDTO> ObterPagamentoRede(string pedidoId)
        {
            try
            {
                return await _pagamentoServices.RedeObterPagamento(GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host, GlobalResources.Current.Praca.RawDescriptografado, pedidoId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Polls the order status up to five times: tentativas runs from 1 to 5, and after the
        /// fifth miss it reaches 6 and the loop exits. A one-second pause follows each miss, so a
        /// payment that never appears returns false after about five seconds.
        /// </summary>
        private async Task<bool> ProcessarPagamentoPedido()
        {
            try
            {
                var maxTentativas = 6;
                var tentativas = 1;

                while (tentativas < maxTentativas)
                {
                    var aprovado = await ConferirPagamentoAprovado();
                    if (!aprovado)
                    {
                        await Task.Delay(1 * 1000);
                    }
                    else
                    {
                        return true;
                    }
                    tentativas++;
                }

                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lists all of the user's recharge orders and picks the one whose id matches
        /// _pedidoRecarga. It counts as approved when its status equals the description of
        /// Atendido, AguardandoAtendimento or Efetivado. An order that is not found gives null and
        /// so false.
        /// </summary>
        private async Task<bool> ConferirPagamentoAprovado()
        {
            try
            {
                var pedido = (await this._recargaServices.ListarPedidosRecarga(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, GlobalResources.Current.Usuario.usuarioId)).FirstOrDefault(p => p.PedidoId == this._pedidoRecarga.PedidoId);

                return pedido?.Status == StatusPedidoRecargaEnum.Atendido.Descricao || pedido?.Status == StatusPedidoRecargaEnum.AguardandoAtendimento.Descricao || pedido?.Status == StatusPedidoRecargaEnum.Efetivado.Descricao;
            }
            catch (AppException ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        public ICommand ValorCommand => _valorCommand ?? (_valorCommand = new Command(async () => await ExecuteValorCommand()));

        public virtual async Task ExecuteValorCommand()
        {
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");

                Busy();

                // Both calculations run against the current Valor and FormaPagamento.
                // CalcularTaxas runs last, so its figures are the ones left in the properties.
                await CalcularValorTotal();
                await CalcularTaxas();

                HideLoading();

                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();

                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });

                return;
            }
        }

        /// <summary>
        /// Created once on first access, like ValorCommand.
        /// </summary>
        public ICommand ComprarCommand => _comprarCommand ?? (_comprarCommand = new Command(async () => await ExecuteComprarCommand()));

        public virtual async Task ExecuteComprarCommand()
        {
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");

                Busy();

                // Validation failures arrive as an exception, so this branch is only reached with
                // a positive amount and a chosen method.
                if (ValidarFormulario())
                {
                    _pedidoRecarga = await SolicitarPedidoRecarga();

                    // A null order with the limit flag set has already been explained to the user,
                    // so the generic failure alert is shown only otherwise.
                    if (_pedidoRecarga == null && !_valorAcimaMaximo)
                    {
                        DisplayErrorAlert("Atenção!", "Não foi possível criar o pedido. Tente novamente.");
                    }
                }

                HideLoading();

                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();

                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });

                return;
            }
        }
        #endregion

        #region Events

        #pragma warning disable CS0168

        /// <summary>
        /// Checks the card's maximum purchase and saves the order with the current fee figures. It
        /// then opens the payment page for the chosen method. It returns the saved order, or null
        /// when the limit blocks it or the save yields no positive id.
        /// </summary>
        private async Task<SalvarPedidoDTO> SolicitarPedidoRecarga()
        {
            try
            {
                // Reset on every call so a previous over-limit attempt does not hide a later save
                // failure.
                _valorAcimaMaximo = false;

                var cmm = await _recargaServices.CMMMaximo(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, Cartao.AreaPermiteRecarga.TipoCartaoId, Cartao.CartaoId);
                // The warning appears only for these two result codes and does not stop the
                // purchase.
                if (cmm.Codigo == 210 || cmm.Codigo == 211)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        base.DisplayWarningAlert("Atenção","A Compra Máxima permitida será validada durante a gravação no cartão. Caso já tenha ocorrido compra em outro meio, esta compra pode não ser efetivada.");
                    });
                }

                try
                {
                    // The limit is enforced only when the amount exceeds CMMResult and the code is
                    // 210 or 211. For example, CMMResult 100, Valor 150 and code 210 show the
                    // limit alert and return null, while the same amount with another code goes on
                    // to save.
                    if (this.Valor > cmm.CMMResult)
                    {
                        if (cmm.Codigo == 210 || cmm.Codigo == 211)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                base.DisplayErrorAlert("Atenção", $"O valor máximo permitido para compra é R${cmm.CMMResult}\nTente fazer uma compra de até no máximo esse valor.");
                            });

                            _valorAcimaMaximo = true;
                            return null;
                        }
                    }

                    // The order carries the Taxa and OperacaoTaxa left by the last CalcularTaxas,
                    // a constant quantity of 1, a UTC timestamp and the enum matching the chosen
                    // method id.
                    var salvarPedidoResult = await this._recargaServices.SalvarPedido(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, GlobalResources.Current.Usuario.usuarioId, Cartao.UsuarioId, Cartao.AreaPermiteRecarga.TipoCartaoId, Cartao.CalId, this.Valor, this.Taxa, this.OperacaoTaxa, 1, DateTime.UtcNow, FormaPagamentoEnum.GetEnum(this.FormaPagamento.id));

                    // The id is parsed as an unsigned number, and only a positive value counts as
                    // a saved order.
                    if (Convert.ToUInt64(salvarPedidoResult.PedidoId) > 0)
                    {
                        // Credit and debit both use the card payment page with the fee-inclusive
                        // total. Its approval events are subscribed before the push, so the
                        // outcome returns to OnPagamentoAprovado or OnPagamentoNaoAprovado.
                        if (this.FormaPagamento.id == FormaPagamentoEnum.CartaoCredito.Codigo || this.FormaPagamento.id == FormaPagamentoEnum.CartaoDebito.Codigo)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                var cartaoCreditoViewModel = new CartaoCreditoViewModel(TipoPedidoEnum.RecargaCartao, IntegradorPagamentoEnum.GetEnum(this.FormaPagamento.integrador.id), FormaPagamentoEnum.GetEnum(this.FormaPagamento.id), salvarPedidoResult.PedidoId, "", ValorComTaxa, true, false, false);
                                cartaoCreditoViewModel.OnPagamentoAprovado += this.OnPagamentoAprovado;
                                cartaoCreditoViewModel.OnPagamentoNaoAprovado += this.OnPagamentoNaoAprovado;
                                await this.NavigationService.PushAsync(cartaoCreditoViewModel);
                            });
                        }
                        else if (this.FormaPagamento.id == FormaPagamentoEnum.Boleto.Codigo)
                        {
                            // Takes the last configured boleto method and its first billing
                            // parameter. If either is missing, boleto is reported as unavailable.
                            var paramCobranca = GlobalResources.Current.Usuario.funcionalidade.recarga.formasPagamento.LastOrDefault(fp => fp.id == FormaPagamentoEnum.Boleto.Codigo)?.parametroCobranca.FirstOrDefault();

                            if (paramCobranca == null)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await DisplayAlertAsync("Atenção!", $"Pagamento por {this.FormaPagamento.descricao} ainda não está disponível.", "OK");
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    // Unlike the card and PIX pages, the boleto page gets both the
                                    // plain amount and the total with fee, plus the bank and
                                    // due-date settings from the billing parameter.
                                    var boletoViewModel = new BoletoViewModel(IntegradorPagamentoEnum.GetEnum(this.FormaPagamento.integrador.id), salvarPedidoResult.PedidoId, "", Valor, ValorComTaxa, paramCobranca.idBanco, paramCobranca.instrucaoPagamento, paramCobranca.qtdeDiasVencimento);
                                    boletoViewModel.OnBoletoGerado += this.OnBoletoGerado;
                                    boletoViewModel.OnBoletoNaoGerado += this.OnBoletoNaoGerado;
                                    await this.NavigationService.PushAsync(boletoViewModel);
                                });
                            }
                        }
                        else if (this.FormaPagamento.id == FormaPagamentoEnum.PIX.Codigo)
                        {
                            // PIX reuses the same approval handlers as card payment, so both paths
                            // end in the same status polling.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                var pixViewModel = new PixViewModel(TipoPedidoEnum.RecargaCartao, FormaPagamentoEnum.GetEnum(this.FormaPagamento.id), salvarPedidoResult.PedidoId, "", ValorComTaxa, true, false, false);
                                pixViewModel.OnPagamentoAprovado += this.OnPagamentoAprovado;
                                pixViewModel.OnPagamentoNaoAprovado += this.OnPagamentoNaoAprovado;
                                await NavigationService.PushAsync(pixViewModel);
                            });
                        }
                        else
                        {
                            // Methods other than card, boleto and PIX are reported as unavailable,
                            // although the order has already been saved.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlertAsync("Atenção!", $"Pagamento por {this.FormaPagamento.descricao} ainda não está disponível.", "OK");
                            });
                        }

                        // The saved order is returned even when no payment page was opened, so
                        // ExecuteComprarCommand shows no generic error in those cases.
                        return salvarPedidoResult;
                    }

                    // A non-positive id means the save failed, and the caller shows the generic
                    // error.
                    return null;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch(Exception exx)
            {
                throw exx;
            }
        }

        /// <summary>
        /// Receives the boleto URL in e. It stores the URL against the current order, opens it in
        /// the device's handler and then moves to the recharge statement. async void means errors
        /// cannot reach a caller, so they are handled here, and the statement page opens on failure
        /// too.
        /// </summary>
        private async void OnBoletoGerado(object sender, string e)
        {
            try
            {
                ShowLoading("Gerando boleto...");

                await _recargaServices.SalvarPedidoBoletoLocal(_pedidoRecarga.PedidoId, e);

                Device.BeginInvokeOnMainThread(() =>
                {
                    Device.OpenUri(new Uri(e));
                });

                HideLoading();

                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SwitchDetailPage(new ExtratoRecargaViewModel());
                });

                DisplaySuccessAlert("Sucesso!", "Pedido feito com sucesso, o boleto foi gerado.");
            }
            catch (Exception ex)
            {
                HideLoading();

                DisplayErrorAlert("Atenção!", "Não foi possível gerar o boleto.");

                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SwitchDetailPage(new ExtratoRecargaViewModel());
                });
            }
        }

        private void OnBoletoNaoGerado(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Waits half a second before polling, then reports confirmed or pending depending on
        /// ProcessarPagamentoPedido. Any error, including one thrown while polling, is shown as
        /// pending rather than failed, and the statement page opens in every case.
        /// </summary>
        private async void OnPagamentoAprovado(object sender, EventArgs e)
        {
            try
            {
                await Task.Delay(500);

                ShowLoading("Confirmando o pagamento do pedido...");

                if (await ProcessarPagamentoPedido())
                {
                    DisplaySuccessAlert("Sucesso!", "O seu pedido de recarga foi confirmado.");
                }
                else
                {
                    DisplayWarningAlert("Atenção", "O pedido foi realizado com sucesso, mas o pagamento ainda não foi aprovado.\nAguarde a aprovação do pagamento.");
                }

                HideLoading();

                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SwitchDetailPage(new ExtratoRecargaViewModel());
                });
            }
            catch (Exception ex)
            {
                HideLoading();

                DisplayWarningAlert("Atenção", "O seu pedido foi realizado, mas o pagamento ainda não foi aprovado.\nAguarde a aprovação do pagamento.");

                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SwitchDetailPage(new ExtratoRecargaViewModel());
                });
            }
        }

        /// <summary>
        /// Only shows an error. Navigation is left as it is, so the user can retry from the current
        /// page.
        /// </summary>
        private void OnPagamentoNaoAprovado(object sender, EventArgs e)
        {
            DisplayErrorAlert("Atenção!", "Não foi possível confirmar o pagamento, verifique os dados e tente novamente.");
        }

        #endregion
    }
}
