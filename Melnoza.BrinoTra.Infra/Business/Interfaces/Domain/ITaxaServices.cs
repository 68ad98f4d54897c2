/*
 * Declares fee calculations for tickets, top-ups, first and second copies, a first copy with
 * top-up, and card blocks, each returning a TaxaCalculadaDTO.
 */
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Domain
{
    public interface ITaxaServices
    {
        /// <summary>
        /// Ticket fees take a quantity, a unit value and a ticket id, while the other calculations
        /// take a single value and a nullable card type id.
        /// </summary>
        Task<TaxaCalculadaDTO> CalcularTaxaTicket(string urlBase, PracaSegurancaDTO pracaSeguranca, int quantidade, double valorUnitario, int ticketId);

        /// <summary>
        /// Each PorPagamento variant adds an int payment type to its base signature.
        /// </summary>
        Task<TaxaCalculadaDTO> CalcularTaxaTicketPorPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, int quantidade, double valorUnitario, int ticketId, int tipoPagamento);

        Task<TaxaCalculadaDTO> CalcularTaxaRecarga(string urlBase, PracaSegurancaDTO pracaSeguranca, double valor, int? cartaoTipoId);

        Task<TaxaCalculadaDTO> CalcularTaxaRecargaPorPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, double valor, int? cartaoTipoId, int tipoPagamento);

        Task<TaxaCalculadaDTO> CalcularTaxaPrimeiraViaComRecarga(string urlBase, PracaSegurancaDTO pracaSeguranca, double valor, int? cartaoTipoId);

        Task<TaxaCalculadaDTO> CalcularTaxaBloqueio(string urlBase, PracaSegurancaDTO pracaSeguranca, double valor, int? cartaoTipoId);

        Task<TaxaCalculadaDTO> CalcularTaxa2Via(string urlBase, PracaSegurancaDTO pracaSeguranca, double valor, int? cartaoTipoId);

        Task<TaxaCalculadaDTO> CalcularTaxaPrimeiraVia(string urlBase, PracaSegurancaDTO pracaSeguranca, double valor, int? cartaoTipoId);
    }
}
