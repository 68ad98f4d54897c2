/*
 * Declares the REST contract for fees. One call lists the fees configured for an order type. The
 * other two return a computed fee from an order total and its per-item values, optionally narrowed
 * by card type and, in the last one, by payment type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface ITaxaRestService
    {
        Task<IEnumerable<TaxaDTO>> ConsultarTaxas(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido);

        Task<TaxaCalculadaDTO> CalcularTaxas(string urlBase, PracaSegurancaDTO pracaSeguranca, double valorTotal, ICollection<double> valorItens, TipoPedidoEnum tipoPedido, int? cartaoTipoId);

        Task<TaxaCalculadaDTO> CalcularTaxasPorTipoPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, double valorTotal, ICollection<double> valorItens, TipoPedidoEnum tipoPedido, int? cartaoTipoId, int tipoPagamento);
    }
}
