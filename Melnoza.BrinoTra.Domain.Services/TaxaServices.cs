/*
 * Asks an injected REST service for the fees on an order and tidies the result before returning
 * it. Each public method turns its inputs into a total and a list of item amounts, and calls
 * either CalcularTaxas or CalcularTaxasPorTipoPagamento with a fixed TipoPedidoEnum value. It then
 * replaces a null detalhes list with an empty one and fills descricaoHumanizada on each detail.
 * The only shared state is the service reference set in the constructor, so the methods need no
 * particular call order.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Domain.Services
{
    /// <summary>
    /// Every method repeats the same pattern: build the amounts, call the service, then normalize
    /// detalhes. A change to that post-processing has to be made in all eight methods to keep
    /// results consistent.
    /// </summary>
    public class TaxaServices : ITaxaServices
    {
        /// <summary>
        /// Assigned only in the constructor and read by every method. Nothing here checks it for
        /// null, so a missing service only shows up when a method is first called.
        /// </summary>
        protected ITaxaRestService _pedidoRestService;

        public TaxaServices(ITaxaRestService pedidoRestService)
        {
            _pedidoRestService = pedidoRestService;
        }

        /// <summary>
        /// Sends one item per unit to CalcularTaxas with TipoPedidoEnum.Ticket and ticketId. For
        /// example, quantidade 3 and valorUnitario 2.5 give valorTotal 7.5 and itens [2.5, 2.5,
        /// 2.5].
        /// </summary>
        public async Task<TaxaCalculadaDTO> CalcularTaxaTicket(string urlBase, PracaSegurancaDTO pracaSeguranca, int quantidade, double valorUnitario, int ticketId)
        {
            // The total is quantidade converted to double times valorUnitario, so the int count
            // cannot overflow here. A quantidade of zero or less skips the loop, which sends an
            // empty item list with a total of 0 or a negative total.
            try
            {
                // Calcula o valor total sem taxas (sem arredondamento)
                double valorTotal = quantidade * valorUnitario;

                // Cria da lista de itens
                List<double> itens = new List<double>();
                for (int i = 0; i < quantidade; i++)
                {
                    itens.Add(valorUnitario);
                }

                // Calcula as taxas
                TaxaCalculadaDTO taxaCalculada = await _pedidoRestService.CalcularTaxas(urlBase, pracaSeguranca, valorTotal, itens, TipoPedidoEnum.Ticket, ticketId);

                // Garante que o objeto detalhes não seja nulo
                if (taxaCalculada.detalhes == null)
                {
                    // Callers can iterate detalhes without a null check, because it is always a
                    // list after this point.
                    taxaCalculada.detalhes = new List<DetalheTaxaDTO>();
                }
                foreach (DetalheTaxaDTO detalheTaxa in taxaCalculada.detalhes)
                {
                    // The two fields are joined with no separator. Whatever spacing or sign the
                    // result shows must already be present in operacao or descricao.
                    detalheTaxa.descricaoHumanizada = detalheTaxa.operacao + detalheTaxa.descricao;
                }

                // Retorna o resultado
                return taxaCalculada;
            }
            catch (Exception e)
            {
                // Rethrows the exception that was caught. Failures from the REST call or the
                // post-processing reach the caller as that exception.
                throw e;
            }
        }

        /// <summary>
        /// Builds the same total and per-unit item list as CalcularTaxaTicket. It calls
        /// CalcularTaxasPorTipoPagamento instead and also passes tipoPagamento, so the service can
        /// price by payment type.
        /// </summary>
        public async Task<TaxaCalculadaDTO> CalcularTaxaTicketPorPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, int quantidade, double valorUnitario, int ticketId, int tipoPagamento)
        {
            try
            {
                // Calcula o valor total sem taxas (sem arredondamento)
                double valorTotal = quantidade * valorUnitario;

                // Cria da lista de itens
                List<double> itens = new List<double>();
                for (int i = 0; i < quantidade; i++)
                {
                    itens.Add(valorUnitario);
                }

                // Calcula as taxas
                TaxaCalculadaDTO taxaCalculada = await _pedidoRestService.CalcularTaxasPorTipoPagamento(urlBase, pracaSeguranca, valorTotal, itens, TipoPedidoEnum.Ticket, ticketId, tipoPagamento);

                // Garante que o objeto detalhes não seja nulo
                if (taxaCalculada.detalhes == null)
                {
                    taxaCalculada.detalhes = new List<DetalheTaxaDTO>();
                }
                foreach (DetalheTaxaDTO detalheTaxa in taxaCalculada.detalhes)
                {
                    detalheTaxa.descricaoHumanizada = detalheTaxa.operacao + detalheTaxa.descricao;
                }

                // Retorna o resultado
                return taxaCalculada;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends a single item equal to the whole value, with TipoPedidoEnum.RecargaCartao and the
        /// nullable cartaoTipoId. cartaoTipoId goes in the argument slot where the ticket methods
        /// pass ticketId.
        /// </summary>
        public async Task<TaxaCalculadaDTO> CalcularTaxaRecarga(string urlBase, PracaSegurancaDTO pracaSeguranca, double valor, int? cartaoTipoId)
        {
            try
            {
                // Se o valor é zero retorna valorTaxa zero para não precisar calcular
                if (valor == 0)
                {
                    // A value of exactly 0 (or -0.0) returns without calling the service. The
                    // result still has the same shape, with an empty mensagem, valorTaxa 0 and an
                    // empty detalhes list. Any other value, including a negative one, goes to the
                    // service.
                    return new TaxaCalculadaDTO { mensagem = "", valorTaxa = 0, detalhes = new List<DetalheTaxaDTO>() };
                }

                // Calcula as taxas
                TaxaCalculadaDTO taxaCalculada = await _pedidoRestService.CalcularTaxas(urlBase, pracaSeguranca, valor, new List<double>() { valor }, TipoPedidoEnum.RecargaCartao, cartaoTipoId);

                // Garante que o objeto detalhes não seja nulo
                if (taxaCalculada.detalhes == null)
                {
                    taxaCalculada.detalhes = new List<DetalheTaxaDTO>();
                }
                foreach (DetalheTaxaDTO detalheTaxa in taxaCalculada.detalhes)
                {
                    detalheTaxa.descricaoHumanizada = detalheTaxa.operacao + detalheTaxa.descricao;
                }

                // Retorna o resultado
                return taxaCalculada;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Payment-type version of CalcularTaxaRecarga. It uses the same zero short-circuit and
        /// passes tipoPagamento to CalcularTaxasPorTipoPagamento.
        /// </summary>
        public async Task<TaxaCalculadaDTO> CalcularTaxaRecargaPorPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, double valor, int? cartaoTipoId, int tipoPagamento)
        {
            try
            {
                // Se o valor é zero retorna valorTaxa zero para não precisar calcular
                if (valor == 0)
                {
                    // This early return skips the service entirely, so tipoPagamento has no effect
                    // when valor is 0.
                    return new TaxaCalculadaDTO { mensagem = "", valorTaxa = 0, detalhes = new List<DetalheTaxaDTO>() };
                }

                // Calcula as taxas
                TaxaCalculadaDTO taxaCalculada = await _pedidoRestService.CalcularTaxasPorTipoPagamento(urlBase, pracaSeguranca, valor, new List<double>() { valor }, TipoPedidoEnum.RecargaCartao, cartaoTipoId, tipoPagamento);

                // Garante que o objeto detalhes não seja nulo
                if (taxaCalculada.detalhes == null)
                {
                    taxaCalculada.detalhes = new List<DetalheTaxaDTO>();
                }
                foreach (DetalheTaxaDTO detalheTaxa in taxaCalculada.detalhes)
                {
                    detalheTaxa.descricaoHumanizada = detalheTaxa.operacao + detalheTaxa.descricao;
                }

                // Retorna o resultado
                return taxaCalculada;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Uses TipoPedidoEnum.PrimeiraViaComRecarga with a single item equal to valor. Unlike the
        /// two recarga methods it has no zero check, so a valor of 0 still calls the service.
        /// </summary>
        public async Task<TaxaCalculadaDTO> CalcularTaxaPrimeiraViaComRecarga(string urlBase, PracaSegurancaDTO pracaSeguranca, double valor, int? cartaoTipoId)
        {
            try
            {
                // Calcula as taxas
                TaxaCalculadaDTO taxaCalculada = await _pedidoRestService.CalcularTaxas(urlBase, pracaSeguranca, valor, new List<double>() { valor }, TipoPedidoEnum.PrimeiraViaComRecarga, cartaoTipoId);

                // Garante que o objeto detalhes não seja nulo
                if (taxaCalculada.detalhes == null)
                {
                    taxaCalculada.detalhes = new List<DetalheTaxaDTO>();
                }
                foreach (DetalheTaxaDTO detalheTaxa in taxaCalculada.detalhes)
                {
                    detalheTaxa.descricaoHumanizada = detalheTaxa.operacao + detalheTaxa.descricao;
                }

                // Retorna o resultado
                return taxaCalculada;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Uses TipoPedidoEnum.BloquearViaCartao with one item equal to valor. A zero value is also
        /// sent to the service here.
        /// </summary>
        public async Task<TaxaCalculadaDTO> CalcularTaxaBloqueio(string urlBase, PracaSegurancaDTO pracaSeguranca, double valor, int? cartaoTipoId)
        {
            try
            {
                // Calcula as taxas
                TaxaCalculadaDTO taxaCalculada = await _pedidoRestService.CalcularTaxas(urlBase, pracaSeguranca, valor, new List<double>() { valor }, TipoPedidoEnum.BloquearViaCartao, cartaoTipoId);

                // Garante que o objeto detalhes não seja nulo
                if (taxaCalculada.detalhes == null)
                {
                    taxaCalculada.detalhes = new List<DetalheTaxaDTO>();
                }
                foreach (DetalheTaxaDTO detalheTaxa in taxaCalculada.detalhes)
                {
                    detalheTaxa.descricaoHumanizada = detalheTaxa.operacao + detalheTaxa.descricao;
                }

                // Retorna o resultado
                return taxaCalculada;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Uses TipoPedidoEnum.SegundaViaCartao, with the same single-item call and post-processing
        /// as CalcularTaxaBloqueio.
        /// </summary>
        public async Task<TaxaCalculadaDTO> CalcularTaxa2Via(string urlBase, PracaSegurancaDTO pracaSeguranca, double valor, int? cartaoTipoId)
        {
            try
            {
                // Calcula as taxas
                TaxaCalculadaDTO taxaCalculada = await _pedidoRestService.CalcularTaxas(urlBase, pracaSeguranca, valor, new List<double>() { valor }, TipoPedidoEnum.SegundaViaCartao, cartaoTipoId);

                // Garante que o objeto detalhes não seja nulo
                if (taxaCalculada.detalhes == null)
                {
                    taxaCalculada.detalhes = new List<DetalheTaxaDTO>();
                }
                foreach (DetalheTaxaDTO detalheTaxa in taxaCalculada.detalhes)
                {
                    detalheTaxa.descricaoHumanizada = detalheTaxa.operacao + detalheTaxa.descricao;
                }

                // Retorna o resultado
                return taxaCalculada;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Passes TipoPedidoEnum.PrimeriaViaCartao, spelled as the enum member is spelled. It
        /// builds a single-item list and, like the other card methods, has no zero short-circuit.
        /// </summary>
        public async Task<TaxaCalculadaDTO> CalcularTaxaPrimeiraVia(string urlBase, PracaSegurancaDTO pracaSeguranca, double valor, int? cartaoTipoId)
        {
            try
            {
                // Calcula as taxas
                TaxaCalculadaDTO taxaCalculada = await _pedidoRestService.CalcularTaxas(urlBase, pracaSeguranca, valor, new List<double>() { valor }, TipoPedidoEnum.PrimeriaViaCartao, cartaoTipoId);

                // Garante que o objeto detalhes não seja nulo
                if (taxaCalculada.detalhes == null)
                {
                    // Same normalization as in the other methods. If the service returned a null
                    // object instead of one with a null list, the check above throws, and the
                    // catch below rethrows that exception.
                    taxaCalculada.detalhes = new List<DetalheTaxaDTO>();
                }
                foreach (DetalheTaxaDTO detalheTaxa in taxaCalculada.detalhes)
                {
                    detalheTaxa.descricaoHumanizada = detalheTaxa.operacao + detalheTaxa.descricao;
                }

                // Retorna o resultado
                return taxaCalculada;
            }
            catch (Exception e)
            {
                // Same rethrow behaviour as in every other method of this class.
                throw e;
            }
        }
    }
}
