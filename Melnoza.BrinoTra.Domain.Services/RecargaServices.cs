/*
 * Builds lists of recharge orders and user statements from a remote REST service, and passes most
 * other requests (cards, fees, payments, photos, service values) straight through to that service.
 * A local repository holds one boleto URL per order id. SalvarPedidoBoletoLocal writes that URL
 * and ListarPedidosRecarga reads it back into the remote orders, so the URL appears in listings
 * only after it has been saved locally. The list methods apply an optional status or origin filter
 * on the client side and then sort the result. Each public method wraps its body in a try/catch
 * that rethrows the same exception object to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.DB;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.GarbageCollector;

namespace Melnoza.BrinoTra.Domain.Services
{
    /// <summary>
    /// Domain service with two injected collaborators: a REST client for every remote call and a
    /// repository used only for the locally stored boleto URLs.
    /// </summary>
    public class RecargaServices : DisposableObject, IRecargaServices
    {
        /// <summary>
        /// Remote service client; every method except SalvarPedidoBoletoLocal and ajustaMesAno
        /// calls it.
        /// </summary>
        protected IRecargaRestServices _recargaRestServices;
        /// <summary>
        /// Local store of PedidoDTO records keyed by PedidoId; it is read in ListarPedidosRecarga
        /// and SalvarPedidoBoletoLocal.
        /// </summary>
        protected IPedidoRecargaRepository _pedidoRecargaRepository;

        /// <summary>
        /// Stores the dependencies as given, with no null checks, so a null argument only fails at
        /// its first use.
        /// </summary>
        public RecargaServices(IRecargaRestServices recargaRestServices, IPedidoRecargaRepository pedidoRecargaRepository)
        {
            _recargaRestServices = recargaRestServices;
            _pedidoRecargaRepository = pedidoRecargaRepository;
        }

        /// <summary>
        /// Returns the user's remote orders, filtered by the optional statuses, with locally saved
        /// boleto URLs merged in, sorted by PedidoId in descending order.
        /// </summary>
        public async Task<IEnumerable<PedidoDTO>> ListarPedidosRecarga(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string pedidoId, params StatusPedidoRecargaEnum[] statusPedidos)
        {
            try
            {
                // A null, empty or whitespace-only user id throws DomainValidationException before
                // any remote or repository call is made.
                if (String.IsNullOrEmpty(usuarioId) || String.IsNullOrWhiteSpace(usuarioId))
                    throw new DomainValidationException("Informe o usuário");

                // The remote call receives pedidoId unchanged; any narrowing by that id happens on
                // the remote side, not here.
                var pedidosBruto = await _recargaRestServices.ListarPedidosRecarga(urlBase, pracaSeguranca, usuarioId, pedidoId);
                // All stored records are loaded once and then matched in memory for each remote
                // order, instead of querying the repository once per order.
                var pedidosArmazenados = await _pedidoRecargaRepository.FindAllAsync();

                var listaRetorno = new List<PedidoDTO>();

                foreach (var pedido in pedidosBruto)
                {
                    // No statuses, or an empty params array, means no filter. Otherwise an order
                    // is kept when any given status has an Alias equal to the order's Status. For
                    // example, with two statuses passed, an order matching either one's Alias is
                    // kept.
                    if (statusPedidos == null || statusPedidos.Count() <= 0 || statusPedidos.Count(s => s.Alias.Equals(pedido.Status)) > 0)
                    {
                        // Takes the first stored record with the same PedidoId; any later
                        // duplicates in the store are ignored.
                        var boletoArmazenado = pedidosArmazenados.FirstOrDefault(p => p.PedidoId == pedido.PedidoId);

                        // Only a matching local record overwrites UrlBoleto. Without one, the
                        // order keeps whatever URL the remote service sent.
                        if (boletoArmazenado != null)
                            pedido.UrlBoleto = boletoArmazenado.UrlBoleto;

                        listaRetorno.Add(pedido);
                    }
                }

                // PedidoId is a string, so the sort is by text and not by number: "9" is listed
                // before "10" because '9' sorts after '1'.
                return listaRetorno.OrderByDescending(p => p.PedidoId);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Same filtering and sorting as ListarPedidosRecarga, but it uses the remote call that
        /// lists all orders, skips the user id check and merges no local boleto URLs.
        /// </summary>
        public async Task<IEnumerable<PedidoDTO>> ListarTodosPedidos(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId,
                                                                        string pedidoId, params StatusPedidoRecargaEnum[] statusPedidos)
        {
            try
            {

                var pedidosBruto = await _recargaRestServices.ListarTodosPedidos(urlBase, pracaSeguranca, usuarioId, pedidoId);

                var listaRetorno = new List<PedidoDTO>();

                foreach (var pedido in pedidosBruto)
                {
                    // Same rule as in ListarPedidosRecarga: a null or empty status list keeps
                    // every order, otherwise an order needs a status whose Alias matches.
                    if (statusPedidos == null || statusPedidos.Count() <= 0 || statusPedidos.Count(s => s.Alias.Equals(pedido.Status)) > 0)
                    {
                        listaRetorno.Add(pedido);
                    }
                }

                // Text ordering of PedidoId, as in ListarPedidosRecarga.
                return listaRetorno.OrderByDescending(p => p.PedidoId);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Passes the type id and card id to the remote service and returns its answer unchanged.
        /// </summary>
        public async Task<CMMVendaDTO> CMMMaximo(string urlBase, PracaSegurancaDTO pracaSeguranca, int tipId, int carId)
        {
            try
            {
                return await _recargaRestServices.CMMMaximo(urlBase, pracaSeguranca, tipId, carId);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Forwards every order field to the remote save call in the same order. No validation of
        /// value, fee, quantity or scheduling date is done here.
        /// </summary>
        public async Task<SalvarPedidoDTO> SalvarPedido(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string usuarioTransporteId,
                                                        int tipoCartao, int categoriaCartao, double valor, double taxa, int operacaoTaxa
                                                        , int quantidade, DateTime dataAgendamento, FormaPagamentoEnum formaPagamento)
        {
            try
            {
                return await _recargaRestServices.SalvarPedidoRecarga(urlBase, pracaSeguranca, usuarioId, usuarioTransporteId,
                    tipoCartao, categoriaCartao, valor, taxa, operacaoTaxa,
                    quantidade, dataAgendamento, formaPagamento);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Direct pass-through; the argument order must match SolicitarPrimeiraVia on the REST
        /// interface, because several of the parameters are ints and doubles of the same type that
        /// the compiler cannot tell apart.
        /// </summary>
        public async Task<SolicitarPrimeiraViaDTO> SolicitarPrimeiraVia(string urlBase, PracaSegurancaDTO pracaSeguranca, int usuarioId, int usuarioSistema,
                                                        int orgId, int id, double valorServico, double taxa, int operacaoTaxa,
                                                        TipoPedidoEnum tipoPedido, FormaPagamentoEnum formaPagamento, StatusPedidoEnum statusPedido)
        {
            try
            {
                return await _recargaRestServices.SolicitarPrimeiraVia(urlBase, pracaSeguranca, usuarioId, usuarioSistema, orgId, id, valorServico,
                                                                        taxa, operacaoTaxa, tipoPedido, formaPagamento, statusPedido);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Same arguments as SolicitarPrimeiraVia, but it calls the remote approval variant.
        /// </summary>
        public async Task<SolicitarPrimeiraViaDTO> SolicitarPrimeiraViaParaAprovar(string urlBase, PracaSegurancaDTO pracaSeguranca, int usuarioId, int usuarioSistema,
                                                        int orgId, int id, double valorServico, double taxa, int operacaoTaxa,
                                                        TipoPedidoEnum tipoPedido, FormaPagamentoEnum formaPagamento, StatusPedidoEnum statusPedido)
        {
            try
            {
                return await _recargaRestServices.SolicitarPrimeiraViaParaAprovacao(urlBase, pracaSeguranca, usuarioId, usuarioSistema, orgId, id, valorServico,
                                                                        taxa, operacaoTaxa, tipoPedido, formaPagamento, statusPedido);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Pass-through; formaPagamento is a plain int here, not FormaPagamentoEnum as in the
        /// first-copy requests.
        /// </summary>
        public async Task<SolicitarSegundaViaDTO> SolicitarSegundaVia(string urlBase, PracaSegurancaDTO pracaSeguranca, int usuarioId, int usuarioSistema, int orgId,
                                                                        int id, int idRestricao, double valorServico, double taxa, int operacaoTaxa, int formaPagamento, string cpf)
        {
            try
            {
                return await _recargaRestServices.SolicitarSegundaVia(urlBase, pracaSeguranca, usuarioId, usuarioSistema, orgId, id, idRestricao,
                                                                        valorServico, taxa, operacaoTaxa, formaPagamento, cpf);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Forwards the block request, including the restriction id and its description, unchanged.
        /// </summary>
        public async Task<SolicitarBloqueioCartaoDTO> SolicitarBloqueioCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, int usuarioId, int usuarioSistema,
                                                                              int carId, int idRestricao, string descricaoRestricao, double valorServico,
                                                                              double taxa, int operacaoTaxa, int formaPagamento)
        {
            try
            {
                return await _recargaRestServices.SolicitarBloqueioCartao(urlBase, pracaSeguranca, usuarioId, usuarioSistema, carId, idRestricao,
                                                                            descricaoRestricao, valorServico, taxa, operacaoTaxa, formaPagamento);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<ICollection<CartoesPermitidosParaPrimeiraViaDTO>> CartoesPermitidosParaPrimeiraVia(string urlBase, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                return await _recargaRestServices.CartoesPermitidosParaPrimeiraVia(urlBase, pracaSeguranca);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<ICollection<MotivosRestricoesCartoesDTO>> MotivosRestricoesCartoes(string urlBase, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                return await _recargaRestServices.MotivosRestricoesCartoes(urlBase, pracaSeguranca);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends the order id and payment token to the remote service and returns its confirmation
        /// as is.
        /// </summary>
        public async Task<ConfirmarPagamentoRecargaDTO> ConfirmarPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, int pedidoId, string tokenPagamento)
        {
            try
            {
                return await _recargaRestServices.ConfirmarPagamento(urlBase, pracaSeguranca, pedidoId, tokenPagamento);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Saves a boleto URL for an order only if no record exists yet for that id; a second call
        /// with a new URL leaves the first URL in place.
        /// </summary>
        public async Task SalvarPedidoBoletoLocal(string pedidoId, string urlBoleto)
        {
            try
            {
                // Filters by PedidoId and takes the first match, so an existing record of any kind
                // blocks the insert.
                var reg = (await _pedidoRecargaRepository.FindAsync(p => p.PedidoId == pedidoId)).FirstOrDefault();

                if (reg == null)
                {
                    await _pedidoRecargaRepository.InsertAsync(new PedidoDTO
                    {
                        PedidoId = pedidoId,
                        UrlBoleto = urlBoleto
                    });
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the user's remote statement entries, filtered by the optional origins and sorted
        /// by dataHora in descending order.
        /// </summary>
        public async Task<IEnumerable<ExtratoUsuarioDTO>> ExtratoUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, params StatusExtratoUsuarioEnum[] origem)
        {
            try
            {
                var listaSaldos = await _recargaRestServices.ExtratoUsuario(urlBase, pracaSeguranca, usuarioId);

                var listaRetorno = new List<ExtratoUsuarioDTO>();

                foreach (var Extrato in listaSaldos)
                {
                    // An empty or null origin list keeps every entry; otherwise an entry is kept
                    // when any origin's Descricao equals the entry's origem.
                    if (origem == null || origem.Count() <= 0 || origem.Count(s => s.Descricao.Equals(Extrato.origem)) > 0)
                    {
                        listaRetorno.Add(Extrato);
                    }
                }

                // Sorts the highest dataHora first; entries with equal values keep their filtered
                // order, because OrderByDescending is a stable sort.
                return listaRetorno.OrderByDescending(e => e.dataHora);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Sends the photo bytes for the given pesId to the remote service unchanged.
        /// </summary>
        public async Task<FotoDTO> salvarFoto(string urlBase, PracaSegurancaDTO pracaSeguranca, long pesId, byte[] foto)
        {
            try
            {
                return await _recargaRestServices.salvarFoto(urlBase, pracaSeguranca, pesId, foto);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<FotoDTO> buscarFoto(string urlBase, PracaSegurancaDTO pracaSeguranca, long pesId)
        {
            try
            {
                return await _recargaRestServices.buscarFoto(urlBase, pracaSeguranca, pesId);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Looks up the pesId for a usuId on the remote service; the result can be passed to
        /// salvarFoto and buscarFoto.
        /// </summary>
        public async Task<PesIdDTO> consultarPesId(string urlBase, PracaSegurancaDTO pracaSeguranca, long usuId)
        {
            try
            {
                return await _recargaRestServices.consultarPesId(urlBase, pracaSeguranca, usuId);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<ValorServicoDTO> ValorServico(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido)
        {
            try
            {
                return await _recargaRestServices.ValorServico(urlBase, pracaSeguranca, tipoPedido);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the remote service's boolean as is; the local false default is always replaced
        /// by the awaited value.
        /// </summary>
        public async Task<bool> ListaFrequente(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId)
        {
            try
            {
                var retorno = false;
                var retFrequente = await _recargaRestServices.ListaFrequente(urlBase, pracaSeguranca, usuarioId);
                retorno = retFrequente;
                return retorno;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<ConsumerParameterDTO> ParamListaDeFrequentes(string urlBase, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                return await _recargaRestServices.ParamListaDeFrequentes(urlBase, pracaSeguranca);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Turns a date into a single month count so that two months can be compared or subtracted:
        /// year 10, month 3 gives 10*12+3 = 123, and year 10, month 12 gives 132, nine months
        /// later.
        /// </summary>
        private static int ajustaMesAno(DateTime d)
        {
            return d.Year * 12 + d.Month;
        }

        /// <summary>
        /// The remote call returns a sequence of charges; only the last one is returned, or null
        /// when the sequence is empty.
        /// </summary>
        public async Task<CobrancaDTO> buscarCobrancaDoPedido(string urlBase, PracaSegurancaDTO pracaSeguranca, long pedidoId)
        {
            try
            {
                return (await _recargaRestServices.buscarCobrancaDoPedido(urlBase, pracaSeguranca, pedidoId)).LastOrDefault();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public async Task<ConsumerParameterDTO> VerificarAreaPrioritaria(string urlBase, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                return await _recargaRestServices.VerificarAreaPrioritaria(urlBase, pracaSeguranca);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Pass-through status check for a first-copy item, identified by the user id and item
        /// order id strings.
        /// </summary>
        public async Task<StatusPrimeiraViaDTO> VerificarStatusPrimeiraVia(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuId, string itemPedidoId)
        {
            try
            {
                return await _recargaRestServices.VerificarStatusPrimeiraVia(urlBase, pracaSeguranca, usuId, itemPedidoId);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends the Base64 photo text to the remote service without urlBase or pracaSeguranca and
        /// returns the string it gets back.
        /// </summary>
        public async Task<string> verificarFoto(string photoBase64)
        {
            try
            {
                return await _recargaRestServices.verificarFoto(photoBase64);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
