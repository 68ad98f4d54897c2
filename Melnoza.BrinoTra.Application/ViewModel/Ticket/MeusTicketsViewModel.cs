/*
 * Lists the signed-in user's ticket orders and runs the actions a user takes on one of them. The
 * constructor resolves the services from the IoC container, and the `IsBarca` flag chooses between
 * the barcas and onibus service calls. `Inicializar` first moves pending barca orders forward,
 * then loads orders into `PedidosBruto`; `FiltrarPedidos` turns that raw list into the bound
 * `Pedidos`, applying text, `StatusFiltro` and "USED" rules. The commands refresh, filter or act
 * on the selected `Pedido`: using a valid ticket, reissuing an expired one, or offering a new
 * purchase. Every server call passes the host from `GlobalResources.Current.Usuario` and
 * `Praca.RawDescriptografado`.
 */
using Autofac;
using Melnoza.BrinoTra.Application.Converter;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Melnoza.BrinoTra.Infra.Platform.Tools;
using System.Linq;
using System.Collections.ObjectModel;
using Convert = System.Convert;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System.Globalization;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    /// <summary>
    /// Relies on `NavigationViewModel` members such as `IsBusy`, `HasRecords`, `ShowLoading`, the
    /// display helpers and `NavigationService`, all of which this class reads or sets.
    /// </summary>
    public class MeusTicketsViewModel : NavigationViewModel
    {
        /// <summary>
        /// Backing field for `_device`, which is set once in the constructor and only used by
        /// `MinimizeApp`.
        /// </summary>
        private IDevice _deviceService;

        private IDevice _device
        {
            get { return _deviceService; }
            set
            {
                if (object.Equals(_deviceService, value))
                {
                    return;
                }
                _deviceService = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both services are resolved in the constructor; every server operation in this class goes
        /// through `_ticketServices`.
        /// </summary>
        protected ITicketServices _ticketServices;
        protected IKeyboardHelper _keyboardHelper;

        /// <summary>
        /// Unfiltered result of the last order query. `VerificarTicketPendentes` and
        /// `CarregarPedidosTickets` both overwrite it, and `FiltrarPedidos` only ever reads from
        /// it, so filtering never calls the server.
        /// </summary>
        private IEnumerable<PedidoTicketBarcasDTO> _pedidosBruto;
        /// <summary>
        /// Filtered list shown to the user; `FiltrarPedidos` replaces it with a new collection on
        /// every run rather than editing it in place.
        /// </summary>
        private ObservableCollection<PedidoTicketBarcasDTO> _pedidos;
        /// <summary>
        /// The selected order; it must be set before `DetalheCommand` runs, because
        /// `ExecuteDetalheCommand` and `EmitirTicket` dereference it without a null check.
        /// </summary>
        private PedidoTicketBarcasDTO _pedido;
        private ItemPedidoTicketDTO _itemTicket;
        private ItemPedidoDTO _itemPedido;
        private bool _carregandoItens;
        private ObservableCollection<StatusPedidoTicketEnum> _listaStatusFiltro;
        private StatusPedidoTicketEnum _statusFiltro;
        private string _filtro;
        private long _qtdeDias;
        private bool _searchBarIOS10OrMinorVisible;
        private bool _isBarca;

        /// <summary>
        /// `object.Equals` compares the collection references, so assigning a newly queried result
        /// always raises the change notification, even when the contents are the same.
        /// </summary>
        private IEnumerable<PedidoTicketBarcasDTO> PedidosBruto
        {
            get
            {
                return _pedidosBruto;
            }
            set
            {
                if (object.Equals(_pedidosBruto, value))
                {
                    return;
                }
                _pedidosBruto = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bound list of orders; `SetHasRecords` reads its count to decide whether records exist.
        /// </summary>
        public ObservableCollection<PedidoTicketBarcasDTO> Pedidos
        {
            get
            {
                return _pedidos;
            }
            set
            {
                if (object.Equals(_pedidos, value))
                {
                    return;
                }
                _pedidos = value;
                OnPropertyChanged();
            }
        }
        public PedidoTicketBarcasDTO Pedido
        {
            get
            {
                return _pedido;
            }
            set
            {
                if (object.Equals(_pedido, value))
                {
                    return;
                }
                _pedido = value;
                OnPropertyChanged();
            }
        }
        public ItemPedidoTicketDTO ItemTicket
        {
            get
            {
                return _itemTicket;
            }
            set
            {
                if (object.Equals(_itemTicket, value))
                {
                    return;
                }
                _itemTicket = value;
                OnPropertyChanged();
            }
        }
        public ItemPedidoDTO ItemPedido
        {
            get
            {
                return _itemPedido;
            }
            set
            {
                if (object.Equals(_itemPedido, value))
                {
                    return;
                }
                _itemPedido = value;
                OnPropertyChanged();
            }
        }

        public bool CarregandoItens
        {
            get
            {
                return this._carregandoItens;
            }
            set
            {
                if (this._carregandoItens == value)
                    return;
                this._carregandoItens = value;
                this.OnPropertyChanged();
            }
        }

        public ObservableCollection<StatusPedidoTicketEnum> ListaStatusFiltro
        {
            get
            {
                return this._listaStatusFiltro;
            }
            set
            {
                if (object.Equals(this._listaStatusFiltro, value))
                    return;
                this._listaStatusFiltro = value;
                this.OnPropertyChanged();
            }
        }

        public StatusPedidoTicketEnum StatusFiltro
        {
            get
            {
                return this._statusFiltro;
            }
            set
            {
                if (object.Equals(this._statusFiltro, value))
                    return;
                this._statusFiltro = value;
                this.OnPropertyChanged();
            }
        }

        public string Filtro
        {
            get
            {
                return this._filtro;
            }
            set
            {
                if (string.Equals(this._filtro, value, StringComparison.Ordinal))
                    return;
                this._filtro = value;
                this.OnPropertyChanged();
            }
        }

        public long QtdeDias
        {
            get
            {
                return this._qtdeDias;
            }
            set
            {
                if (this._qtdeDias == value)
                    return;
                this._qtdeDias = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set once in the constructor from `PlatformTools.CheckiOSSystemVersion(10, 3)`.
        /// </summary>
        public bool SearchBarIOS10OrMinorVisible
        {
            get
            {
                return this._searchBarIOS10OrMinorVisible;
            }
            set
            {
                if (this._searchBarIOS10OrMinorVisible == value)
                    return;
                this._searchBarIOS10OrMinorVisible = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set from the constructor argument; it selects the barcas or onibus queries, the extra
        /// step in `Inicializar` and the first branch of `ExecuteDetalheCommand`.
        /// </summary>
        public bool IsBarca
        {
            get
            {
                return this._isBarca;
            }
            set
            {
                if (this._isBarca == value)
                    return;
                this._isBarca = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also used with the current `IsBarca` to rebuild this page after a reissue flow, so a new
        /// instance starts with empty lists and must be initialized again.
        /// </summary>
        public MeusTicketsViewModel(bool barca)
        {
            Title = "Meus Tickets";

            IsBarca = barca;

            // `Wait` blocks the calling thread until all four services are resolved, so they are
            // available as soon as the constructor returns. A resolution failure surfaces here as
            // an `AggregateException`.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _keyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();
                _device = IoCContainer.Container.Resolve<IDevice>();

                _ticketServices = IoCContainer.Container.Resolve<ITicketServices>();
            }).Wait();

            SearchBarIOS10OrMinorVisible = PlatformTools.CheckiOSSystemVersion(10, 3);
        }

        /// <summary>
        /// Delegates directly to the resolved `IDevice` service.
        /// </summary>
        public void MinimizeApp()
        {
            _device.MinimizeApp();
        }

        /// <summary>
        /// While busy this reports records as present, so an empty-state view does not show during
        /// loading. Otherwise it is true only for a non-null, non-empty `Pedidos`; an empty list
        /// after loading gives false.
        /// </summary>
        protected override void SetHasRecords()
        {
            if (IsBusy)
            {
                HasRecords = true;
            }
            else
            {
                HasRecords = Pedidos != null && Pedidos.Count > 0;
            }
        }

        /// <summary>
        /// Order matters: the barca confirmation runs first so that status changes it makes appear
        /// in the list that is loaded afterwards. Returns at once if a load is already in progress.
        /// </summary>
        public async Task Inicializar()
        {
            if (this.IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();

                // Barca only: orders awaiting service are advanced, and tickets are generated
                // before the list is read.
                if (IsBarca)
                {
                    await ConfirmarPagamentoPedidosHoraMarcada();
                }

                ShowLoading("Carregando...");
                // `VerificarTicketPendentes` writes `PedidosBruto`, but `CarregarPedidosTickets`
                // overwrites it on the next line, so only the second query's result reaches
                // `FiltrarPedidos`. Filtering with an empty string keeps every order that passes
                // the status and "USED" rules.
                await VerificarTicketPendentes();
                await CarregarPedidosTickets();
                await FiltrarPedidos(string.Empty);

                HideLoading();
                NotBusy();
                SetHasRecords();
            }
            catch (Exception exception)
            {
                // Unlike the commands, this catches every exception type; it resets the busy
                // state, then shows the message and pops this page off the navigation stack.
                HideLoading();
                NotBusy();
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", exception.Message, "OK");

                    await NavigationService.PopAsync();
                });
            }
        }

        /// <summary>
        /// Advances barca orders that await service: each eligible order gets a status change, a
        /// payment check and, unless rescheduled, ticket generation.
        /// </summary>
        private async Task ConfirmarPagamentoPedidosHoraMarcada()
        {
            // Runs outside the per-order try, so a failure here propagates to `Inicializar`. If
            // `ParametrosBarcas` is empty, `FirstOrDefault` yields null and reading
            // `tipoCartaoHoraMarcadaId` throws.
            var pedidos = await _ticketServices.ConsultarPedidosTicketsBarcas(
                GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                GlobalResources.Current.Praca.RawDescriptografado,
                GlobalResources.Current.Usuario.usuarioId,
                GlobalResources.Current.ParametrosBarcas.FirstOrDefault().tipoCartaoHoraMarcadaId,
                false,
                StatusPedidoTicketEnum.AguardandoAtendimento);

            foreach (var pedido in pedidos)
            {
                // Each order has its own try with an empty catch, so one order failing does not
                // stop the remaining orders from being processed.
                try
                {
                    // `&&` binds tighter than `||`, so this reads as (`IsBarcas` and
                    // `IsHoraMarcadaVeiculo`) or `IsHoraMarcadaPedestre`. A pedestrian order
                    // therefore qualifies even when `IsBarcas` is false.
                    if (pedido.IsBarcas && pedido.IsHoraMarcadaVeiculo
                          || pedido.IsHoraMarcadaPedestre)
                    {
                        var result = await _ticketServices.AlterarStatusPedidoAguardandoAtendimento(
                             GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                             GlobalResources.Current.Praca.RawDescriptografado,
                             pedido.id);

                        // A null result from the status change skips both the payment check and
                        // ticket generation for this order.
                        if (result != null)
                        {
                            // A throw from this call lands in the catch below and skips ticket
                            // generation for this order.
                            await ConferirPagamentoAprovado(pedido.id);

                            // Orders flagged `Reagendado` or `ReagendadoNovamente` do not get
                            // tickets generated here.
                            if (!pedido.Reagendado
                                && !pedido.ReagendadoNovamente)
                            {
                                await GerarTicketsPedido(pedido.id);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns true when the order id appears among the user's orders that are awaiting service
        /// or served. The lookup goes through `ConsultarPedidosTicketsOnibus`.
        /// </summary>
        private async Task<bool> ConferirPagamentoAprovado(string pedidoId)
        {
            try
            {
                // The match uses `string.Equals` on `id`, so it is exact and case-sensitive.
                return (await _ticketServices.ConsultarPedidosTicketsOnibus(
                    GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                    GlobalResources.Current.Praca.RawDescriptografado,
                    GlobalResources.Current.Usuario.usuarioId,
                    false,
                    StatusPedidoTicketEnum.AguardandoAtendimento,
                     StatusPedidoTicketEnum.Atendido))
                    .FirstOrDefault(p => p.id.Equals(pedidoId)) != null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Generates the tickets for an order on the server, then saves them through
        /// `SalvarTicketsPedido` under the same order id.
        /// </summary>
        private async Task GerarTicketsPedido(string pedidoId)
        {
            try
            {
                var geraTicketsPedidoResult = await _ticketServices.GerarTicketsPedido(
                     GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                     GlobalResources.Current.Praca.RawDescriptografado,
                     pedidoId);

                // `ToList` fully enumerates the generated tickets before they are handed to the
                // save call.
                await _ticketServices.SalvarTicketsPedido(pedidoId, geraTicketsPedidoResult.ToList());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the list that `FiltrarPedidos` works on. The onibus query also includes
        /// `AguardandoPagamento`, a status that `ExecuteDetalheCommand` answers with a new-purchase
        /// prompt; the barcas query does not.
        /// </summary>
        private async Task CarregarPedidosTickets()
        {
            if (IsBarca)
            {
                PedidosBruto = await _ticketServices.ConsultarPedidosTicketsBarcas(
                   GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                   GlobalResources.Current.Praca.RawDescriptografado,
                   GlobalResources.Current.Usuario.usuarioId,
                   GlobalResources.Current.ParametrosBarcas.FirstOrDefault().tipoCartaoHoraMarcadaId,
                   false,
                   StatusPedidoTicketEnum.AguardandoAtendimento,
                   StatusPedidoTicketEnum.Atendido,
                   StatusPedidoTicketEnum.Reagendado,
                   StatusPedidoTicketEnum.ReagendadoNovamente);
            }
            else
            {
                PedidosBruto = await _ticketServices.ConsultarPedidosTicketsOnibus(
                    GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                    GlobalResources.Current.Praca.RawDescriptografado,
                    GlobalResources.Current.Usuario.usuarioId,
                    false,
                    StatusPedidoTicketEnum.AguardandoPagamento,
                    StatusPedidoTicketEnum.AguardandoAtendimento,
                    StatusPedidoTicketEnum.Atendido,
                    StatusPedidoTicketEnum.Reagendado,
                    StatusPedidoTicketEnum.ReagendadoNovamente);
            }
        }

        /// <summary>
        /// Queries only orders awaiting service. Within `Inicializar` its result in `PedidosBruto`
        /// is replaced by `CarregarPedidosTickets` on the next step.
        /// </summary>
        private async Task VerificarTicketPendentes()
        {
            if (IsBarca)
            {
                PedidosBruto = await _ticketServices.ConsultarPedidosTicketsBarcas(
                   GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                   GlobalResources.Current.Praca.RawDescriptografado,
                   GlobalResources.Current.Usuario.usuarioId,
                   GlobalResources.Current.ParametrosBarcas.FirstOrDefault().tipoCartaoHoraMarcadaId,
                   false,
                   StatusPedidoTicketEnum.AguardandoAtendimento);
            }
            else
            {
                PedidosBruto = await _ticketServices.ConsultarPedidosTicketsAguardandoAtendimento(
                    GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                    GlobalResources.Current.Praca.RawDescriptografado,
                    GlobalResources.Current.Usuario.usuarioId,
                    false,
                    StatusPedidoTicketEnum.AguardandoAtendimento);
            }
        }

        public async Task CarregarListaStatusFiltro()
        {
            try
            {
                var lista = new List<StatusPedidoTicketEnum>();
                lista.Add(StatusPedidoTicketEnum.Todos);
                lista.Add(StatusPedidoTicketEnum.Aberto);
                lista.Add(StatusPedidoTicketEnum.AguardandoPagamento);
                lista.Add(StatusPedidoTicketEnum.AguardandoAtendimento);
                lista.Add(StatusPedidoTicketEnum.Atendido);
                lista.Add(StatusPedidoTicketEnum.Cancelado);
                ListaStatusFiltro = new ObservableCollection<StatusPedidoTicketEnum>(lista);
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        /// <summary>
        /// `filtro` must not be null, because `ToLower` is called on it. `Inicializar` and the
        /// refresh and status commands pass `string.Empty`, and `ExecuteFiltroCommand` turns null
        /// into `string.Empty`.
        /// </summary>
        private async Task FiltrarPedidos(string filtro)
        {
            try
            {
                // The LINQ query below is deferred, so every converter call runs when the
                // `ObservableCollection` constructor enumerates it, still on this worker thread.
                // `Pedidos` is assigned from that thread too.
                await Task.Run(() =>
                {
                    // Converters are created for each call and invoked directly with null
                    // parameter, target type and culture, outside any binding.
                    var linhaPedidoTicketCodigoConverter = new LinhaPedidoTicketCodigoConverter();
                    var statusItemPedidoTicketDescricaoConverter = new StatusItemPedidoTicketDescricaoConverter();
                    var tipoItemPedidoTicketDescricaoConverter = new TipoItemPedidoTicketDescricaoConverter();
                    var meusTicketsBarcasValorConverter = new MeusTicketsBarcasValorConverter();
                    var horaMarcadaEmbarqueConverter = new HoraMarcadaEmbarqueConverter();

                    // An order is kept if any of seven text forms contains the filter, compared
                    // after lowercasing both sides. The values are formatted with "C" in the
                    // current culture, so a filter of "5,00" matches an item worth 5 only under a
                    // comma-decimal culture. An empty filter matches every string.
                    var pedidos = PedidosBruto.Where(p => (linhaPedidoTicketCodigoConverter.Convert(p, null, null, null).ToString().ToLower().Contains(filtro.ToLower()))
                    || (p.ItemPedidoTicket.line.description.ToLower().Contains(filtro.ToLower()))
                    || (statusItemPedidoTicketDescricaoConverter.Convert(p, null, null, null).ToString().ToLower().Contains(filtro.ToLower()))
                    || (p.ItemPedidoTicket.value.ToString("C").ToLower().Contains(filtro.ToLower()))
                    || (tipoItemPedidoTicketDescricaoConverter.Convert(p, null, null, null).ToString().ToLower().Contains(filtro.ToLower()))
                    || (Convert.ToDouble(meusTicketsBarcasValorConverter.Convert(p, null, null, null)).ToString("C").ToLower().Contains(filtro.ToLower()))
                    || (horaMarcadaEmbarqueConverter.Convert(p, null, null, null).ToString().ToLower().Contains(filtro.ToLower())));

                    if (StatusFiltro != null && StatusFiltro.Codigo != StatusPedidoTicketEnum.Todos.Codigo)
                    {
                        pedidos = pedidos?.Where(p => p.status != null && p.status == StatusFiltro.CodigoIngles);
                    }

                    // Items marked "USED", either in `status` or in `itemTicketStatusEnum`, are
                    // always hidden. The reissue flows set "USED" on the old item, so it drops out
                    // once the page is rebuilt.
                    pedidos = pedidos.Where(p => p.ItemPedidoTicket.status != "USED" &&
                                          p.ItemPedidoTicket.itemTicketStatusEnum != "USED");


                    Pedidos = new ObservableCollection<PedidoTicketBarcasDTO>(pedidos);
                });
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        /// <summary>
        /// Returns the ticket to show for `Pedido`'s item. It first looks for a stored ticket by
        /// order id and item id; only when none is found does it ask the server to reissue by
        /// `ticketId` and `transactionId`. Both paths copy the same four fields into a new
        /// `TicketDTO`.
        /// </summary>
        private async Task<TicketDTO> EmitirTicket()
        {
            try
            {
                var ticketGerado = await _ticketServices.ObterTicketPedido(Pedido.id, Pedido.ItemPedidoTicket.id.ToString());

                if (ticketGerado == null)
                {
                    var reTicket = await _ticketServices.ReemitirTicket(
                        GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                        GlobalResources.Current.Praca.RawDescriptografado,
                        Pedido.ItemPedidoTicket.ticketId.ToString(),
                        Pedido.transactionId);

                    var emitirTicketResult = new TicketDTO()
                    {
                        issueDate = reTicket.issueDate,
                        ExpirationDate = reTicket.expirationDate,
                        Frame = reTicket.frame,
                        imageBase64 = reTicket.imageBase64
                    };

                    return emitirTicketResult;
                }
                else
                {
                    var emitirTicketResult = new TicketDTO()
                    {
                        issueDate = ticketGerado.issueDate,
                        ExpirationDate = ticketGerado.expirationDate,
                        Frame = ticketGerado.frame,
                        imageBase64 = ticketGerado.imageBase64
                    };

                    return emitirTicketResult;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Files the request with `MotivoRessarcimentoEnum.Expired`. In `ExecuteDetalheCommand`,
        /// the returned `mensagem` and `status` decide which follow-up branch runs.
        /// </summary>
        private async Task<RessarcimentoTicketDTO> SolicitarRessarcimento(string ticketId)
        {
            try
            {
                var result = await _ticketServices.SolicitarRessarcimento(
                    GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                    GlobalResources.Current.Praca.RawDescriptografado,
                    GlobalResources.Current.Usuario.usuarioId,
                    ticketId,
                    MotivoRessarcimentoEnum.Expired);

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Wraps the server's `dias` in a `RessarcimentoDTO`. `ExecuteDetalheCommand` uses it as
        /// the day limit for reissuing, and treats 0 as "no reissue allowed".
        /// </summary>
        private async Task<RessarcimentoDTO> DiasRessarcimento()
        {
            try
            {
                var result = await _ticketServices.DiasRessarcimento(
                    GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                    GlobalResources.Current.Praca.RawDescriptografado);

                var RessarcimentoEDevolucao = new RessarcimentoDTO()
                {
                    DiasRessarcimento = result.dias
                };

                return RessarcimentoEDevolucao;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same shape as `DiasRessarcimento`, but read from the analysis-days call; its value is
        /// only shown in the success message after a reissue request opens.
        /// </summary>
        private async Task<RessarcimentoDTO> DiasRessarcimentoEmAnalise()
        {
            try
            {
                var result = await _ticketServices.DiasParaAnaliseRessarcimento(
                    GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                    GlobalResources.Current.Praca.RawDescriptografado);

                var RessarcimentoEDevolucao = new RessarcimentoDTO()
                {
                    DiasRessarcimento = result.dias
                };

                return RessarcimentoEDevolucao;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Created on first access and cached, so bindings get the same command instance each time.
        /// </summary>
        ICommand _detalheCommand;
        public ICommand DetalheCommand =>
           _detalheCommand ?? (_detalheCommand = new Command(async () => await ExecuteDetalheCommand()));

        /// <summary>
        /// Acts on the selected `Pedido` according to its status, compared against `CodigoIngles`;
        /// `Pedido` and `Pedido.status` must both be non-null. Only `AppException` is caught, so
        /// other exceptions leave the command, although `finally` still hides the loading overlay
        /// on every exit, including early returns.
        /// </summary>
        public virtual async Task ExecuteDetalheCommand()
        {
            try
            {
                // Barca orders that are served or rescheduled just open the detail page and
                // return; other barca statuses fall through to the checks below.
                if (IsBarca)
                {
                    if (Pedido.status.Equals(StatusPedidoTicketEnum.Atendido.CodigoIngles) ||
                        Pedido.status.Equals(StatusPedidoTicketEnum.Reagendado.CodigoIngles) ||
                        Pedido.status.Equals(StatusPedidoTicketEnum.ReagendadoNovamente.CodigoIngles))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await NavigationService.PushAsync(new DetalheTicketViewModel(
                                Pedido,
                                IsBarca,
                                false,
                                Pedido.isHoraMarcada,
                                false));
                        });
                        return;
                    }
                }

                // Because served barca orders returned above, reaching this branch means `IsBarca`
                // is false.
                if (Pedido.status.Equals(StatusPedidoTicketEnum.Atendido.CodigoIngles))
                {
                    ShowLoading("Carregando...");

                    // The server's current time drives the expiry check, so the device clock does
                    // not decide whether the ticket is still valid.
                    var getdata = await _ticketServices.DataHoraAtual(
                         GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                         GlobalResources.Current.Praca.RawDescriptografado);

                    var dataAtual = Convert.ToDateTime(getdata);

                    // `ticketExpirationDate` must have a value; `.Value` throws on a null
                    // nullable.
                    var ticketvalido = _ticketServices.ValidarTicketExpirado(Pedido.ItemPedidoTicket.ticketExpirationDate.Value, dataAtual,
                    CultureInfo.CurrentCulture);

                    // Whole days since expiry on the device clock; `TimeSpan.Days` truncates
                    // toward zero, and the count is negative before expiry. A ticket 2.5 days past
                    // expiry gives 2; 3.2 days gives 3.
                    var permiteRessarcimento = (DateTime.Now - Pedido.ItemPedidoTicket.ticketExpirationDate.Value).Days;

                    // Fetched whether or not the ticket is valid, because the expired path needs
                    // it both for the zero check and for `permissao`.
                    var TempoMoaroRessarcimento = await DiasRessarcimento();
                    var permissao = false;

                    // Strictly less than: with a limit of 3, a value of 2 is allowed but 3 is not.
                    if (permiteRessarcimento < TempoMoaroRessarcimento.DiasRessarcimento)
                    {
                        permissao = true;
                    }

                    if (ticketvalido)
                    {
                        // Uses the line code as the dialog title; declining does nothing further.
                        var result = await DisplayQuestionAsync(Pedido.ItemPedidoTicket.line.code, "Usar Ticket agora?");

                        if (result) /* Emitir ticket */
                        {
                            /* Verifica se o ticket já foi gerado */
                            var ticket = await EmitirTicket();

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await NavigationService.PushAsync(new UsarTicketViewModel(Pedido, ticket));
                            });
                        }
                    }
                    else
                    {
                        // A limit of 0 days ends the flow with a warning and a list refresh,
                        // without offering reissue.
                        if (TempoMoaroRessarcimento.DiasRessarcimento == 0)
                        {

                            DisplayWarningAlert("Atenção", "Este Ticket foi expirado");
                            HideLoading();
                            await ExecuteRefreshCommand();
                            return;
                        }

                        bool sim = false;
                        bool novoTicket = false;
                        // The item id, not the order id, is what later marks the old item "USED".
                        var pedidoIdTicket = Convert.ToString(Pedido.ItemPedidoTicket.id);

                        // An item already marked "REPAYED" gets a different question and sets
                        // `novoTicket` instead of `sim`.
                        if (Pedido.ItemPedidoTicket.itemTicketStatusEnum != null
                            && Pedido.ItemPedidoTicket.itemTicketStatusEnum.Equals("REPAYED"))
                        {
                            novoTicket = await DisplayQuestionAsync(
                                "Atenção", "Seu pedido de reemissão foi aprovado. Solicitar novo ticket?",
                                      "Sim", "Não");
                        }
                        else
                        {
                            sim = await DisplayQuestionAsync("Atenção", "Ticket expirado.\nSolicitar reemisão de um novo ticket?",
                               "Sim", "Não");
                        }


                        // `novoTicket` bypasses the day limit. Example: a "REPAYED" item expired
                        // 10 days ago with a limit of 3 proceeds, while a normal item in the same
                        // state reaches the warning branch below.
                        if (sim && permissao || novoTicket)
                        {
                            ShowLoading("Carregando...");

                            var solicitarRessarcimentoResult = await SolicitarRessarcimento(Pedido.ItemPedidoTicket.ticketId.ToString());

                            // The reply is checked in order: "Reembolso" in the message, then
                            // "utilizado", then a non-null status, else the request counts as
                            // opened. `Contains` here is ordinal and case-sensitive.
                            if (solicitarRessarcimentoResult.mensagem != null && solicitarRessarcimentoResult.mensagem.Contains("Reembolso"))
                            {
                                DisplayWarningAlert("Atenção", "Este ticket já foi reemitido.");

                                ShowLoading("Atualizando...");

                                var alterarStatusItemPedidoResult = await _ticketServices.AlterarStatusItemPedido(
                                  GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                  GlobalResources.Current.Praca.RawDescriptografado,
                                  pedidoIdTicket,
                                  "USED");

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    NavigationService.SwitchDetailPage(new MeusTicketsViewModel(IsBarca));
                                });
                                return;
                            }
                            else if (solicitarRessarcimentoResult.mensagem != null && solicitarRessarcimentoResult.mensagem.Contains("utilizado"))
                            {
                                // Same handling as the "Reembolso" case: the old item is marked
                                // "USED" and the page is rebuilt so it disappears from the list.
                                DisplayWarningAlert("Atenção", "Este ticket já foi utilizado.");

                                ShowLoading("Atualizando...");

                                var alterarStatusItemPedidoResult = await _ticketServices.AlterarStatusItemPedido(
                                  GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                  GlobalResources.Current.Praca.RawDescriptografado,
                                  pedidoIdTicket,
                                  "USED");

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    NavigationService.SwitchDetailPage(new MeusTicketsViewModel(IsBarca));
                                });

                                return;
                            }
                            else if (solicitarRessarcimentoResult.status != null)
                            {
                                // The returned status is mapped through
                                // `StatusItemPedidoTicketEnum.GetEnum`, and only a description of
                                // "Atendido" offers a new ticket; any other status shows the
                                // server message.
                                if (StatusItemPedidoTicketEnum.GetEnum(solicitarRessarcimentoResult.status).Descricao.Equals("Atendido"))
                                {
                                    var result = await DisplayQuestionAsync("Atenção", "Deseja gerar um novo ticket agora?",
                                      "Sim", "Não");

                                    if (result)
                                    {
                                        ShowLoading("Gerando novo ticket...");

                                        // Rebuilds a line-and-fare request from the old item: one
                                        // fare with the old card type and value, used both as the
                                        // only entry in `rates` and as `Tarifa`.
                                        var linhaTarifa = new LinhaTarifaDTO();

                                        var linha = new LinhaDTO();
                                        // The line id goes through `int.Parse` on its string form,
                                        // which throws if it is not a valid `int`.
                                        linha.id = int.Parse(Pedido.ItemPedidoTicket.line.id.ToString());
                                        linha.code = Pedido.ItemPedidoTicket.line.code;
                                        linha.description = Pedido.ItemPedidoTicket.line.description;

                                        var lista = new List<TarifaDTO>();
                                        var tarifa = new TarifaDTO();
                                        tarifa.cardType = new TipoCartaoPedidoTicketDTO();
                                        tarifa.cardType.id = Pedido.ItemPedidoTicket.cardType.id;
                                        tarifa.rate = Pedido.ItemPedidoTicket.value;

                                        lista.Add(tarifa);

                                        linhaTarifa.line = linha;
                                        linhaTarifa.rates = lista;
                                        linhaTarifa.Tarifa = tarifa;

                                        // Captured before the new order is created, and passed as
                                        // its last argument to link it to the previous item.
                                        var itemPedidoAnteriorId = Pedido.ItemPedidoTicket.id;

                                        ShowLoading("Carregando...");

                                        // The refund for `orderId` is marked as completed before
                                        // the replacement order is created.
                                        var alterarStatusPedidoRessarcimentoEfetivadoResult = await _ticketServices.AlterarStatusPedidoRessarcimentoEfetivado(
                                            GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                            GlobalResources.Current.Praca.RawDescriptografado,
                                            solicitarRessarcimentoResult.orderId);

                                        ShowLoading("Criando o pedido...");

                                        // The replacement order asks for one ticket at the old
                                        // item's value with `FormaPagamentoEnum.LivreDeCobranca`.
                                        var salvarPedidoTicketResult = await _ticketServices.SolicitarPedidoTicketOnibus(
                                             GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                             GlobalResources.Current.Praca.RawDescriptografado,
                                             GlobalResources.Current.Usuario.usuarioId,
                                             linhaTarifa, 1,
                                             Pedido.ItemPedidoTicket.value,
                                             0.0,
                                             FormaPagamentoEnum.LivreDeCobranca,
                                             itemPedidoAnteriorId);

                                        ShowLoading("Atualizando pedido...");

                                        // Tickets are generated for the new order's `PedidoID`. A
                                        // null `frame` on the first one returns silently, and an
                                        // empty result makes `FirstOrDefault()` null, which throws
                                        // outside the `AppException` catch.
                                        var tickets = await _ticketServices.GerarTicketsPedido(
                                             GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                             GlobalResources.Current.Praca.RawDescriptografado,
                                             salvarPedidoTicketResult.PedidoID);

                                        var ticket = tickets.FirstOrDefault().frame;
                                        if (ticket == null)
                                            return;

                                        await _ticketServices.SalvarTicketsPedido(salvarPedidoTicketResult.PedidoID, tickets.ToList());

                                        // The new expiry is shown as day/month/year and 24-hour
                                        // hour:minute.
                                        var v = tickets.FirstOrDefault().expirationDate;
                                        var v2 = string.Format("{0:dd/MM/yyyy HH:mm}", v);

                                        DisplaySuccessAlert("Atenção", "Novo ticket gerado com sucesso. A validade do ticket é até " + v2);

                                        ShowLoading("Atualizando...");

                                        // The old item is marked "USED" only after the new tickets
                                        // are saved, then the page is rebuilt so the list shows
                                        // the new order.
                                        var alterarStatusItemPedidoResult = await _ticketServices.AlterarStatusItemPedido(
                                            GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                            GlobalResources.Current.Praca.RawDescriptografado,
                                            pedidoIdTicket, "USED");

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            NavigationService.SwitchDetailPage(new MeusTicketsViewModel(IsBarca));
                                        });
                                    }
                                    else
                                    {
                                        // Declining still rebuilds the page, because the refund
                                        // request has already been filed.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            NavigationService.SwitchDetailPage(new MeusTicketsViewModel(IsBarca));
                                        });
                                    }
                                }
                                else
                                {
                                    DisplayWarningAlert("Atenção", solicitarRessarcimentoResult.mensagem);
                                }
                            }
                            else
                            {
                                // With no message match and no status, the reissue request is
                                // treated as opened and queued for analysis.
                                var vm = await DiasRessarcimentoEmAnalise();

                                if (vm == null)
                                {
                                    DisplaySuccessAlert("Atenção", "A solicitação de reemissão foi aberta com sucesso.");
                                    return;
                                }

                                // The message includes the analysis-day count, and then the page
                                // is rebuilt.
                                DisplaySuccessAlert("Atenção",
                                    "A solicitação de reemissão foi aberta com sucesso. O processamento do pedido irá ocorrer após " +
                                    vm.DiasRessarcimento.ToString() + " dias.");

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    NavigationService.SwitchDetailPage(new MeusTicketsViewModel(IsBarca));
                                });
                            }
                        }
                        else if (sim && permissao == false)
                        {
                            // Reached only when the user accepted but the day limit was exceeded;
                            // answering no leaves without any message.
                            DisplayWarningAlert("Atenção", "Não foi possível realizar a reemissão do ticket pois já se passaram mais dias do que o permitido para essa operação.");
                        }
                    }
                }
                else if (Pedido.status.Equals(StatusPedidoTicketEnum.AguardandoPagamento.CodigoIngles))
                {
                    // An order whose payment is still pending offers to open the fare list for a
                    // new purchase.
                    var result = await DisplayQuestionAsync("Pagamento ainda não foi confirmado", "Deseja fazer uma nova compra?");

                    if (result)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await NavigationService.PushAsync(new LinhasTarifasViewModel());
                        });
                    }
                }
            }
            catch (AppException exception)
            {
                // Only `AppException` shows its message to the user here.
                HideLoading();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", exception.Message, "OK");
                });
            }
            finally
            {
                // Runs on every exit, including the early returns above.
                HideLoading();
            }
        }

        /// <summary>
        /// Created on first access and cached, like the other commands.
        /// </summary>
        ICommand _refreshCommand;
        public ICommand RefreshCommand =>
          _refreshCommand ?? (_refreshCommand = new Command(async () => await ExecuteRefreshCommand()));

        /// <summary>
        /// Unlike `Inicializar`, this has no `IsBusy` guard and uses the refreshing state. It skips
        /// the barca confirmation step and only reloads the list.
        /// </summary>
        public virtual async Task ExecuteRefreshCommand()
        {
            try
            {
                Refreshing();

                // Reloads from the server, then refilters with empty text; the typed filter is
                // cleared, but `StatusFiltro` still applies.
                await CarregarPedidosTickets();
                await FiltrarPedidos(string.Empty);

                NotRefreshing();
                SetHasRecords();
            }
            catch (AppException exception)
            {
                NotRefreshing();
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", exception.Message, "OK");
                });
            }
        }

        ICommand _filtroCommand;
        /// <summary>
        /// The command parameter carries the search text; it is passed through
        /// `ExecuteFiltroCommand` rather than read from `Filtro`.
        /// </summary>
        public ICommand FiltroCommand =>
           _filtroCommand ?? (_filtroCommand = new Command(async (obj) => await ExecuteFiltroCommand(obj)));

        /// <summary>
        /// Refilters the already loaded `PedidosBruto` without calling the server; a run while busy
        /// is ignored.
        /// </summary>
        public virtual async Task ExecuteFiltroCommand(object obj)
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");

                Busy();
                SetHasRecords();

                // A null parameter becomes an empty string, which matches every order in the text
                // stage.
                var filtro = obj?.ToString() ?? string.Empty;

                await FiltrarPedidos(filtro);

                // The keyboard is hidden on the main thread after filtering finishes.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _keyboardHelper.HideKeyboard();
                });

                HideLoading();

                NotBusy();
                SetHasRecords();
            }
            catch (AppException exception)
            {
                HideLoading();

                NotBusy();
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", exception.Message, "OK");
                });
            }
        }

        ICommand _filtroStatusCommand;
        public ICommand FiltroStatusCommand =>
         _filtroStatusCommand ?? (_filtroStatusCommand = new Command(async () => await ExecuteFiltroStatusCommand()));

        /// <summary>
        /// Reapplies the current `StatusFiltro` to `PedidosBruto` with empty text and shows no
        /// loading overlay; a run while busy is ignored.
        /// </summary>
        public virtual async Task ExecuteFiltroStatusCommand()
        {
            if (IsBusy)
                return;

            try
            {
                Busy();
                SetHasRecords();

                // Passing an empty string means that choosing a status clears any previously typed
                // text filter.
                await FiltrarPedidos(string.Empty);

                NotBusy();
                SetHasRecords();
            }
            catch (AppException exception)
            {
                NotBusy();
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", exception.Message, "OK");
                });
            }
        }
    }
}
