/*
 * Runs the summary and checkout screen for a vehicle ticket order, both for a new purchase and for
 * rescheduling an existing order. A caller first fills the bound properties with
 * ParametrizarCompra or ParametrizarReagendamento, then calls Inicializar, which loads the payment
 * options and, when rescheduling, builds the cart. FinalizarCommand validates the form, requires
 * the terms to be accepted and then takes one of three paths. A new purchase creates the order,
 * registers its payment and opens the card screen, whose approval event later updates the order
 * status, polls for approval and generates tickets. A first reschedule goes straight to the
 * service; a repeated one is paid through the card screen before the reschedule call is made.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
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
    /// Two groups of inputs share this instance: purchase data passed to ParametrizarCompra and
    /// reschedule data passed to ParametrizarReagendamento. Reagendamento decides which group
    /// Inicializar, ValidarFormulario and ExecuteFinalizarCommand read.
    /// </summary>
    public class ResumoHoraMarcadaVeiculoViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// The three service references are assigned by the background task started in the
        /// constructor, not during construction itself.
        /// </summary>
        protected ITicketServices _ticketServices;
        protected ICadastrosOperacionaisService _cadastrosOperacionaisService;
        private IPagamentoServices _pagamentoServices;

        private string _tituloResumo;
        private DateTime _dataHoraViagem;
        private ViagemDTO _viagem;
        private VeiculoPlacaDTO _veiculo;
        private LinhaTarifaDTO _trecho;

        /// <summary>
        /// In purchase mode both tariffs come from the caller. In a repeated reschedule,
        /// CalcularTarifasReagendamento looks them up again for the new trip date.
        /// </summary>
        private TarifaBarcasDTO _tarifaVeiculo, _tarifaPassageiro;
        /// <summary>
        /// Filled from the logged-in user's ticket2d settings by CarregarFormasPagamento;
        /// FormaPagamento holds the user's choice from this list.
        /// </summary>
        private ObservableCollection<FormasPagamentoDTO> _formasPagamento;
        private FormasPagamentoDTO _formaPagamento;
        private bool _haFormaPagamento;
        /// <summary>
        /// Its Itens, ValorCompra, ValorTaxa and ValorTotal feed the order, payment and card-screen
        /// calls. A purchase supplies it through ParametrizarCompra; a reschedule builds it in
        /// Inicializar.
        /// </summary>
        private CarrinhoCompraBarcasDTO _carrinhoCompra;

        /// <summary>
        /// Only TermosUsoVM_OnSelected sets this, and ExecuteFinalizarCommand will not submit
        /// anything while it is false.
        /// </summary>
        private bool _termosUso;
        /// <summary>
        /// Holds the order returned by SolicitarPedidoTicket. OnPagamentoTicketAprovado and
        /// GerarTicketsPedido read its PedidoID, so they depend on Finalizar having stored it
        /// first.
        /// </summary>
        private NovoPedidoTicketDTO _pedidoTicketValue;
        /// <summary>
        /// Set to true only by ParametrizarReagendamento; its default of false means purchase mode.
        /// </summary>
        private bool _reagendamento;
        /// <summary>
        /// The order being rescheduled. Its Reagendado and ReagendadoNovamente flags select the
        /// reschedule path in both Inicializar and ExecuteFinalizarCommand.
        /// </summary>
        private PedidoTicketBarcasDTO _pedidoReagendamentoValue;
        private ItensPedidoTicketVeiculoDTO _itensPedidoReagendamentoValue;
        /// <summary>
        /// The reschedule fee product. CarregarProdutoReagendamento loads it, and the cart for a
        /// repeated reschedule includes it.
        /// </summary>
        private ProdutoBarcasDTO _produtoBarcasReagendamento;
        /// <summary>
        /// Controls more than the display: ValidarFormulario checks the payment choice only while
        /// this is true.
        /// </summary>
        private bool _exibirFormaPagamento;
        /// <summary>
        /// Each bound property below returns early when the new value equals the current one, so
        /// assigning the same value again raises no PropertyChanged. The title uses ordinal string
        /// comparison.
        /// </summary>
        public string TituloResumo
        {
            get => _tituloResumo;
            set
            {
                if (string.Equals(_tituloResumo, value, StringComparison.Ordinal))
                    return;

                _tituloResumo = value;
                OnPropertyChanged(nameof(TituloResumo));
            }
        }
        
        public DateTime DataHoraViagem
        {
            get => _dataHoraViagem;
            set
            {
                if (_dataHoraViagem.Equals(value))
                    return;

                _dataHoraViagem = value;
                OnPropertyChanged(nameof(DataHoraViagem));
            }
        }
        public ViagemDTO Viagem
        {
            get => _viagem;
            set
            {
                if (Equals(_viagem, value))
                    return;

                _viagem = value;
                OnPropertyChanged(nameof(Viagem));
            }
        }

        public VeiculoPlacaDTO Veiculo
        {
            get => _veiculo;
            set
            {
                if (Equals(_veiculo, value))
                    return;

                _veiculo = value;
                OnPropertyChanged(nameof(Veiculo));
            }
        }
        
        public LinhaTarifaDTO Trecho
        {
            get => _trecho;
            set
            {
                if (Equals(_trecho, value))
                    return;

                _trecho = value;
                OnPropertyChanged(nameof(Trecho));
            }
        }
        
        public TarifaBarcasDTO TarifaVeiculo
        {
            get => _tarifaVeiculo;
            set
            {
                if (Equals(_tarifaVeiculo, value))
                    return;

                _tarifaVeiculo = value;
                OnPropertyChanged(nameof(TarifaVeiculo));
            }
        }
        public TarifaBarcasDTO TarifaPassageiro
        {
            get => _tarifaPassageiro;
            set
            {
                if (Equals(_tarifaPassageiro, value))
                    return;

                _tarifaPassageiro = value;
                OnPropertyChanged(nameof(TarifaPassageiro));
            }
        }

        public ObservableCollection<FormasPagamentoDTO> FormasPagamento
        {
            get => _formasPagamento;
            set
            {
                if (Equals(_formasPagamento, value))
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
                if (Equals(_formaPagamento, value))
                    return;

                _formaPagamento = value;
                OnPropertyChanged(nameof(FormaPagamento));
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
        public CarrinhoCompraBarcasDTO CarrinhoCompra
        {
            get => _carrinhoCompra;
            set
            {
                if (Equals(_carrinhoCompra, value))
                    return;

                _carrinhoCompra = value;
                OnPropertyChanged(nameof(CarrinhoCompra));
            }
        }
        public bool TermosUso
        {
            get => _termosUso;
            set
            {
                if (_termosUso == value)
                    return;

                _termosUso = value;
                OnPropertyChanged(nameof(TermosUso));
            }
        }

        private NovoPedidoTicketDTO _pedidoTicket
        {
            get => _pedidoTicketValue;
            set
            {
                if (Equals(_pedidoTicketValue, value))
                    return;
                _pedidoTicketValue = value;
                OnPropertyChanged(nameof(_pedidoTicket));
            }
        }
        public bool Reagendamento
        {
            get => _reagendamento;
            set
            {
                if (_reagendamento == value)
                    return;

                _reagendamento = value;
                OnPropertyChanged(nameof(Reagendamento));
            }
        }
        private PedidoTicketBarcasDTO _pedidoReagendamento
        {
            get => _pedidoReagendamentoValue;
            set
            {
                if (Equals(_pedidoReagendamentoValue, value))
                    return;
                _pedidoReagendamentoValue = value;
                OnPropertyChanged(nameof(_pedidoReagendamento));
            }
        }

        private ItensPedidoTicketVeiculoDTO _itensPedidoReagendamento
        {
            get => _itensPedidoReagendamentoValue;
            set
            {
                if (Equals(_itensPedidoReagendamentoValue, value))
                    return;
                _itensPedidoReagendamentoValue = value;
                OnPropertyChanged(nameof(_itensPedidoReagendamento));
            }
        }

        private ProdutoBarcasDTO ProdutoBarcasReagendamento
        {
            get => _produtoBarcasReagendamento;
            set
            {
                if (Equals(_produtoBarcasReagendamento, value))
                    return;
                _produtoBarcasReagendamento = value;
                OnPropertyChanged(nameof(ProdutoBarcasReagendamento));
            }
        }
        public bool ExibirFormaPagamento
        {
            get => _exibirFormaPagamento;
            set
            {
                if (_exibirFormaPagamento == value)
                    return;

                _exibirFormaPagamento = value;
                OnPropertyChanged(nameof(ExibirFormaPagamento));
            }
        }

        /// <summary>
        /// The services are resolved inside Task.Run and the constructor does not wait for it, so
        /// the fields are filled asynchronously after the object is returned.
        /// </summary>
        public ResumoHoraMarcadaVeiculoViewModel()
        {
            Task.Run(()=> 
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _ticketServices = IoCContainer.Container.Resolve<ITicketServices>();
                _cadastrosOperacionaisService = IoCContainer.Container.Resolve<ICadastrosOperacionaisService>();
                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
            });
        }

        public void ParametrizarCompra(DateTime dataHoraViagem, ViagemDTO viagem, VeiculoPlacaDTO veiculo, LinhaTarifaDTO trecho, TarifaBarcasDTO tarifaVeiculo, TarifaBarcasDTO tarifaPassageiro, CarrinhoCompraBarcasDTO carrinhoCompra)
        {
            // The titles distinguish this screen from the reschedule variant, which sets its own
            // pair in ParametrizarReagendamento.
            Title = "Hora Marcada Veículo";
            TituloResumo = "RESUMO DA COMPRA";

            Viagem = viagem;
            Veiculo = veiculo;
            TarifaVeiculo = tarifaVeiculo;
            TarifaPassageiro = tarifaPassageiro;
            DataHoraViagem = dataHoraViagem;
            Trecho = trecho;
            CarrinhoCompra = carrinhoCompra;
            // A purchase always shows the payment choice, so ValidarFormulario always checks it in
            // this mode.
            ExibirFormaPagamento = true;
            // NavigationService is resolved again on a background task, in the same way as in the
            // constructor.
            Task.Run(()=> 
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            });
        }

        public void ParametrizarReagendamento(DateTime dataHoraViagem, PedidoTicketBarcasDTO pedido, ItensPedidoTicketVeiculoDTO itensPedido, ViagemDTO viagem, LinhaTarifaDTO trecho)
        {
            Title = "Reagendar Ticket";
            TituloResumo = "RESUMO DO REAGENDAMENTO";
            Reagendamento = true;
            
            // The order and its items are kept privately; later steps read the order's flags,
            // vehicle and items rather than a caller-supplied cart.
            _pedidoReagendamento = pedido;
            _itensPedidoReagendamento = itensPedido;
            Viagem = viagem;
            // A reschedule receives no VeiculoPlacaDTO, so one is rebuilt from the order's
            // vehicle. modelId is read through .Value, so the order must carry a model id here.
            Veiculo = new VeiculoPlacaDTO()
            { 
                PedId = pedido.id,
                Veiculo = new VeiculoDTO()
                { 
                    Id = pedido.vehicle.id,
                    Plate = pedido.vehicle.plate,
                    BrandId = pedido.vehicle.brandId,
                    ModelId = pedido.vehicle.modelId.Value
                }
            };
            DataHoraViagem = dataHoraViagem;
            Trecho = trecho;
            // Payment is shown only for a repeated reschedule. Example: Reagendado true and
            // ReagendadoNovamente false gives true; Reagendado false gives false, so a first
            // reschedule asks for no payment.
            ExibirFormaPagamento = Reagendamento && _pedidoReagendamento.Reagendado && !_pedidoReagendamento.ReagendadoNovamente;
            Task.Run(()=> 
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            });
        }

        public async Task Inicializar()
        {
            // Returns at once while another operation holds the busy flag, so overlapping calls do
            // nothing.
            if (IsBusy) return;
            try
            {
                ShowLoading("Carregando...");
                Busy();

                // Payment options load in both modes; in purchase mode this is the only loading
                // step, because the cart already came from ParametrizarCompra.
                CarregarFormasPagamento();

                // When neither flag is set, the cart is built from the existing order. When
                // Reagendado is set, whatever ReagendadoNovamente holds, the fee product and new
                // tariffs are loaded first. When only ReagendadoNovamente is set, nothing further
                // is loaded.
                if (Reagendamento)
                {
                    if (!_pedidoReagendamento.Reagendado && !_pedidoReagendamento.ReagendadoNovamente)
                    {
                        CarregarCarrinhoComprasPrimeiroReagendamento();
                    }
                    else if (_pedidoReagendamento.Reagendado)
                    {
                        // The order of these calls matters: the cart built last reads
                        // ProdutoBarcasReagendamento, TarifaVeiculo and TarifaPassageiro, which
                        // the two awaited calls assign.
                        await CarregarProdutoReagendamento();
                        await CalcularTarifasReagendamento();
                        CarregarCarrinhoComprasSegundoReagendamento();
                    }
                }

                HideLoading();
                NotBusy();
                // SetHasRecords runs only on the success path, after loading has finished.
                SetHasRecords();
            }
            catch (AppException ex)
            {
                // An AppException closes the loading state, shows its message and then pops the
                // page, so the user is not left on a half-loaded summary. Other exception types
                // are not caught here.
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await NavigationService.PopAsync();
                });
            }
        }

        private void CarregarFormasPagamento()
        {
            // Copies the payment options from the logged-in user's ticket2d feature into a new
            // observable list for binding.
            FormasPagamento = new ObservableCollection<FormasPagamentoDTO>(GlobalResources.Current.Usuario.funcionalidade.ticket2d.formasPagamento);
            // When exactly one option exists it is preselected, so the user does not have to pick
            // it.
            if (FormasPagamento.Count == 1)
                FormaPagamento = FormasPagamento[0];
            // For example, an empty list leaves HaFormaPagamento false and FormaPagamento unset.
            HaFormaPagamento = !(FormasPagamento is null) && FormasPagamento.Count > 0;
        }

        private async Task CarregarProdutoReagendamento()
        {
            try 
            { 
                // Loads the reschedule fee product by its enum entry, using the global operational
                // parameters.
                ProdutoBarcasReagendamento = await _cadastrosOperacionaisService.ObterProduto(GlobalResources.Current.ParametrosCas, ProdutoBarcasEnum.ReagendamentoHMVeiculo);
            }
            catch(Exception ex) 
            { 
                // The catch rethrows, so any failure reaches Inicializar's handler.
                throw ex; 
            }
        }

        private async Task CalcularTarifasReagendamento()
        {
            try
            {
                // The vehicle tariff uses the card type of the order's first item, so the order
                // needs at least one item, since First fails on an empty sequence. Trecho and
                // DataHoraViagem must already be set by ParametrizarReagendamento.
                var result = await _cadastrosOperacionaisService.ObterTarifasBarcas(GlobalResources.Current.ParametrosCas, Trecho.line.id, _pedidoReagendamento.items.First().cardType.id, DataHoraViagem);
                // FirstOrDefault leaves the tariff null when the service returns no rows.
                TarifaVeiculo = result.FirstOrDefault();

                // The passenger tariff uses the card type configured as tipoCartaoHoraMarcadaId on
                // the first ParametrosBarcas entry, for the same line and date.
                result = await _cadastrosOperacionaisService.ObterTarifasBarcas(GlobalResources.Current.ParametrosCas, Trecho.line.id, GlobalResources.Current.ParametrosBarcas.FirstOrDefault().tipoCartaoHoraMarcadaId, DataHoraViagem);
                TarifaPassageiro = result.FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void CarregarCarrinhoComprasPrimeiroReagendamento()
        {
            try
            {
                // A first reschedule builds its cart from the existing order and items, passing
                // true as the service's final flag. No tariffs or fee product are loaded on this
                // path.
                CarrinhoCompra = _ticketServices.MontarCarrinhoPedidoHoraMarcadaVeiculo(_pedidoReagendamento, _itensPedidoReagendamento, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void CarregarCarrinhoComprasSegundoReagendamento()
        {
            try
            {
                // Model and brand descriptors are rebuilt from the order's vehicle; as in
                // ParametrizarReagendamento, modelId must hold a value.
                var modelo = new ModeloVeiculoDTO() { id = _pedidoReagendamento.vehicle.modelId.Value, descricao = _pedidoReagendamento.vehicle.desModelo };
                var marca = new MarcaVeiculoDTO() { id = _pedidoReagendamento.vehicle.brandId, descricao = _pedidoReagendamento.vehicle.desMarca };
                // The passenger count is the size of the items' Passageiros list; for example, two
                // passengers send 2 along with both tariffs and the fee product.
                CarrinhoCompra = _ticketServices.CalcularCarrinhoComprasHoraMarcada(modelo, marca, _itensPedidoReagendamento.Passageiros.Count, TarifaVeiculo, TarifaPassageiro, ProdutoBarcasReagendamento);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private bool ValidarFormulario()
        {
            // Every check applies only while ExibirFormaPagamento is true, so a first reschedule
            // passes unchecked. The null check comes first so that the later checks can read
            // FormaPagamento.
            if (ExibirFormaPagamento && FormaPagamento == null)
                throw new DomainValidationException("Selecione a forma de pagamento");

            // Only credit and debit card options pass; any other option is rejected by its
            // description.
            if (ExibirFormaPagamento && FormaPagamento.id != FormaPagamentoEnum.CartaoCredito.Codigo && FormaPagamento.id != FormaPagamentoEnum.CartaoDebito.Codigo)
                throw new DomainValidationException("Pagamento por " + FormaPagamento.descricao + " ainda não está disponível.");

            // An integrador is required because the card screen is built from
            // FormaPagamento.integrador.id.
            if (ExibirFormaPagamento && FormaPagamento.integrador == null)
                throw new DomainValidationException("Pagamento por " + FormaPagamento.descricao + " está indisponível no momento.");

            // Failures are reported by throwing DomainValidationException, so this method never
            // returns false.
            return true;
        }

        /// <summary>
        /// The command is created on first access and cached in the backing field below, and so are
        /// VoltarCommand and FinalizarCommand.
        /// </summary>
        public ICommand TermosUsoCommand => _termosUsoCommand ?? (_termosUsoCommand = new Command(async () => await ExecuteTermosUsoCommand()));
        private ICommand _termosUsoCommand;
        public virtual async Task ExecuteTermosUsoCommand()
        {
            if (IsBusy) return;
            try
            {
                ShowLoading("Carregando...");
                Busy();

                // A new popup view model is created and subscribed each time, so the selection
                // handler runs for that popup only.
                var termosUsoVM = new TermosBarcasViewModel();
                termosUsoVM.OnSelected += TermosUsoVM_OnSelected;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The push is queued on the main thread and not awaited, so the loading state
                    // is cleared right after queuing.
                    await NavigationService.PushPopupAsync(termosUsoVM);
                });

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                // The finally block repeats HideLoading and NotBusy, so the busy flag is cleared
                // on every path, including the catch.
                HideLoading();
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

        private void TermosUsoVM_OnSelected(object sender, object selectedItem)
        {
            // The popup reports its choice as an object, which must be a boxed bool for this cast;
            // the popup is then closed on the main thread.
            TermosUso = (bool)selectedItem;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PopPopupAsync();
            });
        }

        private async Task<NovoPedidoTicketDTO> SolicitarPedidoTicket()
        {
            try
            {
                // The quantity is the sum of the cart item quantities; for example, items of 1 and
                // 3 send 4. tipoCartaoHoraMarcadaId from the first ParametrosBarcas entry is
                // passed twice, and FormaPagamento must already be validated.
                NovoPedidoTicketDTO salvarPedidoTicketResult = await _ticketServices.SolicitarPedidoTicketHoraMarcada(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host, GlobalResources.Current.Praca.RawDescriptografado, GlobalResources.Current.Usuario.usuarioId,
                                                                                                                        Trecho, Viagem, Veiculo, TarifaVeiculo, TarifaPassageiro, GlobalResources.Current.ParametrosBarcas.FirstOrDefault().tipoCartaoHoraMarcadaId,
                                                                                                                        CarrinhoCompra.Itens.Sum(i => i.Quantidade), CarrinhoCompra.ValorCompra, CarrinhoCompra.ValorTaxa,
                                                                                                                        FormaPagamentoEnum.GetEnum(FormaPagamento.id), GlobalResources.Current.ParametrosBarcas.FirstOrDefault().tipoCartaoHoraMarcadaId);

                // PedidoID is converted with Convert.ToUInt64, so it must parse as a non-negative
                // integer; a value of zero is treated as no order having been created.
                if (salvarPedidoTicketResult != null && Convert.ToUInt64(salvarPedidoTicketResult.PedidoID) > 0)
                {
                    // The payment is registered against the new order for ValorCompra before the
                    // card screen opens.
                    var resultPagamento = await _ticketServices.AdicionarPagamentoPedido(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host, GlobalResources.Current.Praca.RawDescriptografado,
                                                                                          salvarPedidoTicketResult.PedidoID, FormaPagamento.id, CarrinhoCompra.ValorCompra);
                    // Returning null here also makes ExecuteFinalizarCommand show its own
                    // order-creation error after this alert.
                    if (!resultPagamento)
                    {
                        await DisplayAlertAsync("Atenção", "Não foi possível aprovar o pagamento. Verifique os dados e tente novamente.");
                        return null;
                    }

                    // For card payments, the card screen is built on the main thread for the new
                    // order and ValorTotal. Its approval and failure events are wired to the
                    // purchase handlers below.
                    if (FormaPagamento.id == FormaPagamentoEnum.CartaoCredito.Codigo || FormaPagamento.id == FormaPagamentoEnum.CartaoDebito.Codigo)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var cartaoCreditoVM = new CartaoCreditoViewModel(TipoPedidoEnum.Ticket,
                                IntegradorPagamentoEnum.GetEnum(FormaPagamento.integrador.id),
                                FormaPagamentoEnum.GetEnum(FormaPagamento.id),
                                salvarPedidoTicketResult.PedidoID,
                                string.Empty,
                                CarrinhoCompra.ValorTotal,
                                false,
                                true,
                                false);

                            cartaoCreditoVM.OnPagamentoAprovado += OnPagamentoTicketAprovado;
                            cartaoCreditoVM.OnPagamentoNaoAprovado += OnPagamentoTicketNaoAprovado;
                            await NavigationService.PushAsync(cartaoCreditoVM);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlertAsync("Atenção!", "Pagamento por " + FormaPagamento.descricao + " ainda não está disponível.", "OK");
                        });
                    }

                    // The order is returned while card payment is still pending; the purchase
                    // completes later in OnPagamentoTicketAprovado.
                    return salvarPedidoTicketResult;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task ReagendarPedidoTicket()
        {
            try
            {
                // A first reschedule needs no payment: the service moves the existing order to the
                // new trip directly.
                bool resultReagendar = await _ticketServices.ReagendarPedidoTicket(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                                                                     GlobalResources.Current.Praca.RawDescriptografado,
                                                                                     GlobalResources.Current.Usuario.usuarioId,
                                                                                     _pedidoReagendamento, Viagem);
                if (resultReagendar)
                {
                    // On success the user is sent to the ticket list; on failure an error is shown
                    // and the screen stays open.
                    DisplaySuccessAlert("Sucesso", "O seu pedido foi reagendando com sucesso.");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        NavigationService.SwitchDetailPage(new MeusTicketsViewModel(true));
                    });
                }
                else
                {
                    DisplayErrorAlert("Atenção!", "Não foi possível reagendar o pedido. Tente novamente.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ReagendarNovamentePedidoTicket()
        {
            try
            {
                // A repeated reschedule pays through the card screen against the existing order
                // id, passing "-R" and true as the last flag, where a purchase passes an empty
                // string and false.
                if (FormaPagamento.id == FormaPagamentoEnum.CartaoCredito.Codigo || FormaPagamento.id == FormaPagamentoEnum.CartaoDebito.Codigo)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var cartaoCreditoVM = new CartaoCreditoViewModel(TipoPedidoEnum.Ticket,
                                IntegradorPagamentoEnum.GetEnum(FormaPagamento.integrador.id),
                                FormaPagamentoEnum.GetEnum(FormaPagamento.id),
                                _pedidoReagendamento.id,
                                "-R",
                                CarrinhoCompra.ValorTotal,
                                false,
                                true,
                                true);

                        // Approval runs the reschedule sequence in
                        // OnPagamentoReagendamentoTicketAprovado.
                        cartaoCreditoVM.OnPagamentoAprovado += OnPagamentoReagendamentoTicketAprovado;
                        cartaoCreditoVM.OnPagamentoNaoAprovado += OnPagamentoReagendamentoTicketNaoAprovado;
                        await NavigationService.PushAsync(cartaoCreditoVM);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlertAsync("Atenção!", "Pagamento por " + FormaPagamento.descricao + " ainda não está disponível.", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task<bool> ProcessarPagamentoPedido()
        {
            try
            {
                // With tentativas starting at 1, the check runs at most five times. Each failure
                // is followed by a 10-second wait, so a run of failures takes about 50 seconds
                // before false is returned.
                var maxTentativas = 6;
                var tentativas = 1;

                do
                {
                    var result = await ConferirPagamentoAprovado();
                    if (result)
                        return true;
                    else
                        await Task.Delay(10000);
                    tentativas++;
                }
                while (tentativas < maxTentativas);

                return false;
            }
            catch (Exception)
            {
                // An exception from a check ends the polling and returns false instead of
                // propagating.
                return false;
            }
        }

        private async Task<bool> ConferirPagamentoAprovado()
        {
            try
            {
                // Queries the user's orders in either the AguardandoAtendimento or Atendido
                // status. The result is true when the query yields any order at all, since no
                // order id is passed.
                var pedidoAguardando = (await _ticketServices.ConsultarPedidosTicketsOnibus(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                                                        GlobalResources.Current.Praca.RawDescriptografado,
                                                                        GlobalResources.Current.Usuario.usuarioId,
                                                                        false,
                                                                        StatusPedidoTicketEnum.AguardandoAtendimento,
                                                                        StatusPedidoTicketEnum.Atendido)).FirstOrDefault();
                return pedidoAguardando != null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task GerarTicketsPedido()
        {
            try
            {
                // Generates tickets for the stored PedidoID and hands them to SalvarTicketsPedido,
                // so _pedidoTicket must have been set by ExecuteFinalizarCommand.
                var tickets = await _ticketServices.GerarTicketsPedido(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                                      GlobalResources.Current.Praca.RawDescriptografado,
                                                      _pedidoTicket.PedidoID);

                await _ticketServices.SalvarTicketsPedido(_pedidoTicket.PedidoID, tickets.ToList());
            }
            catch (Exception ex)
            {
                // Any failure is wrapped, with the original exception kept as the inner one, under
                // a single message.
                throw new DomainValidationException("Não foi possível gerar os tickets do pedido.", ex);
            }
        }

        public ICommand VoltarCommand => _voltarCommand ?? (_voltarCommand = new Command(async () => await ExecuteVoltarCommand()));
        private ICommand _voltarCommand;
        public virtual async Task ExecuteVoltarCommand()
        {
            if (IsBusy) return;
            try
            {
                ShowLoading("Carregando...");
                Busy();

                // The pop is queued on the main thread and not awaited, so the busy flag clears
                // before the navigation completes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.PopAsync();
                });

                HideLoading();
                NotBusy();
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
                HideLoading();
                NotBusy();
            }
        }

        public ICommand FinalizarCommand => _finalizarCommand ?? (_finalizarCommand = new Command(async () => await ExecuteFinalizarCommand()));
        private ICommand _finalizarCommand;
        public virtual async Task ExecuteFinalizarCommand()
        {
            if (IsBusy) return;
            try
            {
                ShowLoading("Carregando...");
                Busy();

                // The if always succeeds when reached, because ValidarFormulario throws instead of
                // returning false.
                if (ValidarFormulario())
                {
                    // Without accepted terms, the terms popup is opened and the method stops; the
                    // user must tap Finalizar again after accepting.
                    if (!TermosUso)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await ExecuteTermosUsoCommand();
                        });
                        HideLoading();
                        NotBusy();
                        return;
                    }

                    // Reschedule with neither flag set takes the free path; reschedule with either
                    // flag set takes the paid card path; otherwise a new order is created.
                    if (Reagendamento && !_pedidoReagendamento.Reagendado && !_pedidoReagendamento.ReagendadoNovamente)
                    {
                        await ReagendarPedidoTicket();
                    }
                    else if (Reagendamento)
                    {
                        ReagendarNovamentePedidoTicket();
                    }
                    else
                    {
                        // The result is stored so that the purchase approval handler can read
                        // PedidoID; null means creation or payment registration failed.
                        _pedidoTicket = await SolicitarPedidoTicket();
                        if (_pedidoTicket is null)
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
            }
        }

        /// <summary>
        /// Raised by the card screen once a purchase payment is approved. It first moves the order
        /// to the awaiting-service status, and a null result ends the flow with an error.
        /// </summary>
        private async void OnPagamentoTicketAprovado(object sender, EventArgs e)
        {
            try
            {
                ShowLoading("Carregando...");
                var result = await _ticketServices.AlterarStatusPedidoAguardandoAtendimento(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host, GlobalResources.Current.Praca.RawDescriptografado, _pedidoTicket.PedidoID);
                HideLoading();

                if (result != null)
                {
                    ShowLoading("Confirmando o pagamento do pedido...");
                    // When polling fails, the user is warned that approval is still pending, but
                    // ticket generation and navigation still run.
                    var resultPagamento = await ProcessarPagamentoPedido();
                    HideLoading();
                    if (!resultPagamento)
                    {
                        DisplayWarningAlert("Atenção", "O pedido foi realizado com sucesso, mas o pagamento ainda não foi aprovado.\nAguarde a aprovação do pagamento.");
                    }

                    // Tickets are generated only for purchases; in reschedule mode only the
                    // confirmation message is shown.
                    if (!Reagendamento)
                    {
                        ShowLoading("Gerando Tickets...");
                        await GerarTicketsPedido();
                        HideLoading();
                        DisplaySuccessAlert("Sucesso!", "A sua compra de Ticket foi confirmada.");
                    }
                    else
                    {
                        DisplaySuccessAlert("Sucesso!", "O seu reagendamento foi confirmado.");
                    }
                    // Both success paths end on the ticket list, replacing the current detail
                    // page.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        NavigationService.SwitchDetailPage(new MeusTicketsViewModel(true));
                    });
                }
                else
                {
                    DisplayErrorAlert("Atenção", "Houve um erro ao finalizar a solicitação do pedido.");
                    return;
                }
                HideLoading();
            }
            catch (AppException ex)
            {
                // An AppException, including a failed ticket generation, is shown and still sends
                // the user to the ticket list.
                HideLoading();
                DisplayErrorAlert("Atenção", ex.Message);
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SwitchDetailPage(new MeusTicketsViewModel(true));
                });
            }
        }

        private void OnPagamentoTicketNaoAprovado(object sender, EventArgs e)
        {
            try
            {
                // A declined card payment only shows an error; the order created earlier is left
                // as it is.
                DisplayErrorAlert("Atenção!", "Não foi possível confirmar o pagamento, verifique os dados e tente novamente.");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async void OnPagamentoReagendamentoTicketAprovado(object sender, EventArgs e)
        {
            try
            {
                ShowLoading("Carregando...");
                // The first step adds the reschedule fee product to the existing order, with
                // status ReagendadoNovamente and the cart's ValorTaxa as its amount.
                var resultProduto = await _ticketServices.AdicionarProdutoPedidoTicket(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                                                                        GlobalResources.Current.Praca.RawDescriptografado, _pedidoReagendamento.id,
                                                                                        StatusItemPedidoTicketEnum.ReagendadoNovamente,
                                                                                        ProdutoBarcasEnum.ReagendamentoHMVeiculo.Code.ToString(), CarrinhoCompra.ValorTaxa);
                // An empty or whitespace product id counts as failure, and IsNullOrWhiteSpace
                // alone also covers the empty case.
                if (string.IsNullOrEmpty(resultProduto.id) || string.IsNullOrWhiteSpace(resultProduto.id))
                {
                    DisplayErrorAlert("Atenção", "Não foi possível reagendar o pedido, tente novamente.");
                    HideLoading();
                    return;
                }

                // The payment is then registered for ValorTaxa, not ValorCompra.
                var resultPagamento = await _ticketServices.AdicionarPagamentoPedido(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host, GlobalResources.Current.Praca.RawDescriptografado,
                                                                                     _pedidoReagendamento.id, FormaPagamento.id, CarrinhoCompra.ValorTaxa);
                if (!resultPagamento)
                {
                    DisplayErrorAlert("Atenção", "Não foi possível reagendar o pedido, tente novamente.");
                    HideLoading();
                    return;
                }

                // Only after the fee and the payment succeed is the order moved to the new trip.
                // Each step stops the sequence with the same error message.
                var resultReagendamento = await _ticketServices.ReagendarPedidoTicket(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host, GlobalResources.Current.Praca.RawDescriptografado,
                                                                                    GlobalResources.Current.Usuario.usuarioId,
                                                                                    _pedidoReagendamento, Viagem);
                if (!resultReagendamento)
                {
                    DisplayErrorAlert("Atenção", "Não foi possível reagendar o pedido, tente novamente.");
                    HideLoading();
                    return;
                }

                DisplaySuccessAlert("Sucesso!", "O ticket foi reagendado com sucesso.");
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SwitchDetailPage(new MeusTicketsViewModel(true));
                });
                HideLoading();
            }
            catch (AppException)
            {
                // Any AppException in the sequence shows the generic reschedule error and returns
                // the user to the ticket list.
                HideLoading();
                DisplayErrorAlert("Atenção", "Não foi possível reagendar o pedido, tente novamente.");
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SwitchDetailPage(new MeusTicketsViewModel(true));
                });
            }
        }

        private void OnPagamentoReagendamentoTicketNaoAprovado(object sender, EventArgs e)
        {
        }
    }
}
