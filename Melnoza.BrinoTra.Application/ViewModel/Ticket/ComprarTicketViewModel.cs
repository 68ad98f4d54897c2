/*
 * Backs the ticket purchase screen: it holds the chosen fare line, the quantity, the payment
 * methods, the price and the fees as bindable properties, and it runs the order and payment flow
 * through the ticket and fee services. Inicializar loads the payment methods first, then the base
 * price, then the fees, because the fee step reads both the selected payment method and Valor. The
 * quantity and payment commands rerun the same price-then-fee sequence. ComprarCommand creates the
 * order and, for card or PIX, pushes a payment screen whose approval event leads to
 * OnPagamentoAprovado. That handler polls until the order is approved, generates the tickets and
 * switches to the ticket list, and every command returns at once while IsBusy is set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Pagamento;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    /// <summary>
    /// Holds screen state and the purchase flow for one fare line. The IsBarca and non-IsBarca
    /// paths share it and split only when the order is requested, paid and confirmed.
    /// </summary>
    public class ComprarTicketViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved from the IoC container in the constructor; every price, fee, order and ticket
        /// call goes through these two services.
        /// </summary>
        private ITicketServices _ticketServices;
        private ITaxaServices _taxaServices;

        private string _QuantidadeLimiteDescricao;
        public string QuantidadeLimiteDescricao
        {
            get { return this._QuantidadeLimiteDescricao; }
            set
            {
                // Setters in this class return early when the value is unchanged, so bindings are
                // not refreshed for nothing. Strings compare ordinally, so a change in letter case
                // counts as a new value.
                if (string.Equals(this._QuantidadeLimiteDescricao, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._QuantidadeLimiteDescricao = value;
                this.OnPropertyChanged(nameof(QuantidadeLimiteDescricao));
            }
        }

        private string _TempoDeValidadeDescricao;
        public string TempoDeValidadeDescricao
        {
            get { return this._TempoDeValidadeDescricao; }
            set
            {
                if (string.Equals(this._TempoDeValidadeDescricao, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._TempoDeValidadeDescricao = value;
                this.OnPropertyChanged(nameof(TempoDeValidadeDescricao));
            }
        }

        private ObservableCollection<FormasPagamentoDTO> _FormasPagamento;
        public ObservableCollection<FormasPagamentoDTO> FormasPagamento
        {
            get { return this._FormasPagamento; }
            set
            {
                // object.Equals compares references here, so assigning a freshly built collection,
                // as CarregarFormaPagamento does, raises the notification.
                if (object.Equals(this._FormasPagamento, value))
                {
                    return;
                }
                this._FormasPagamento = value;
                this.OnPropertyChanged(nameof(FormasPagamento));
            }
        }

        /// <summary>
        /// The payment method the user picked. CarregarFormaPagamento preselects it only when
        /// exactly one method exists, and CalcularTaxas and SolicitarPedidoTicket read its id.
        /// </summary>
        private FormasPagamentoDTO _FormaPagamento;
        public FormasPagamentoDTO FormaPagamento
        {
            get { return this._FormaPagamento; }
            set
            {
                if (object.Equals(this._FormaPagamento, value))
                {
                    return;
                }
                this._FormaPagamento = value;
                this.OnPropertyChanged(nameof(FormaPagamento));
            }
        }

        private LinhaTarifaDTO _LinhaTarifa;
        public LinhaTarifaDTO LinhaTarifa
        {
            get { return this._LinhaTarifa; }
            set
            {
                if (object.Equals(this._LinhaTarifa, value))
                {
                    return;
                }
                this._LinhaTarifa = value;
                this.OnPropertyChanged(nameof(LinhaTarifa));
            }
        }


        /// <summary>
        /// Ticket count, set to 1 in the constructor and kept between 1 and the user's qtdeTicket
        /// by the decrement and increment commands.
        /// </summary>
        private int _Quantidade;
        public int Quantidade
        {
            get { return this._Quantidade; }
            set
            {
                if (this._Quantidade == value)
                {
                    return;
                }
                this._Quantidade = value;
                this.OnPropertyChanged(nameof(Quantidade));
            }
        }

        private ObservableCollection<DetalheTaxaDTO> _Taxas;
        public ObservableCollection<DetalheTaxaDTO> Taxas
        {
            get { return this._Taxas; }
            set
            {
                if (object.Equals(this._Taxas, value))
                {
                    return;
                }
                this._Taxas = value;
                this.OnPropertyChanged(nameof(Taxas));
            }
        }

        private bool _HaTaxas;
        public bool HaTaxas
        {
            get { return this._HaTaxas; }
            set
            {
                if (this._HaTaxas == value)
                {
                    return;
                }
                this._HaTaxas = value;
                // NaoHaTaxas is computed from HaTaxas and has no setter, so its change must be
                // raised here for bindings to the inverse flag to refresh.
                this.OnPropertyChanged(nameof(NaoHaTaxas));
                this.OnPropertyChanged(nameof(HaTaxas));
            }
        }

        public bool NaoHaTaxas => !HaTaxas;

        /// <summary>
        /// Price without fees, set by CalcularValor; zero is treated as the line being unavailable
        /// and raises an AppException.
        /// </summary>
        private double _Valor;
        public double Valor
        {
            get { return this._Valor; }
            set
            {
                if (this._Valor == value)
                {
                    return;
                }
                this._Valor = value;
                this.OnPropertyChanged(nameof(Valor));
            }
        }

        /// <summary>
        /// Valor plus the fee total from CalcularTaxas. SolicitarPedidoTicket sends ValorComTaxa
        /// minus Valor as the fee amount, and the card and PIX screens receive ValorComTaxa.
        /// </summary>
        private double _ValorComTaxa;
        public double ValorComTaxa
        {
            get { return this._ValorComTaxa; }
            set
            {
                if (this._ValorComTaxa == value)
                {
                    return;
                }
                this._ValorComTaxa = value;
                this.OnPropertyChanged(nameof(ValorComTaxa));
            }
        }


        private bool _HaFormaPagamento;
        public bool HaFormaPagamento
        {
            get { return this._HaFormaPagamento; }
            set
            {
                if (this._HaFormaPagamento == value)
                {
                    return;
                }
                this._HaFormaPagamento = value;
                this.OnPropertyChanged(nameof(HaFormaPagamento));
            }
        }
        
        private bool _isBarca;
        public bool IsBarca
        {
            get { return this._isBarca; }
            set
            {
                if (this._isBarca == value)
                {
                    return;
                }
                this._isBarca = value;
                this.OnPropertyChanged(nameof(IsBarca));
            }
        }

        /// <summary>
        /// Ticket validity in minutes, copied from the line in the constructor and shown inside
        /// TempoDeValidadeDescricao.
        /// </summary>
        private int _tempoValidade;
        public int tempoValidade
        {
            get { return this._tempoValidade; }
            set
            {
                if (this._tempoValidade == value)
                {
                    return;
                }
                this._tempoValidade = value;
                this.OnPropertyChanged(nameof(tempoValidade));
            }
        }


        private bool _haTextoInformativo;
        public bool HaTextoInformativo
        {
            get { return this._haTextoInformativo; }
            set
            {
                if (this._haTextoInformativo == value)
                {
                    return;
                }
                this._haTextoInformativo = value;
                this.OnPropertyChanged(nameof(HaTextoInformativo));
            }
        }

        private bool _haImagemInformativo;
        public bool HaImagemInformativo
        {
            get { return this._haImagemInformativo; }
            set
            {
                if (this._haImagemInformativo == value)
                {
                    return;
                }
                this._haImagemInformativo = value;
                this.OnPropertyChanged(nameof(HaImagemInformativo));
            }
        }


        /// <summary>
        /// True when the ticket template has text or an image; Inicializar derives it from the two
        /// flags above.
        /// </summary>
        private bool _haInfoAdicional;
        public bool HaInfoAdicional
        {
            get { return this._haInfoAdicional; }
            set
            {
                if (this._haInfoAdicional == value)
                {
                    return;
                }
                this._haInfoAdicional = value;
                this.OnPropertyChanged(nameof(HaInfoAdicional));
            }
        }


        /// <summary>
        /// Order returned by SolicitarPedidoTicket. The status change, polling and ticket
        /// generation that follow approval all read its PedidoID, so it must be set before
        /// OnPagamentoAprovado runs.
        /// </summary>
        private NovoPedidoTicketDTO _pedidoTicketAtual;
        private NovoPedidoTicketDTO _pedidoTicket
        {
            get { return this._pedidoTicketAtual; }
            set
            {
                if (object.Equals(this._pedidoTicketAtual, value))
                {
                    return;
                }
                this._pedidoTicketAtual = value;
                this.OnPropertyChanged(nameof(_pedidoTicket));
            }
        }

        public ComprarTicketViewModel(LinhaTarifaDTO linhaTarifa, bool barca)
        {
            Title = "Comprar Tickets";
            IsBarca = barca;
            // The services are resolved on a thread-pool task, and Wait blocks until it finishes.
            // This way the fields are set before the rest of the constructor and any command use
            // them.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _ticketServices = IoCContainer.Container.Resolve<ITicketServices>();
                _taxaServices = IoCContainer.Container.Resolve<ITaxaServices>();

            }).Wait();
           
            LinhaTarifa = linhaTarifa;
            Quantidade = 1;
            // For example, a line whose ticketExpirationMinutes is 45 yields a description that
            // ends in 45 minutos corridos após a geração.
            tempoValidade = linhaTarifa.line.ticketExpirationMinutes;
            TempoDeValidadeDescricao = $"Após o pagamento confirmado, o ticket será gerado automaticamente e o tempo de validade será de {tempoValidade.ToString()} minutos corridos após a geração.";
            // The limit text reads qtdeTicket from the logged-in user's ticket2d feature. It is
            // the same value the increment command enforces and CalcularValor receives.
            QuantidadeLimiteDescricao = string.Format("Quantidade maxima  de tickets: {0}", GlobalResources.Current.Usuario.funcionalidade.ticket2d.qtdeTicket);
        }

        //INICIALIZAÇÃO DA TELA
        public async Task Inicializar()
        {
            // Returns without reloading while another operation holds the busy flag.
            if (IsBusy) { return; }
            try
            {
                ShowLoading("Carregando...");
                Busy();

                // Order matters here. Payment methods load first so a single method is preselected
                // before CalcularTaxas reads its id, and CalcularValor runs before CalcularTaxas
                // because ValorComTaxa is built from Valor.
                CarregarFormaPagamento();
                await CalcularValor();
                await CalcularTaxas();

                // Template codes match case-insensitively, since both sides are lowered. With no
                // templates list or no match, both info flags keep their current values.
                var template = GlobalResources.Current.Usuario.templates?.FirstOrDefault(t => t.codigo.ToLower().Equals(TemplateEnum.TemplateTicket.Codigo.ToLower()));
                if (template != null)
                {
                    HaTextoInformativo = !(template.texto == null || string.IsNullOrEmpty(template.texto));
                    HaImagemInformativo = !(template.imagem == null || string.IsNullOrEmpty(template.imagem));
                }
                HaInfoAdicional = HaTextoInformativo || HaImagemInformativo;

                HideLoading();
                NotBusy();
            }
            catch (AppException exception)
            {
                // An AppException here, such as the unavailable-line error from CalcularValor,
                // shows its message and then pops this screen.
                HideLoading();
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", exception.Message, "OK");
                    await NavigationService.PopAsync();
                });
            }
        }

        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        // METODOS DE SUPORTE DA TELA
        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++

        private void CarregarFormaPagamento()
        {
            // Rebuilt from the user's ticket2d configuration on each call. With exactly one method
            // it is selected automatically; otherwise the user must choose before buying.
            FormasPagamento = new ObservableCollection<FormasPagamentoDTO>(GlobalResources.Current.Usuario.funcionalidade.ticket2d.formasPagamento);

            if (FormasPagamento.Count == 1)
            {
                FormaPagamento = FormasPagamento[0];
            }

            // False for an empty list, so the view can tell whether any payment choice exists.
            HaFormaPagamento = FormasPagamento != null && FormasPagamento.Count > 0;
        }

        public async Task CalcularValor()
        {
            try
            {
                // The service receives the line, the current quantity and the user's ticket limit,
                // and returns the total without fees.
                Valor = await _ticketServices.CalcularValorPedidoTicketSemTaxa(LinhaTarifa, Quantidade, GlobalResources.Current.Usuario.funcionalidade.ticket2d.qtdeTicket);
                if (Valor == 0)
                {
                    throw new AppException("Desculpe, esta linha não está disponível para compra no momento.");
                }
            }
            catch (Exception e)
            {
                // Rethrows the exception so the calling command's AppException handler can show
                // the message.
                throw e;
            }

        }

        private async Task CalcularTaxas()
        {
            try
            {
                // Set to true first, so NaoHaTaxas is false while the fees load; each branch below
                // then sets the final value.
                HaTaxas = true;
                // Zero stands for no selected payment method and is passed on as the payment id.
                int formaPagamentoId = FormaPagamento != null ? FormaPagamento.id : 0;

                // A line with its own Tarifa uses that rate and card type. Otherwise the first
                // entry of rates is used, and a zero rate there stops with an alert.
                if (LinhaTarifa.Tarifa != null)
                {
                    // The payment-specific fee query runs first. When it returns no detail lines,
                    // the generic fee query for the same quantity, rate and card type replaces it.
                    TaxaCalculadaDTO taxa = await _taxaServices.CalcularTaxaTicketPorPagamento(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, Quantidade, LinhaTarifa.Tarifa.rate, LinhaTarifa.Tarifa.cardType.id, formaPagamentoId);
                    if (taxa.detalhes.Count == 0)
                        taxa = await _taxaServices.CalcularTaxaTicket(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, Quantidade, LinhaTarifa.Tarifa.rate, LinhaTarifa.Tarifa.cardType.id);
                    Taxas = new ObservableCollection<DetalheTaxaDTO>(taxa.detalhes);

                    // Example: Valor 8.50 and valorTaxa 0.75 give ValorComTaxa 9.25, while a Valor
                    // of zero leaves ValorComTaxa at zero.
                    ValorComTaxa = Valor > 0 ? Valor + taxa.valorTaxa : 0;

                    if (string.IsNullOrEmpty(taxa.mensagem))
                    {
                        taxa.mensagem = "Não há taxas.";
                    }
                    // HaTaxas stays true only when the fee total is positive, so a zero fee shows
                    // the no-fee state.
                    HaTaxas = taxa != null && taxa.valorTaxa > 0;

                }
                else if (LinhaTarifa.rates[0].rate != 0)
                {
                    TaxaCalculadaDTO taxa = await _taxaServices.CalcularTaxaTicketPorPagamento(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, Quantidade, LinhaTarifa.rates[0].rate, LinhaTarifa.rates[0].cardType.id, formaPagamentoId);
                    if (taxa.detalhes.Count == 0)
                        taxa = await _taxaServices.CalcularTaxaTicket(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, Quantidade, LinhaTarifa.rates[0].rate, LinhaTarifa.rates[0].cardType.id);
                    Taxas = new ObservableCollection<DetalheTaxaDTO>(taxa.detalhes);

                    ValorComTaxa = Valor > 0 ? Valor + taxa.valorTaxa : 0;

                    if (string.IsNullOrEmpty(taxa.mensagem))
                    {
                        taxa.mensagem = "Não há taxas.";
                    }
                    HaTaxas = taxa != null && taxa.valorTaxa > 0;

                }
                else
                {
                    // In this branch Taxas and ValorComTaxa are not recalculated and keep their
                    // previous values.
                    await DisplayAlertAsync("Atenção!", "Não há um valor cadastrado para essa linha. Não é possível prosseguir.", "OK");
                    HaTaxas = false;
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private async Task<NovoPedidoTicketDTO> SolicitarPedidoTicket()
        {
            try
            {
                NovoPedidoTicketDTO salvarPedidoTicketResult = null;

                // The IsBarca path also sends tipoCartaoAvulsoId from the first ParametrosBarcas
                // entry. Both paths send Valor, the fee as ValorComTaxa minus Valor, and the
                // payment method converted from its id.
                if (IsBarca)
                {
                    var salvarPedidoTicketAvulsoResult = await _ticketServices.SolicitarPedidoTicketAvulso(
                        GlobalResources.Current.Usuario.funcionalidade.ticket2d.host, GlobalResources.Current.Praca.RawDescriptografado,
                        GlobalResources.Current.Usuario.usuarioId, LinhaTarifa, Quantidade, Valor, (ValorComTaxa - Valor), FormaPagamentoEnum.GetEnum(FormaPagamento.id), GlobalResources.Current.ParametrosBarcas.FirstOrDefault().tipoCartaoAvulsoId);
                    salvarPedidoTicketResult = salvarPedidoTicketAvulsoResult;
                }
                else
                {
                    var salvarPedidoTicketOnibusResult = await _ticketServices.SolicitarPedidoTicketOnibus(
                        GlobalResources.Current.Usuario.funcionalidade.ticket2d.host, GlobalResources.Current.Praca.RawDescriptografado,
                        GlobalResources.Current.Usuario.usuarioId, LinhaTarifa, Quantidade, Valor, (ValorComTaxa - Valor), FormaPagamentoEnum.GetEnum(FormaPagamento.id));
                    salvarPedidoTicketResult = salvarPedidoTicketOnibusResult;
                }

                // The order counts as created only when its PedidoID converts to a number above
                // zero. Otherwise null is returned and ExecuteComprarCommand shows its creation
                // error.
                if (Convert.ToUInt64(salvarPedidoTicketResult.PedidoID) > 0)
                {
                    if (IsBarca)
                    {
                        // For IsBarca the payment is registered directly on the order using Valor.
                        // No payment screen is pushed, and the order is returned when the call
                        // succeeds.
                        var pagamentoOk = await _ticketServices.AdicionarPagamentoPedido(
                                            GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                            GlobalResources.Current.Praca.RawDescriptografado,
                                            salvarPedidoTicketResult.PedidoID,
                                            FormaPagamento.id,
                                            Valor);

                        // A refused payment returns null, so ExecuteComprarCommand also shows its
                        // own creation-failure alert after this one.
                        if (!pagamentoOk)
                        {
                            await DisplayAlertAsync("Atenção", "Não foi possível aprovar o pagamento. Verifique os dados e tente novamente.");
                            return null;
                        }
                    }
                    else if (FormaPagamento.id == FormaPagamentoEnum.CartaoCredito.Codigo || FormaPagamento.id == FormaPagamentoEnum.CartaoDebito.Codigo)
                    {
                        // CartaoCredito and CartaoDebito open CartaoCreditoViewModel with the
                        // total including fees, and its approval and rejection events are wired to
                        // the handlers below. The push is queued on the main thread, so this
                        // method returns the order before the page appears.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var CartaoCreditoViewModel = new CartaoCreditoViewModel(
                                TipoPedidoEnum.Ticket,
                                IntegradorPagamentoEnum.GetEnum(FormaPagamento.integrador.id),
                                FormaPagamentoEnum.GetEnum(FormaPagamento.id),
                                salvarPedidoTicketResult.PedidoID, "",
                                ValorComTaxa, true, false, false);

                            CartaoCreditoViewModel.OnPagamentoAprovado += OnPagamentoAprovado;
                            CartaoCreditoViewModel.OnPagamentoNaoAprovado += OnPagamentoNaoAprovado;

                            await NavigationService.PushAsync(CartaoCreditoViewModel);
                            return;
                        });
                    }
                    else if (FormaPagamento.id == FormaPagamentoEnum.PIX.Codigo)
                    {
                        // PIX follows the same pattern with PixViewModel, which takes no
                        // integrator.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var PixViewModel = new PixViewModel(
                                TipoPedidoEnum.Ticket,
                                FormaPagamentoEnum.GetEnum(FormaPagamento.id),
                                salvarPedidoTicketResult.PedidoID, "",
                                ValorComTaxa, true, false, false);

                            PixViewModel.OnPagamentoAprovado += OnPagamentoAprovado;
                            PixViewModel.OnPagamentoNaoAprovado += OnPagamentoNaoAprovado;

                            await NavigationService.PushAsync(PixViewModel);
                            return;
                        });
                    }
                    else
                    {
                        // Any other method only shows a not-available alert, but the order has
                        // already been created and is still returned.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlertAsync("Atenção!", "Pagamento por " + FormaPagamento.descricao + " ainda não está disponível.", "OK");
                            return;
                        });
                    }
                    return salvarPedidoTicketResult;
                }

                return null;

            }
            catch (Exception e)
            {
                throw e;
            }
        }


        private async Task<bool> ProcessarPagamentoPedido()
        {
            try
            {
                // With i running from 1 while it is below 6, approval is checked five times, with
                // a 10-second wait after each failed check. A payment never seen as approved
                // therefore takes about 50 seconds before false is returned.
                var maxTentativas = 6;
                for (var i = 1; i < maxTentativas; i++)
                {
                    //Consulta se foi aprovado o pagamento
                    var foiAprovado = await ConferirPagamentoAprovado();
                    if (!foiAprovado)
                    {
                        await Task.Delay(10000);
                    }
                    else return true;
                }
                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private async Task<bool> ConferirPagamentoAprovado()
        {
            try
            {
                // Fetches the user's orders whose status is AguardandoAtendimento or Atendido;
                // finding the current order among them is taken as approved payment.
                var pedidos = await _ticketServices.ConsultarPedidosTicketsOnibus(
                                    GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                    GlobalResources.Current.Praca.RawDescriptografado,
                                    GlobalResources.Current.Usuario.usuarioId,
                                    false,
                                    StatusPedidoTicketEnum.AguardandoAtendimento,
                                    StatusPedidoTicketEnum.Atendido);

                // Matches by id against _pedidoTicket.PedidoID, so this works only after
                // ExecuteComprarCommand has stored the order.
                var pedido = pedidos.FirstOrDefault(p => p.id.Equals(_pedidoTicket.PedidoID));
                return pedido != null;
            }
            catch (AppException ex)
            {
                throw ex;
            }
        }

        private async Task GerarTicketsPedido()
        {
            try
            {
                // Asks the service to generate the tickets for the paid order, then hands them to
                // SalvarTicketsPedido under the same order id.
                var tickets = await _ticketServices.GerarTicketsPedido(
                                        GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                        GlobalResources.Current.Praca.RawDescriptografado,
                                        _pedidoTicket.PedidoID);

                var ticket1 = tickets.FirstOrDefault();

                // A first ticket without a frame ends the method quietly, with no alert and
                // nothing saved. An empty result leaves ticket1 null, so reading frame throws and
                // the catch below handles it.
                if (ticket1.frame == null)
                    return;

                DateTime data = ticket1.expirationDate;
                // Formats the expiry as day/month/year with 24-hour hours and minutes for the
                // success message.
                var dataTicket = string.Format("{0:dd/MM/yyyy HH:mm}", data);

                ShowLoading("Carregando...");
                DisplaySuccessAlert("Atenção", $"Pedido gerado com sucesso. A validade do ticket é até {dataTicket}");
                await _ticketServices.SalvarTicketsPedido(_pedidoTicket.PedidoID, tickets.ToList());
            }
            catch (Exception)
            {

                // Reaching this point means the payment was already approved, so the message
                // points the user to Meus tickets instead of reporting an error.
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atencao", "O pagamento do ticket foi concluido, acompanhe o status do pedido pelo menu Meus tickets.", "OK");
                    return;
                });
            }
        }

        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        // COMANDOS DA TELA
        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++

        #region [COMANDOS DA TELA]

        private ICommand _decrementoCommand;
        /// <summary>
        /// Commands are created once on first access and cached in their backing fields, so
        /// bindings always get the same instance.
        /// </summary>
        public ICommand DecrementoCommand => this._decrementoCommand ?? (this._decrementoCommand = new Command(async () => { await ExecuteDecrementoCommand(); }));

        public virtual async Task ExecuteDecrementoCommand()
        {
            if (IsBusy) { return; }

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // The quantity never drops below 1; at 1 the command only shows and hides the
                // loading indicator.
                if (Quantidade > 1)
                {
                    Quantidade -= 1;
                    await CalcularValor();
                    await CalcularTaxas();
                }

                HideLoading();
                NotBusy();
            }
            catch (AppException exception)
            {
                HideLoading();
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", exception.Message, "OK");
                });
            }
        }



        private ICommand _alterarPagamento;
        /// <summary>
        /// Reruns price and fee calculation for the currently selected FormaPagamento, whose id
        /// changes the fee query in CalcularTaxas.
        /// </summary>
        public ICommand AlterarPagamento => this._alterarPagamento ?? (this._alterarPagamento = new Command(async () => { await ExecuteAlterarPagamentoCommand(); }));

        public virtual async Task ExecuteAlterarPagamentoCommand()
        {
            if (IsBusy) { return; }

            try
            {
                ShowLoading("Carregando...");
                Busy();

                await CalcularValor();
                await CalcularTaxas();

                HideLoading();
                NotBusy();
            }
            catch (AppException exception)
            {
                HideLoading();
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", exception.Message, "OK");
                });
            }
        }



        private ICommand _incrementoCommand;
        public ICommand IncrementoCommand => this._incrementoCommand ?? (this._incrementoCommand = new Command(async () => { await ExecuteIncrementoCommand(); }));

        public virtual async Task ExecuteIncrementoCommand()
        {
            if (IsBusy) { return; }

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // Example: with qtdeTicket 4 and Quantidade 3, the quantity becomes 4 and prices
                // are recomputed; another tap leaves it at 4.
                if (Quantidade < GlobalResources.Current.Usuario.funcionalidade.ticket2d.qtdeTicket)
                {
                    Quantidade += 1;
                    await CalcularValor();
                    await CalcularTaxas();
                }

                HideLoading();
                NotBusy();
            }
            catch (AppException exception)
            {
                HideLoading();
                NotBusy();


                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", exception.Message, "OK");
                });
            }
        }


        private ICommand _cancelarCommand;
        public ICommand CancelarCommand => this._cancelarCommand ?? (this._cancelarCommand = new Command(async () => { await ExecuteCancelarCommand(); }));

        public virtual async Task ExecuteCancelarCommand()
        {
            if (IsBusy) { return; }

            try
            {
                Busy();
                // The pop is only queued on the main thread, so NotBusy runs before the page has
                // actually closed.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.PopAsync();
                });
                NotBusy();
            }
            catch (AppException exception)
            {
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", exception.Message, "OK");
                });
            }
        }



        private ICommand _comprarCommand;
        public ICommand ComprarCommand => this._comprarCommand ?? (this._comprarCommand = new Command(async () => { await ExecuteComprarCommand(); }));

        public virtual async Task ExecuteComprarCommand()
        {
            if (IsBusy) { return; }

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // No order is requested until a payment method is selected.
                if (FormaPagamento == null)
                {
                    throw new DomainValidationException("Selecione uma forma de pagamento.");
                }

                // Stored so that the approval handler, polling and ticket generation can find the
                // order. For card and PIX the payment page is still queued when this returns, so
                // the busy flag clears before that page appears.
                _pedidoTicket = await SolicitarPedidoTicket();
                if (_pedidoTicket == null)
                {
                    DisplayErrorAlert("Atenção!", "Não foi possível criar o pedido. Tente novamente.");
                }

                HideLoading();
                NotBusy();
            }
            catch (AppException exception)
            {
                HideLoading();
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", exception.Message, "OK");
                });
            }
        }


        /// <summary>
        /// Raised by the card or PIX screen on approval. For IsBarca the order status is first
        /// changed to awaiting service; then approval is polled, tickets are generated once it is
        /// confirmed, and the screen switches to the ticket list either way.
        /// </summary>
        private async void OnPagamentoAprovado(object sender, EventArgs e)
        {
            try
            {
                if (IsBarca)
                {
                    ShowLoading("Carregando...");
                    var confirmPedido = await _ticketServices.AlterarStatusPedidoAguardandoAtendimento(
                                                                GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                        GlobalResources.Current.Praca.RawDescriptografado,
                        _pedidoTicket.PedidoID);

                    HideLoading();
                    // A null status result stops here, with no polling and no navigation away.
                    if (confirmPedido == null)
                    {
                        DisplayErrorAlert("Atenção", "O pedido foi feito com sucesso, mas não foi possível alterar o status.");
                        return;
                    }

                }

                ShowLoading("Confirmando o pagamento do pedido...");

                //Processa o pagamento do pedido de acordo com o status do pedido
                var pagamentoAprovado = await ProcessarPagamentoPedido();
                HideLoading();
                // If the order is not confirmed within the polling window, the handler only warns
                // and still navigates to the ticket list below.
                if (!pagamentoAprovado)
                {
                    DisplayWarningAlert("Atenção", "O seu pedido foi realizado, mas o pagamento ainda não foi aprovado.\nAguarde a aprovação do pagamento.");
                }
                else
                {
                    ShowLoading("Gerando Tickets...");
                    await GerarTicketsPedido();
                    HideLoading();
                }

                // Replaces the detail page with the ticket list for the same IsBarca mode, on the
                // main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SwitchDetailPage(new MeusTicketsViewModel(IsBarca));
                });
            }
            catch (AppException ex)
            {
                // An AppException during confirmation still takes the user to the ticket list
                // after the error alert.
                HideLoading();
                DisplayErrorAlert("Atenção", ex.Message);

                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SwitchDetailPage(new MeusTicketsViewModel(IsBarca));
                });
            }

        }

        /// <summary>
        /// Rejection only shows an alert; no order or screen state is changed here.
        /// </summary>
        private void OnPagamentoNaoAprovado(object sender, EventArgs e)
        {
            DisplayErrorAlert("Atenção!", "Não foi possível confirmar o pagamento, verifique os dados e tente novamente.");
        }

        #endregion [COMANDOS DA TELA]

    }
}
