/*
 * Serves as the domain layer for Onibus and Barcas ticket orders. Most public methods pass their
 * arguments to the ticket REST service and return its answer unchanged; the others add local
 * logic. The order queries fetch raw orders from the REST service, derive hora-marcada,
 * rescheduling and Onibus/Barcas flags on each order, and filter by status, transport and expiry.
 * They then return one cloned row per order item; the pending variant also asks the REST service
 * to generate tickets for pending items as it goes. Fare-line queries merge remote fares with the
 * user's favorite lines kept in a local repository, and generated tickets are stored and read back
 * through a second repository. Synchronous helpers compute prices, shopping carts and validity
 * windows and compare them with the current time; apart from the injected dependencies, no state
 * is kept between calls.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.DB;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Melnoza.BrinoTra.Infra.Library.GarbageCollector;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

#region Ticket/Services

namespace Melnoza.BrinoTra.Domain.Services
{
    #region TicketServices

    /// <summary>
    /// The four dependencies live in protected fields that are set only by the constructor within
    /// this class. Every method reads them per call, so instances keep no per-request data and all
    /// results come from the arguments, the REST services or the repositories.
    /// </summary>
    public class TicketServices : DisposableObject, ITicketServices
    {
        #region Propriedades

        /// <summary>
        /// Remote source for orders, fares, ticket generation, status changes and rescheduling;
        /// nearly every async method goes through it.
        /// </summary>
        protected ITicketRestService _ticketRestService;
        /// <summary>
        /// Local store of LinhaTarifaDTO records marked as favorites. It is queried by UsuarioId
        /// and Favorito, matched to remote lines by line.code, and written only by
        /// SalvarLinhaFavorita.
        /// </summary>
        protected ILinhasFavoritasRepository _linhasFavoritasRepository;
        /// <summary>
        /// Typed as ITaxaRestService despite the field name, and used only by ConsultarTaxa to
        /// fetch the fees for ticket orders.
        /// </summary>
        protected ITaxaRestService _pedidoRestService;
        /// <summary>
        /// Local store of generated tickets, keyed in queries by PedidoId; written by
        /// SalvarTicketsPedido and read by ObterTicketsPedido and ObterTicketPedido.
        /// </summary>
        protected ITicketRepository _ticketRepository;

        #endregion

        #region Construtor

        /// <summary>
        /// Stores the dependencies without checking for null. A missing dependency therefore shows
        /// up only as an exception inside the first method that uses it, not at construction.
        /// </summary>
        public TicketServices(ITicketRestService ticketRestService,
                              ILinhasFavoritasRepository linhasFavoritasRepository,
                              ITaxaRestService pedidoRestService,
                              ITicketRepository ticketRepository)
        {
            _ticketRestService = ticketRestService;
            _linhasFavoritasRepository = linhasFavoritasRepository;
            _pedidoRestService = pedidoRestService;
            _ticketRepository = ticketRepository;
        }

        #endregion

        #region Pedidos de Tickets

        /// <summary>
        /// Realiza a consulta dos pedidos aguardando atendimento dos tickets para Onibus e Barcas
        /// </summary>
        public async Task<IEnumerable<PedidoTicketBarcasDTO>> ConsultarPedidosTicketsAguardandoAtendimento(string urlBase,
                                                                                                           PracaSegurancaDTO pracaSeguranca,
                                                                                                           string usuarioId,
                                                                                                           bool vencidos,
                                                                                                           params StatusPedidoTicketEnum[] statusPedidos)
        {
            // Routes to the pending variant, which can trigger ticket generation on the server,
            // with Onibus transport and apenasOnibus set. The caller's statuses are forwarded as
            // the filter, so with no statuses given the array is empty and no order passes.
            try
            {
                //CONSULTA PEDIDOS PENDENTES
                return await ConsultarPedidosTicketsPendentes(urlBase, pracaSeguranca, usuarioId, null, vencidos, true, false, TipoTransporteEnum.Onibus, null, null, statusPedidos);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza a consulta dos pedidos de tickets ONIBUS
        /// </summary>
        public async Task<IEnumerable<PedidoTicketBarcasDTO>> ConsultarPedidosTicketsOnibus(string urlBase,
                                                                                            PracaSegurancaDTO pracaSeguranca,
                                                                                            string usuarioId,
                                                                                            bool vencidos,
                                                                                            params StatusPedidoTicketEnum[] statusPedidos)
        {
            try
            {
                // Same filters as the waiting-for-attendance query, but it uses the read-only core
                // method, so no ticket generation is triggered.
                return await ConsultarPedidosTickets(urlBase, pracaSeguranca, usuarioId, null, vencidos, true, false, TipoTransporteEnum.Onibus, null, null, statusPedidos);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza a consulta de um pedido de ticket BARCAS
        /// </summary>
        public async Task<PedidoTicketBarcasDTO> ConsultarPedidoTicketsBarcas(string urlBase,
                                                                               PracaSegurancaDTO pracaSeguranca,
                                                                               string usuarioId,
                                                                               string ticketId)
        {
            try
            {
                // Looks up a single Barcas order by ticketId with the expiry filter on and
                // apenasBarcas set. FirstOrDefault yields null when no row survives the filters,
                // so callers must handle a null order.
                return (await ConsultarPedidosTickets(urlBase, pracaSeguranca, usuarioId, null, true, false, true, TipoTransporteEnum.Barcas, null, ticketId)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza a consulta dos pedidos de tickets BARCAS
        /// </summary>
        public async Task<IEnumerable<PedidoTicketBarcasDTO>> ConsultarPedidosTicketsBarcas(string urlBase,
                                                                                             PracaSegurancaDTO pracaSeguranca,
                                                                                             string usuarioId,
                                                                                             int? tipoCartaoHoraMarcada,
                                                                                             bool vencidos,
                                                                                             params StatusPedidoTicketEnum[] statusPedidos)
        {
            try
            {
                // Barcas listing. tipoCartaoHoraMarcada is forwarded, but the Barcas/Onibus split
                // in the core method comes from the order's own hora-marcada flag.
                return await ConsultarPedidosTickets(urlBase, pracaSeguranca, usuarioId, tipoCartaoHoraMarcada, vencidos, false, true, TipoTransporteEnum.Barcas, null, null, statusPedidos);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Core read-only order query. It validates the user, fetches the raw orders for the
        /// transport code, and annotates each order in place with derived flags and the
        /// hora-marcada total. It then drops orders by status and transport, and expands each
        /// remaining order into one row per item. The public callers pass null for pedidoId and
        /// ticketId, so the "" defaults apply only when the arguments are omitted.
        /// </summary>
        private async Task<IEnumerable<PedidoTicketBarcasDTO>> ConsultarPedidosTickets(string urlBase,
                                                                               PracaSegurancaDTO pracaSeguranca,
                                                                               string usuarioId,
                                                                               int? tipoCartaoHoraMarcada,
                                                                               bool vencidos,
                                                                               bool apenasOnibus,
                                                                               bool apenasBarcas,
                                                                               TipoTransporteEnum tipoTransporte,
                                                                               string pedidoId = "",
                                                                               string ticketId = "",
                                                                               params StatusPedidoTicketEnum[] statusPedidos)
        {
            try
            {
                // IsNullOrWhiteSpace already covers null and empty, so any blank user id, for
                // example "   ", is rejected with a DomainValidationException before any remote
                // call is made.
                if (String.IsNullOrEmpty(usuarioId) || String.IsNullOrWhiteSpace(usuarioId))
                {
                    throw new DomainValidationException("Informe o usuário");
                }

                // The false flag and the transport code are fixed by this method; the pedidoId and
                // ticketId values are sent as received, null included.
                IEnumerable<PedidoTicketBarcasDTO> pedidosBruto = await _ticketRestService.ConsultarPedidosTickets(urlBase, pracaSeguranca, usuarioId, false, tipoTransporte.Code, pedidoId, ticketId);

                //RETORNO
                List<PedidoTicketBarcasDTO> pedidosRetorno = new List<PedidoTicketBarcasDTO>();

                // Orders are processed in the order the REST service returns them, and the flags
                // below are written onto the fetched DTOs themselves before any clone is made.
                foreach (PedidoTicketBarcasDTO pedido in pedidosBruto)
                {
                    //FILTRA PELO STATUS
                    if (statusPedidos != null && statusPedidos.Count(s => s.CodigoIngles.Equals(pedido.status)) == 0)
                    {
                        // An order is skipped when statusPedidos is non-null and none of its
                        // CodigoIngles values equals pedido.status exactly (case-sensitive). When
                        // a params argument is omitted the array is empty, not null, so every
                        // order is skipped; only an explicit null turns this filter off.
                        continue;
                    }

                    //ATUALIZA MODEL
                    //INDICADOR DE HM
                    pedido.IsHoraMarcadaVeiculo = pedido.isHoraMarcada && pedido.isVehicle;
                    // The two hora-marcada flags split on isVehicle, so exactly one of them is
                    // true whenever isHoraMarcada is true, and both are false otherwise.
                    pedido.IsHoraMarcadaPedestre = pedido.isHoraMarcada && !pedido.isVehicle;
                    // The rescheduling flags compare the upper-cased status, so they can match
                    // only when the CodigoIngles values contain no lowercase letters.
                    pedido.IsReagendamentoHMVeiculo = pedido.isHoraMarcada && pedido.isVehicle && (pedido.status.ToUpper().Equals(StatusPedidoTicketEnum.Reagendado.CodigoIngles) || pedido.status.ToUpper().Equals(StatusPedidoTicketEnum.ReagendadoNovamente.CodigoIngles));
                    pedido.IsReagendamentoHMPedestre = pedido.isHoraMarcada && !pedido.isVehicle && (pedido.status.ToUpper().Equals(StatusPedidoTicketEnum.Reagendado.CodigoIngles) || pedido.status.ToUpper().Equals(StatusPedidoTicketEnum.ReagendadoNovamente.CodigoIngles));

                    //INDICADOR DE BARCAS OU ONIBUS
                    pedido.IsBarcas = pedido.IsHoraMarcadaVeiculo || pedido.IsHoraMarcadaPedestre || pedido.IsReagendamentoHMVeiculo || pedido.IsHoraMarcadaPedestre;
                    // Because IsHoraMarcadaVeiculo or IsHoraMarcadaPedestre is true exactly when
                    // isHoraMarcada is, IsBarcas ends up equal to isHoraMarcada, and IsOnibus is
                    // always its opposite.
                    pedido.IsOnibus = !pedido.IsBarcas;

                    //INDICATIVO REAGENDADO/REAGENDADO NOVAMENTE
                    pedido.Reagendado = pedido.status.Equals(StatusPedidoTicketEnum.Reagendado.CodigoIngles);
                    // Unlike the rescheduling flags above, Reagendado and ReagendadoNovamente use
                    // a case-sensitive comparison against the raw status, so a status that differs
                    // only in case sets neither flag.
                    pedido.ReagendadoNovamente = pedido.status.Equals(StatusPedidoTicketEnum.ReagendadoNovamente.CodigoIngles);

                    //CALCULA VALOR TOTAL DA HM
                    if (pedido.IsBarcas && pedido.isHoraMarcada)
                    {
                        // Runs only for hora-marcada orders. It adds the value of every item
                        // except the last one, then adds the order's taxValue. Example: item
                        // values 30, 20 and 10 with taxValue 5 give 30 + 20 + 5 = 55. The sum is
                        // added with += to whatever ValorTotalHoraMarcada already holds on the
                        // DTO.
                        for (int i = 0; i < pedido.items.Count - 1; i++)
                        {
                            // ElementAt is used because items is accessed by position inside a
                            // counted loop; with one item or none the loop body never runs, and
                            // the total is just the tax.
                            pedido.ValorTotalHoraMarcada += pedido.items.ElementAt(i).value;
                        }

                        //INCLUI O VALOR DA TAXA NO VALOR TOTAL
                        pedido.ValorTotalHoraMarcada += pedido.taxValue;
                    }

                    // && binds tighter than ||, so this reads (apenasOnibus && IsBarcas) ||
                    // (apenasBarcas && IsOnibus). Orders dropped here have still been annotated
                    // above, but they never reach the result.
                    if (apenasOnibus && pedido.IsBarcas || apenasBarcas && pedido.IsOnibus)
                    {
                        continue;
                    }

                    //ADICIONA POR ITEM DO PEDIDO
                    foreach (PedidoBarcasItemDTO itemPedido in pedido.items)
                    {
                        // When vencidos is true, items whose ticketExpirationDate is earlier than
                        // the current UTC time are left out; other items of the same order are
                        // still returned.
                        if (vencidos)
                        {
                            // .Value throws InvalidOperationException if an item has no expiration
                            // date, so every item must carry one whenever vencidos is true.
                            if (itemPedido.ticketExpirationDate.Value < DateTime.UtcNow)
                            {
                                continue;
                            }
                        }

                        // Each row is the order's Clone() with the item's Clone() attached as
                        // ItemPedidoTicket. An order with three items, one of them expired and
                        // filtered out, therefore yields two rows.
                        PedidoTicketBarcasDTO pedidoSelecionado = pedido.Clone();
                        PedidoBarcasItemDTO itemSelecionado = itemPedido.Clone();

                        pedidoSelecionado.ItemPedidoTicket = itemSelecionado;

                        pedidosRetorno.Add(pedidoSelecionado);
                    }
                }

                // The list keeps the REST order of orders and, within each order, the order of its
                // items.
                return pedidosRetorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Mirrors ConsultarPedidosTickets step for step, with the same validation, flags,
        /// hora-marcada total, status and transport filters and per-item rows. The one addition is
        /// that each item whose status is "PENDING" makes the server generate the order's tickets
        /// before the row is built.
        /// </summary>
        private async Task<IEnumerable<PedidoTicketBarcasDTO>> ConsultarPedidosTicketsPendentes(string urlBase,
                                                                                               PracaSegurancaDTO pracaSeguranca,
                                                                                               string usuarioId,
                                                                                               int? tipoCartaoHoraMarcada,
                                                                                               bool vencidos,
                                                                                               bool apenasOnibus,
                                                                                               bool apenasBarcas,
                                                                                               TipoTransporteEnum tipoTransporte,
                                                                                               string pedidoId = "",
                                                                                               string ticketId = "",
                                                                                               params StatusPedidoTicketEnum[] statusPedidos)
        {
            try
            {
                if (String.IsNullOrEmpty(usuarioId) || String.IsNullOrWhiteSpace(usuarioId))
                {
                    throw new DomainValidationException("Informe o usuário");
                }

                IEnumerable<PedidoTicketBarcasDTO> pedidosBruto = await _ticketRestService.ConsultarPedidosTickets(urlBase, pracaSeguranca, usuarioId, false, tipoTransporte.Code, pedidoId, ticketId);

                //RETORNO
                List<PedidoTicketBarcasDTO> pedidosRetorno = new List<PedidoTicketBarcasDTO>();

                // Filtering and annotation below follow the same rules, including that an empty
                // statusPedidos array removes every order.
                foreach (PedidoTicketBarcasDTO pedido in pedidosBruto)
                {
                    //FILTRA PELO STATUS
                    if (statusPedidos != null && statusPedidos.Count(s => s.CodigoIngles.Equals(pedido.status)) == 0)
                    {
                        continue;
                    }

                    //ATUALIZA MODEL
                    //INDICADOR DE HM
                    pedido.IsHoraMarcadaVeiculo = pedido.isHoraMarcada && pedido.isVehicle;
                    pedido.IsHoraMarcadaPedestre = pedido.isHoraMarcada && !pedido.isVehicle;
                    pedido.IsReagendamentoHMVeiculo = pedido.isHoraMarcada && pedido.isVehicle && (pedido.status.ToUpper().Equals(StatusPedidoTicketEnum.Reagendado.CodigoIngles) || pedido.status.ToUpper().Equals(StatusPedidoTicketEnum.ReagendadoNovamente.CodigoIngles));
                    pedido.IsReagendamentoHMPedestre = pedido.isHoraMarcada && !pedido.isVehicle && (pedido.status.ToUpper().Equals(StatusPedidoTicketEnum.Reagendado.CodigoIngles) || pedido.status.ToUpper().Equals(StatusPedidoTicketEnum.ReagendadoNovamente.CodigoIngles));

                    //INDICADOR DE BARCAS OU ONIBUS
                    pedido.IsBarcas = pedido.IsHoraMarcadaVeiculo || pedido.IsHoraMarcadaPedestre || pedido.IsReagendamentoHMVeiculo || pedido.IsHoraMarcadaPedestre;
                    pedido.IsOnibus = !pedido.IsBarcas;

                    //INDICATIVO REAGENDADO/REAGENDADO NOVAMENTE
                    pedido.Reagendado = pedido.status.Equals(StatusPedidoTicketEnum.Reagendado.CodigoIngles);
                    pedido.ReagendadoNovamente = pedido.status.Equals(StatusPedidoTicketEnum.ReagendadoNovamente.CodigoIngles);

                    //CALCULA VALOR TOTAL DA HM
                    if (pedido.IsBarcas && pedido.isHoraMarcada)
                    {
                        for (int i = 0; i < pedido.items.Count - 1; i++)
                        {
                            pedido.ValorTotalHoraMarcada += pedido.items.ElementAt(i).value;
                        }

                        //INCLUI O VALOR DA TAXA NO VALOR TOTAL
                        pedido.ValorTotalHoraMarcada += pedido.taxValue;
                    }

                    if (apenasOnibus && pedido.IsBarcas || apenasBarcas && pedido.IsOnibus)
                    {
                        continue;
                    }

                    //ADICIONA POR ITEM DO PEDIDO
                    foreach (PedidoBarcasItemDTO itemPedido in pedido.items)
                    {
                        //GERA OS TICKETS DO PEDIDO CASO ELES AINDA NÃO FORAM GERADOS
                        if (itemPedido.status.Equals("PENDING"))
                        {
                            // Called once per pending item, so an order with two pending items
                            // sends two generation requests for the same pedido.id. The result is
                            // discarded and the order is not fetched again, so the returned rows
                            // still carry the data read before generation.
                            await GerarTicketsPedido(urlBase, pracaSeguranca, pedido.id);
                        }

                        // The expiry check comes after the generation call, so an expired pending
                        // item still triggers generation even though its row is then skipped.
                        if (vencidos)
                        {
                            if (itemPedido.ticketExpirationDate.Value < DateTime.UtcNow)
                            {
                                continue;
                            }
                        }

                        PedidoTicketBarcasDTO pedidoSelecionado = pedido.Clone();
                        PedidoBarcasItemDTO itemSelecionado = itemPedido.Clone();

                        pedidoSelecionado.ItemPedidoTicket = itemSelecionado;

                        pedidosRetorno.Add(pedidoSelecionado);
                    }
                }

                return pedidosRetorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Consulta a placa do veículo somente para exibição
        /// </summary>
        public async Task<VeiculoPlacaDTO> ConsultarVeiculo(string baseUrl, PracaSegurancaDTO pracaSeguranca, string placa)
        {
            try
            {
                // Passes the plate straight to the REST service; nothing is checked or stored
                // locally.
                VeiculoPlacaDTO veiculoPlaca = await _ticketRestService.ConsultarVeiculo(baseUrl, pracaSeguranca, placa);

                return veiculoPlaca;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Extrato de Tickets

        /// <summary>
        /// Realiza a consulta dos extratos de tickets da praça e cartão de acordo com o parâmetro apenasOnibus / apenasBarcas
        /// </summary>
        public async Task<IEnumerable<ItemExtratoTicketDTO>> ExtratoTicketsOnibus(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId)
        {
            try
            {
                // Passes no card type, so the comparison in ExtratoTickets is against null and
                // every ticket is flagged IsOnibus.
                IEnumerable<ItemExtratoTicketDTO> tickets = await ExtratoTickets(urlBase, pracaSeguranca, usuarioId, true, false, TipoTransporteEnum.Onibus, null);

                return tickets;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza a consulta dos extratos de tickets da praça e cartão de acordo com o parâmetro apenasOnibus / apenasBarcas
        /// </summary>
        public async Task<IEnumerable<ItemExtratoTicketDTO>> ExtratoTicketsBarcas(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, int? tipoCartaoHoraMarcada)
        {
            try
            {
                // The card type given here is the one that ExtratoTickets matches, together with
                // isVehicle, to flag a ticket as Barcas.
                IEnumerable<ItemExtratoTicketDTO> tickets = await ExtratoTickets(urlBase, pracaSeguranca, usuarioId, false, true, TipoTransporteEnum.Barcas, tipoCartaoHoraMarcada);

                return tickets;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the statement for the user and transport code, sets the Barcas/Onibus flags on
        /// each ticket, and returns the tickets ordered by saleDate, newest first.
        /// </summary>
        private async Task<IEnumerable<ItemExtratoTicketDTO>> ExtratoTickets(string urlBase,
                                                                             PracaSegurancaDTO pracaSeguranca,
                                                                             string usuarioId,
                                                                             bool apenasOnibus,
                                                                             bool apenasBarcas,
                                                                             TipoTransporteEnum tipoTransporte,
                                                                             int? tipoCartaoHoraMarcada)
        {
            try
            {
                // Same blank-user rule as the order queries: null, empty or whitespace-only ids
                // raise DomainValidationException before the remote call.
                if (String.IsNullOrEmpty(usuarioId) || String.IsNullOrWhiteSpace(usuarioId))
                {
                    throw new DomainValidationException("Informe o usuário");
                }

                // Only the transport code narrows the remote query; the card type is applied
                // locally when the flags are set.
                IEnumerable<ItemExtratoTicketDTO> ticketsBruto = await _ticketRestService.ExtratoTickets(urlBase, pracaSeguranca, usuarioId, tipoTransporte.Code);

                foreach (ItemExtratoTicketDTO ticket in ticketsBruto)
                {
                    // int == int? is false when tipoCartaoHoraMarcada is null, so with no card
                    // type no ticket is Barcas. Example: cardType.id 7, tipoCartaoHoraMarcada 7
                    // and isVehicle true make the ticket Barcas; the same ticket with isVehicle
                    // false is Onibus.
                    ticket.IsBarcas = ticket.cardType.id == tipoCartaoHoraMarcada && ticket.isVehicle;
                    ticket.IsOnibus = !ticket.IsBarcas;

                    if (apenasOnibus && ticket.IsBarcas || apenasBarcas && ticket.IsOnibus)
                    {
                        continue;
                    }
                }

                // OrderByDescending is deferred, so the sorting runs when the caller enumerates
                // the result.
                return ticketsBruto.OrderByDescending(e => e.saleDate);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Linhas

        /// <summary>
        /// Realiza a consulta das linhas Tarifas do passe ONIBUS com base na praça de segurança e linha
        /// </summary>
        public async Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifasOnibus(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string linha = null)
        {
            try
            {
                // No card type is passed for Onibus, so the REST query is driven by the security
                // square and the optional line alone.
                return await ConsultarLinhasTarifas(baseUrl, pracaSeguranca, usuarioId, linha, null);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza a consulta das linhas Tarifas do passe BARCAS com base na praça de segurança e linha
        /// </summary>
        public async Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifasBarcas(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string linha = null, int? tipoCartao = null)
        {
            try
            {
                // Forwards the optional card type to the shared fare-line method.
                return await ConsultarLinhasTarifas(baseUrl, pracaSeguranca, usuarioId, linha, tipoCartao);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Combines remote fare lines with the user's stored favorites. For each line it picks a
        /// display fare and marks the line as favorite when its code is stored, then returns all
        /// lines sorted by line code.
        /// </summary>
        private async Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifas(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string linha = null, int? tipoCartao = null)
        {
            try
            {
                // The user id is validated even though it is not sent to the REST service; it is
                // needed for the favorites query below.
                if (String.IsNullOrEmpty(usuarioId) || String.IsNullOrWhiteSpace(usuarioId))
                {
                    throw new DomainValidationException("Informe o usuário");
                }

                // usuarioId is not part of this request, so the remote fares are the same for
                // every user and only the favorite marks differ.
                IEnumerable<LinhaTarifaDTO> linhasBruto = await _ticketRestService.ConsultarLinhasTarifas(baseUrl, pracaSeguranca, linha, tipoCartao);

                // Only records with Favorito set count; a stored record with Favorito false leaves
                // the matching line unmarked.
                IEnumerable<LinhaTarifaDTO> linhasFavoritas = await _linhasFavoritasRepository.FindAsync(l => l.UsuarioId == usuarioId && l.Favorito);

                List<LinhaTarifaDTO> linhas = new List<LinhaTarifaDTO>();

                foreach (LinhaTarifaDTO linhaBruto in linhasBruto)
                {
                    // Tarifa is the first rate whose upper-cased card description is TICKET,
                    // TICKET 2D or AVULSO, and stays null when none matches. Unlike
                    // ConsultarLinhasTarifasPorTipo, TICKET AVULSO is not accepted here.
                    linhaBruto.Tarifa = linhaBruto.rates.FirstOrDefault(o => o.cardType.cardTypeDescription.ToUpper() == "TICKET" || o.cardType.cardTypeDescription.ToUpper() == "TICKET 2D" || o.cardType.cardTypeDescription.ToUpper() == "AVULSO");
                    // Favorites are matched by line.code alone. A match sets UsuarioId and
                    // Favorito on the remote DTO, which is then returned to the caller.
                    if (linhasFavoritas.FirstOrDefault(l => l.line.code == linhaBruto.line.code) != null)
                    {
                        linhaBruto.UsuarioId = usuarioId;
                        linhaBruto.Favorito = true;
                    }
                    linhas.Add(linhaBruto);
                }

                // Sorting is by line.code as a string, so "10" comes before "9".
                return linhas.OrderBy(l => l.line.code);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Listar linhas tarifas por tipo de cartão
        /// </summary>
        public async Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifasPorTipo(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string linha, string tipoCartao)
        {
            try
            {
                if (String.IsNullOrEmpty(usuarioId) || String.IsNullOrWhiteSpace(usuarioId))
                {
                    throw new DomainValidationException("Informe o usuário");
                }

                // Same flow as ConsultarLinhasTarifas, but the card type is a string passed to a
                // different REST endpoint, and the line filter is required rather than optional.
                IEnumerable<LinhaTarifaDTO> linhasBruto = await _ticketRestService.ConsultarLinhasTarifasPorTipo(baseUrl, pracaSeguranca, linha, tipoCartao);

                IEnumerable<LinhaTarifaDTO> linhasFavoritas = await _linhasFavoritasRepository.FindAsync(l => l.UsuarioId == usuarioId && l.Favorito);

                List<LinhaTarifaDTO> linhas = new List<LinhaTarifaDTO>();

                foreach (LinhaTarifaDTO linhaBruto in linhasBruto)
                {
                    // Accepts TICKET AVULSO in addition to the three descriptions used by
                    // ConsultarLinhasTarifas; the first rate matching any of the four wins.
                    linhaBruto.Tarifa = linhaBruto.rates.FirstOrDefault(o => o.cardType.cardTypeDescription.ToUpper() == "TICKET" || o.cardType.cardTypeDescription.ToUpper() == "TICKET 2D" || o.cardType.cardTypeDescription.ToUpper() == "TICKET AVULSO"  || o.cardType.cardTypeDescription.ToUpper() == "AVULSO");
                    if (linhasFavoritas.FirstOrDefault(l => l.line.code == linhaBruto.line.code) != null)
                    {
                        linhaBruto.UsuarioId = usuarioId;
                        linhaBruto.Favorito = true;
                    }
                    linhas.Add(linhaBruto);
                }

                return linhas.OrderBy(l => l.line.code);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Favorita/Desfavorita uma linha
        /// </summary>
        public async Task SalvarLinhaFavorita(string usuarioId, LinhaTarifaDTO linha)
        {
            try
            {
                // Looks up any stored record for this user and line code, whatever its Favorito
                // value, so at most one record per user and line is expected.
                LinhaTarifaDTO linhaFavorita = (await _linhasFavoritasRepository.FindAsync(l => l.UsuarioId == usuarioId && l.line.code == linha.line.code)).FirstOrDefault();

                // Inserts only when nothing is stored yet and the line is being favorited. The
                // given DTO is stored as received, so its UsuarioId must already equal usuarioId
                // or the lookup above will not find it later.
                if (linhaFavorita == null && linha.Favorito)
                {
                    await _linhasFavoritasRepository.InsertAsync(linha);
                }
                else if (linhaFavorita != null && linhaFavorita.Favorito && !linha.Favorito)
                {
                    // Deletes only a stored favorite that is being unfavorited. Favoriting an
                    // already stored line, or unfavoriting a line that is not stored, does
                    // nothing.
                    await _linhasFavoritasRepository.DeleteAsync(linhaFavorita);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Pedido de Ticket

        /// <summary>
        /// Realiza a solicitação do pedido do passe ONIBUS
        /// </summary>
        public async Task<NovoPedidoTicketDTO> SolicitarPedidoTicketOnibus(string baseUrl,
                                                                           PracaSegurancaDTO pracaSeguranca,
                                                                           string usuarioId,
                                                                           LinhaTarifaDTO linhaTarifa,
                                                                           int quantidade,
                                                                           double valor,
                                                                           double valorTaxa,
                                                                           FormaPagamentoEnum formaPagamento)
        {
            try
            {
                // Pass-through to the REST service; quantity, value and fee are sent as received
                // and not recomputed here.
                return await _ticketRestService.SolicitarPedidoTicketOnibus(baseUrl, pracaSeguranca, usuarioId, linhaTarifa, quantidade, valor, valorTaxa, formaPagamento);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza a solicitação do pedido do passe AVULSO
        /// </summary>
        public async Task<NovoPedidoTicketDTO> SolicitarPedidoTicketAvulso(string baseUrl,
                                                                           PracaSegurancaDTO pracaSeguranca,
                                                                           string usuarioId,
                                                                           LinhaTarifaDTO trecho,
                                                                           int quantidade,
                                                                           double valor,
                                                                           double valorTaxa,
                                                                           FormaPagamentoEnum formaPagamento,
                                                                           int tipoCartaoAvulso)
        {
            try
            {
                // Same pass-through for the single-ticket order, with tipoCartaoAvulso forwarded
                // as the card type.
                return await _ticketRestService.SolicitarPedidoTicketAvulso(baseUrl, pracaSeguranca, usuarioId, trecho, quantidade, valor, valorTaxa, formaPagamento, tipoCartaoAvulso);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza a solicitação do pedido do passe BARCAS HORA MARCADA
        /// </summary>
        public async Task<NovoPedidoTicketDTO> SolicitarPedidoTicketHoraMarcada(string baseUrl,
                                                                                PracaSegurancaDTO pracaSeguranca,
                                                                                string usuarioId,
                                                                                LinhaTarifaDTO trecho,
                                                                                ViagemDTO viagem,
                                                                                VeiculoPlacaDTO veiculoPlaca,
                                                                                TarifaBarcasDTO tarifaVeiculo,
                                                                                TarifaBarcasDTO tarifaPassageiro,
                                                                                int tipoCartaoHoraMarcada,
                                                                                int quantidade,
                                                                                double valor,
                                                                                double valorTaxa,
                                                                                FormaPagamentoEnum formaPagamento,
                                                                                int tipoTicketHoraMarcada)
        {
            try
            {
                // Every hora-marcada detail (trip, vehicle plate, both fares, card and ticket
                // types) is forwarded unchanged; no pricing is checked against
                // CalcularCarrinhoComprasHoraMarcada.
                return await _ticketRestService.SolicitarPedidoTicketHoraMarcada(baseUrl, pracaSeguranca, usuarioId, trecho, viagem, veiculoPlaca, tarifaVeiculo, tarifaPassageiro, tipoCartaoHoraMarcada, quantidade, valor, valorTaxa, formaPagamento, tipoTicketHoraMarcada);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza a solicitação de ressardimento do ticket
        /// </summary>
        public async Task<RessarcimentoTicketDTO> SolicitarRessarcimento(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string ticketId, MotivoRessarcimentoEnum motivo)
        {
            try
            {
                // Sends the refund request for a single ticket, with the chosen reason enum passed
                // through.
                return await _ticketRestService.SolicitarRessarcimento(baseUrl, pracaSeguranca, usuarioId, ticketId, motivo);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Retorna o campo Quantidade de dias para solicitar o Ressarcimento do ticket
        /// </summary>
        public async Task<RessarcimentoDTO> DiasRessarcimento(string baseUrl, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                // Returns the server's refund-window setting; nothing is cached, so each call is a
                // new request.
                return await _ticketRestService.DiasRessarcimento(baseUrl, pracaSeguranca);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Calcula o valor total do pedido de ticket sem a taxa
        /// </summary>
        public Task<double> CalcularValorPedidoTicketSemTaxa(LinhaTarifaDTO linhaTarifa, int quantidade, int quantidadeLimite)
        {
            // Multiplies the first rate whose upper-cased card description is TICKET, TICKET 2D,
            // AVULSO or TICKET AVULSO by quantidade. Example: rate 4.50 and quantidade 3 give
            // 13.50. If no rate matches, .rate is read on null and throws NullReferenceException;
            // quantidadeLimite is not used in the calculation.
            return Task.FromResult(linhaTarifa.rates.FirstOrDefault(o => o.cardType.cardTypeDescription.ToUpper() == "TICKET" || o.cardType.cardTypeDescription.ToUpper() == "TICKET 2D" || o.cardType.cardTypeDescription.ToUpper() == "AVULSO" || o.cardType.cardTypeDescription.ToUpper() == "TICKET AVULSO").rate * quantidade);
        }

        /// <summary>
        /// Calcula a validade do ticket
        /// </summary>
        public ValidadeTicketHoraMarcadaDTO CalcularValidadeTicketHoraMarcada(PedidoTicketBarcasDTO pedido, PedidoBarcasTripDTO viagem, LinhaTarifaDTO linha)
        {
            // Uses the line's first rate, whatever its card type, and throws
            // NullReferenceException if the line has no rates.
            TarifaDTO tarifa = linha.rates.FirstOrDefault();

            // When the card type expires by day, the window is the whole calendar day of the trip,
            // from 00:00:00 to 23:59:59, built with DateTimeKind.Unspecified; only viagem is read
            // in this branch.
            if (tarifa.cardType.expirationDay)
            {
                return new ValidadeTicketHoraMarcadaDTO()
                {
                    DataMinima = new DateTime(viagem.tripTime.Year, viagem.tripTime.Month, viagem.tripTime.Day, 0, 0, 0),
                    DataMaxima = new DateTime(viagem.tripTime.Year, viagem.tripTime.Month, viagem.tripTime.Day, 23, 59, 59)
                };
            }
            else
            {
                // Otherwise the window surrounds the item's ticketExpirationDate. Example:
                // expiration 14:00, ticketAnticipationMinutes 30 and ticketExpirationMinutes 15
                // give 13:30 to 14:15. This branch needs pedido.ItemPedidoTicket with an
                // expiration date and ignores viagem.
                return new ValidadeTicketHoraMarcadaDTO()
                {
                    DataMinima = pedido.ItemPedidoTicket.ticketExpirationDate.Value.AddMinutes(tarifa.cardType.ticketAnticipationMinutes * -1),
                    DataMaxima = pedido.ItemPedidoTicket.ticketExpirationDate.Value.AddMinutes(tarifa.cardType.ticketExpirationMinutes)
                };
            }
        }

        /// <summary>
        /// Indica se a hora marcada de barcas esta no período de utilização
        /// </summary>
        public bool ValidarTicketHoraMarcadaEstaPeriodoUtilizacao(ValidadeTicketHoraMarcadaDTO validadeTicketHoraMarcada)
        {
            // Both bounds are inclusive, and the current time and both limits go through the same
            // UTCToLocalTime conversion before they are compared.
            return DateTime.UtcNow.UTCToLocalTime(CultureInfo.CurrentCulture) >= validadeTicketHoraMarcada.DataMinima.UTCToLocalTime(CultureInfo.CurrentCulture) &&
                        DateTime.UtcNow.UTCToLocalTime(CultureInfo.CurrentCulture) <= validadeTicketHoraMarcada.DataMaxima.UTCToLocalTime(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Indica se a hora marcada de barcas ainda não passou do horário máximo de utilização
        /// </summary>
        public bool ValidarTicketHoraMarcadaExpirado(ValidadeTicketHoraMarcadaDTO validadeTicketHoraMarcada)
        {
            // Returns true while the current time has not passed DataMaxima; DataMinima is not
            // checked, so a ticket still before its window also returns true.
            return DateTime.UtcNow.UTCToLocalTime(CultureInfo.CurrentCulture) <= validadeTicketHoraMarcada.DataMaxima.UTCToLocalTime(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gera o ticket
        /// </summary>
        public async Task<GerarTicketDTO> GerarTicket(string urlBase, PracaSegurancaDTO pracaSeguranca, string linha, double valor, int tipoCartaoId, string transactionId)
        {
            try
            {
                // Pass-through; the transactionId is forwarded with the line, value and card type
                // to link the generated ticket on the server.
                return await _ticketRestService.GerarTicket(urlBase, pracaSeguranca, linha, valor, tipoCartaoId, transactionId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gera o ticket de reembolso
        /// </summary>
        public async Task<GerarTicketDTO> GerarTicketRefund(string urlBase, PracaSegurancaDTO pracaSeguranca, string linha, double valor, int tipoCartaoId, string transactionId)
        {
            try
            {
                // Same parameters as GerarTicket, sent to the refund endpoint instead.
                return await _ticketRestService.GerarTicketRefund(urlBase, pracaSeguranca, linha, valor, tipoCartaoId, transactionId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reemite o ticket
        /// </summary>
        public async Task<ReemitirTicketDTO> ReemitirTicket(string urlBase, PracaSegurancaDTO pracaSeguranca, string ticketId, string transactionId)
        {
            try
            {
                ReemitirTicketDTO reemissaoTicket = await _ticketRestService.ReemitirTicket(urlBase, pracaSeguranca, ticketId, transactionId);

                // Turns a response carrying the Erro status code into a DomainValidationException,
                // so callers get either a successful reissue or an exception.
                if (reemissaoTicket.statusCode == (int)RequestStatusResultEnum.Erro)
                {
                    throw new DomainValidationException("Não foi possível reemitir o ticket.");
                }

                return reemissaoTicket;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Calcula quanto tempo falta para o ticket expirar
        /// </summary>
        public async Task<TimeSpan> ObterTempoExpiracaoTicket(TicketDTO ticket, CultureInfo culture)
        {
            // Returns ExpirationDate minus the current UTC time, which is negative once the ticket
            // has expired. The method does not await anything and the culture argument is not
            // used.
            TimeSpan tempoExpiracao = ticket.ExpirationDate.Subtract(DateTime.UtcNow);
            return tempoExpiracao;
        }

        /// <summary>
        /// Calcula quanto tempo falta para o ticket expirar
        /// </summary>
        public async Task<TimeSpan> ObterTempoExpiracaoTicketHoraMarcada(TicketDTO ticket, CultureInfo culture)
        {
            // Same calculation, measured to the end of the hora-marcada window, so
            // ValidadeTicketHoraMarcada must already be set on the ticket.
            TimeSpan tempoExpiracao = ticket.ValidadeTicketHoraMarcada.DataMaxima.Subtract(DateTime.UtcNow);
            return tempoExpiracao;
        }

        /// <summary>
        /// Gera o(s) ticket(s) do pedido realizado
        /// </summary>
        public async Task<IEnumerable<TicketGeradoDTO>> GerarTicketsPedido(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId)
        {
            try
            {
                // Asks the server to generate all tickets of the order.
                // ConsultarPedidosTicketsPendentes calls this too and discards the result.
                return await _ticketRestService.GerarTicketsPedido(urlBase, pracaSeguranca, pedidoId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Salva o(s) ticket(s) do pedido realizado
        /// </summary>
        public async Task SalvarTicketsPedido(string pedidoId, ICollection<TicketGeradoDTO> tickets)
        {
            try
            {
                // Stamps pedidoId onto each ticket object the caller passed in and inserts the
                // tickets one at a time. If an insert fails, the tickets already inserted stay
                // stored, because this method removes none of them.
                foreach (TicketGeradoDTO ticket in tickets)
                {
                    ticket.PedidoId = pedidoId;
                    await _ticketRepository.InsertAsync(ticket);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtém o(s) ticket(s) do pedido realizado
        /// </summary>
        public async Task<IEnumerable<TicketGeradoDTO>> ObterTicketsPedido(string pedidoId)
        {
            try
            {
                // The tickets are filtered by PedidoId in the repository query; an unknown order
                // yields an empty sequence.
                return await _ticketRepository.FindAsync(t => t.PedidoId == pedidoId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtém o(s) ticket(s) do pedido e itemPedidoId realizado
        /// </summary>
        public async Task<TicketGeradoDTO> ObterTicketPedido(string pedidoId, string itemPedidoId)
        {
            try
            {
                // Filters by PedidoId in the repository query, then by orderItemId in memory, and
                // returns null when no ticket matches.
                return (await _ticketRepository.FindAsync(t => t.PedidoId == pedidoId)).Where(t => t.orderItemId == itemPedidoId).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Calcula o Carrinho de compras
        /// </summary>
        public CarrinhoCompraBarcasDTO CalcularCarrinhoComprasHoraMarcada(ModeloVeiculoDTO modelo,
                                                                           MarcaVeiculoDTO marca,
                                                                           int quantidadePassageiros,
                                                                           TarifaBarcasDTO tarifaVeiculo,
                                                                           TarifaBarcasDTO tarifaPassageiro,
                                                                           ProdutoBarcasDTO produtoBarcas)
        {
            // The product counts as rescheduling when its id equals the string form of either
            // rescheduling product code; rescheduling zeroes the item values and the purchase
            // value but not the fee.
            bool isReagendamento = produtoBarcas.id.Equals(ProdutoBarcasEnum.ReagendamentoHMVeiculo.Code.ToString()) || produtoBarcas.id.Equals(ProdutoBarcasEnum.ReagendamentoHMPedestre.Code.ToString());

            double valorTaxaVeiculo = 0;
            double valorTaxaPassageiro = 0;

            // In percentage mode the fee per fare is the fare plus productValue percent of it;
            // otherwise it is the fare plus a fixed productValue. Example: vehicle fare 100,
            // passenger fare 10 and 10 percent give 110 and 11. The passenger figure is per fare
            // and is not multiplied by the number of passengers.
            if (produtoBarcas.calculoPercentual)
            {
                valorTaxaVeiculo = tarifaVeiculo.valorTarifa + (tarifaVeiculo.valorTarifa * produtoBarcas.productValue / 100);
                valorTaxaPassageiro = tarifaPassageiro.valorTarifa + (tarifaPassageiro.valorTarifa * produtoBarcas.productValue / 100);
            }
            else
            {
                valorTaxaVeiculo = tarifaVeiculo.valorTarifa + produtoBarcas.productValue;
                valorTaxaPassageiro = tarifaPassageiro.valorTarifa + produtoBarcas.productValue;
            }

            // The vehicle item is described as model then make, always with quantity 1.
            ItemCarrinhoCompraBarcasDTO localtaria = new ItemCarrinhoCompraBarcasDTO(TipoItemCarrinhoBarcaEnum.Veiculo)
            {
                Descricao = modelo.descricao + " - " + marca.descricao,
                Quantidade = 1,
                Valor = isReagendamento ? 0 : tarifaVeiculo.valorTarifa
            };

            // The driver is always listed as one item with value 0, so it never changes the
            // totals.
            ItemCarrinhoCompraBarcasDTO condutor = new ItemCarrinhoCompraBarcasDTO(TipoItemCarrinhoBarcaEnum.Condutor)
            {
                Descricao = "Motorista",
                Quantidade = 1,
                Valor = 0
            };

            // The passenger item carries the fare times the number of passengers. Example: fare 10
            // and 2 passengers give 20, or 0 when rescheduling.
            ItemCarrinhoCompraBarcasDTO passageiro = new ItemCarrinhoCompraBarcasDTO(TipoItemCarrinhoBarcaEnum.Passageiro)
            {
                Descricao = "Passageiro",
                Quantidade = quantidadePassageiros,
                Valor = isReagendamento ? 0 : tarifaPassageiro.valorTarifa * quantidadePassageiros
            };

            // CARRINHO DE COMPRAS
            CarrinhoCompraBarcasDTO carrinho = new CarrinhoCompraBarcasDTO();
            carrinho.Itens = new List<ItemCarrinhoCompraBarcasDTO>();
            carrinho.Itens.Add(localtaria);
            carrinho.Itens.Add(condutor);
            carrinho.Itens.Add(passageiro);
            // ValorTaxa is the sum of the two fee figures computed above. Example: 110 + 11 = 121.
            carrinho.ValorTaxa = valorTaxaVeiculo + valorTaxaPassageiro;
            // Continuing the example without rescheduling, the items give 100 + 0 + 20 = 120 and
            // the total is 121 + 120 = 241. With rescheduling, ValorCompra is 0 and the total is
            // the fee alone, 121.
            carrinho.ValorCompra = isReagendamento ? 0 : carrinho.Itens.Sum(i => i.Valor);
            carrinho.ValorTotal = carrinho.ValorTaxa + carrinho.ValorCompra;

            return carrinho;
        }
        /// <summary>
        /// Monta o Carrinho de compras Para Hora marcada Veiculo
        /// </summary>
        public CarrinhoCompraBarcasDTO MontarCarrinhoPedidoHoraMarcadaVeiculo(PedidoTicketBarcasDTO pedido,
                                                                        ItensPedidoTicketVeiculoDTO itensPedido,
                                                                        bool primeiroReagendamento)
        {
            // Builds the cart from an existing order instead of fares. The vehicle value comes
            // from itensPedido.Veiculo and throws InvalidOperationException when it is null and
            // this is not the first rescheduling.
            ItemCarrinhoCompraBarcasDTO veiculo = new ItemCarrinhoCompraBarcasDTO(TipoItemCarrinhoBarcaEnum.Veiculo)
            {
                Descricao = pedido.vehicle.desModelo + " - " + pedido.vehicle.desMarca,
                Quantidade = 1,
                Valor = primeiroReagendamento ? 0 : itensPedido.Veiculo.Value
            };
            ItemCarrinhoCompraBarcasDTO condutor = new ItemCarrinhoCompraBarcasDTO(TipoItemCarrinhoBarcaEnum.Condutor);
            condutor.Descricao = "Motorista";
            condutor.Quantidade = 1;
            condutor.Valor = 0;
            ItemCarrinhoCompraBarcasDTO passageiro = new ItemCarrinhoCompraBarcasDTO(TipoItemCarrinhoBarcaEnum.Passageiro);
            passageiro.Descricao = "Passageiro";
            // The passenger count is one less than the number of entries in Passageiros, so 3
            // entries show as 2 passengers.
            passageiro.Quantidade = itensPedido.Passageiros.Count() - 1;
            if (primeiroReagendamento)
            {
                passageiro.Valor = 0;
            }
            else
            {
                // Adds the values of every passenger entry except the last. Example: values 10, 10
                // and 0 give 20, which with vehicle 100 and taxValue 5 makes ValorCompra 120 and
                // ValorTotal 125.
                for (int i = 0; i < itensPedido.Passageiros.Count - 1; i++)
                {
                    passageiro.Valor += itensPedido.Passageiros.ElementAt(i).Valor;
                }
            }
            // CARRINHO DE COMPRAS
            CarrinhoCompraBarcasDTO carrinho = new CarrinhoCompraBarcasDTO();
            carrinho.Itens = new List<ItemCarrinhoCompraBarcasDTO>();
            carrinho.Itens.Add(veiculo);
            carrinho.Itens.Add(condutor);
            carrinho.Itens.Add(passageiro);
            // On the first rescheduling the fee, purchase value and total are all forced to 0,
            // whatever the order holds.
            carrinho.ValorTaxa = primeiroReagendamento ? 0 : pedido.taxValue;
            carrinho.ValorCompra = primeiroReagendamento ? 0 : carrinho.Itens.Sum(i => i.Valor);
            carrinho.ValorTotal = primeiroReagendamento ? 0 : carrinho.ValorCompra + carrinho.ValorTaxa;

            return carrinho;
        }

        /// <summary>
        /// Consulta todas as taxas do ticket
        /// </summary>
        public async Task<IEnumerable<TaxaDTO>> ConsultarTaxa(string urlBase, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                // Asks the fee service for the fees of the Ticket order type only.
                return await _pedidoRestService.ConsultarTaxas(urlBase, pracaSeguranca, TipoPedidoEnum.Ticket);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Valida se ticket está expirado
        /// </summary>
        public bool ValidarTicketExpirado(DateTime ticketExpirationDate, DateTime dataHoraAtual, IFormatProvider culture)
        {
            // Returns true while the expiration date is later than the time passed in; the culture
            // argument is not used.
            return ticketExpirationDate > dataHoraAtual;
        }

        /// <summary>
        /// Realiza o adicionar a forma de pagamento ao pedido
        /// </summary>
        public async Task<bool> AdicionarPagamentoPedido(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, int formaPagamento, double valor)
        {
            try
            {
                // Pass-through; returns the server's boolean for attaching the payment method code
                // and value to the order.
                return await _ticketRestService.AdicionarPagamentoPedido(baseUrl, pracaSeguranca, pedidoId, formaPagamento, valor);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza a alteração do status do pedido para AGUARDANDO ATENDIMENTO
        /// </summary>
        public async Task<AlterarStatusDTO> AlterarStatusPedidoAguardandoAtendimento(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId)
        {
            try
            {
                // The status is sent as the literal "WAITING_FOR_ATTENDANCE" through the generic
                // status endpoint.
                return await _ticketRestService.AlterarStatusPedido(baseUrl, pracaSeguranca, pedidoId, "WAITING_FOR_ATTENDANCE");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza a alteração do status do pedido para Efetivado 
        /// </summary>
        public async Task<AlterarStatusDTO> AlterarStatusPedidoRessarcimentoEfetivado(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId)
        {
            try
            {
                // Uses the dedicated refund status endpoint with the literal "EFFECTED".
                return await _ticketRestService.AlterarStatusPedidoRessarcimentoEfetivado(baseUrl, pracaSeguranca, pedidoId, "EFFECTED");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Reagendamento
        /// <summary>
        /// Consultandar as datas para reagendamento de um pedido
        /// </summary>
        public async Task<ICollection<DataReagendamentoDTO>> ConsultarCalendarioReagendamento(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId)
        {
            try
            {
                // Returns the dates the server allows for rescheduling this order;
                // FiltrarViagensParaReagendamento uses them to select trips.
                return await _ticketRestService.ConsultarCalendarioReagendamento(baseUrl, pracaSeguranca, pedidoId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Filtra as viagens com base nas datas que o pedido pode ser reagendado
        /// </summary>
        public ICollection<ViagemDTO> FiltrarViagensParaReagendamento(ICollection<ViagemDTO> viagens, ICollection<DataReagendamentoDTO> datasReagendamento, DateTime dataPedido)
        {
            try
            {
                // Keeps the trips whose date appears in the allowed rescheduling dates, in their
                // original order; dataPedido is not read.
                List<ViagemDTO> listaRestorno = new List<ViagemDTO>();
                foreach (ViagemDTO viagem in viagens)
                {
                    // viagem.data is parsed with pt-BR conventions (day before month), so
                    // "05/03/2024" is 5 March; an unparsable date throws FormatException.
                    DateTime dataViagem = Convert.ToDateTime(viagem.data, new CultureInfo("pt-BR"));

                    // Year, month and day are compared as unpadded strings, so 5 March must appear
                    // as mes "3" and dia "5"; an entry stored as "03" or "05" does not match.
                    DataReagendamentoDTO dataDisponivel = datasReagendamento
                        .FirstOrDefault(d => d.ano.Equals(dataViagem.Year.ToString())
                                          && d.mes.Equals(dataViagem.Month.ToString())
                                          && d.dia.Equals(dataViagem.Day.ToString()));
                    // A trip is added only when a matching allowed date was found.
                    if (dataDisponivel != null && dataDisponivel != null)
                    {
                        listaRestorno.Add(viagem);
                    }
                }

                return listaRestorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Consultandar todos os itens do pedido
        /// </summary>
        public async Task<ItensPedidoTicketVeiculoDTO> ConsultarItensPedidoParaVeiculo(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId)
        {
            try
            {
                // Returns the order's vehicle and passenger items, the input
                // MontarCarrinhoPedidoHoraMarcadaVeiculo expects.
                return await _ticketRestService.ConsultarItensPedidoParaVeiculo(baseUrl, pracaSeguranca, pedidoId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adiciona Produto ao pedido 
        /// </summary>
        public async Task<AdicionarProdutoDTO> AdicionarProdutoPedidoTicket(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, StatusItemPedidoTicketEnum statusItemPedido, string produtoId, double valor)
        {
            try
            {
                // Only the item status Codigo is sent, not the whole enum object, together with
                // the product id and value.
                return await _ticketRestService.AdicionarProdutoPedidoTicket(baseUrl, pracaSeguranca, pedidoId, statusItemPedido.Codigo, produtoId, valor);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza o reagendamento do ticket
        /// </summary>
        public async Task<bool> ReagendarPedidoTicket(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, PedidoTicketBarcasDTO pedido, ViagemDTO viagem)
        {
            try
            {
                // Only the order id and trip id reach the server; the other fields of pedido and
                // viagem are not used.
                return await _ticketRestService.ReagendarPedidoTicket(baseUrl, pracaSeguranca, usuarioId, pedido.id, viagem.id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Valida se pode permitir o reagendamento do PedidoHoraMarcada
        /// </summary>
        public bool PodeReagendarPedidoHoraMarcada(PedidoTicketBarcasDTO pedidoTicket, DateTime dataHoraEmbarque)
        {
            // The current time goes through UTCToLocalTime, while dataHoraEmbarque is compared as
            // given, so the caller must supply the boarding time in that same local frame.
            DateTime dataHoraAtual = DateTimeExtensions.UTCToLocalTime(DateTime.UtcNow, CultureInfo.CurrentCulture);
            // Allowed when the upper-cased status equals the Atendido code or the Reagendado flag
            // set by the order queries is true, and boarding is strictly in the future. An order
            // rescheduled a second time has Reagendado false, so it qualifies only through the
            // Atendido status.
            return (pedidoTicket.status.ToUpper().Equals(StatusPedidoTicketEnum.Atendido.CodigoIngles) || pedidoTicket.Reagendado) && dataHoraEmbarque > dataHoraAtual;
        }

        /// <summary>
        /// Consultandar a data e hora atual
        /// </summary>
        public async Task<string> DataHoraAtual(string baseUrl, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                // Returns the server's current date and time as a string; parsing it is left to
                // the caller.
                return await _ticketRestService.DataHoraAtual(baseUrl, pracaSeguranca);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Valida se o ticket esta expirado
        /// </summary>
        public bool ValidarTicketExpirado(DateTime ticketExpirationDate, IFormatProvider culture)
        {
            // This overload compares against DateTime.Now (local machine time) rather than a
            // supplied time, and returns true while the expiration is still ahead; the culture
            // argument is not used.
            return ticketExpirationDate > DateTime.Now;
        }
        /// <summary>
        /// Retorna o campo em dias para analisar o pedido de ressarcimento
        /// </summary>
        public async Task<RessarcimentoDTO> DiasParaAnaliseRessarcimento(string baseUrl, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                // Returns the server's setting for the number of days a refund request is
                // analysed.
                return await _ticketRestService.DiasParaAnaliseRessarcimento(baseUrl, pracaSeguranca);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Realiza a alteração do status do PEDIDO PARA USADO 
        /// </summary>
        public async Task<AlterarStatusDTO> AlterarStatusPedidoUsado(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId)
        {
            try
            {
                // Same generic status endpoint as the waiting-for-attendance change, with the
                // literal "USED".
                return await _ticketRestService.AlterarStatusPedido(baseUrl, pracaSeguranca, pedidoId, "USED");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza a alteração do status do ITEM do PEDIDO
        /// </summary>
        public async Task<AlterarStatusDTO> AlterarStatusItemPedido(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, string status)
        {
            try
            {
                // The status string is forwarded verbatim, so callers must use the codes the
                // server accepts.
                return await _ticketRestService.AlterarStatusItemPedido(baseUrl, pracaSeguranca, pedidoId, status);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Realiza a solicitação do pedido do passe COMPLEMENTO de onibus/Barcas
        /// </summary>
        public async Task<NovoPedidoTicketDTO> SolicitarPedidoTicketOnibus(string baseUrl,
                                                                           PracaSegurancaDTO pracaSeguranca,
                                                                           string usuarioId,
                                                                           LinhaTarifaDTO linhaTarifa,
                                                                           int quantidade,
                                                                           double valor,
                                                                           double valorTaxa,
                                                                           FormaPagamentoEnum formaPagamento,
                                                                           long itemPedidoRessarcimento)
        {
            try
            {
                // Overload used for complementary orders; the only addition is the refunded order
                // item id, passed through unchanged.
                return await _ticketRestService.SolicitarPedidoTicketOnibus(baseUrl, pracaSeguranca, usuarioId, linhaTarifa, quantidade, valor, valorTaxa, formaPagamento, itemPedidoRessarcimento);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }

    #endregion
}

#endregion
