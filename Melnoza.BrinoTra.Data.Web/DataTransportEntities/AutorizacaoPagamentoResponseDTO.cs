/*
 * Carries a payment authorization result as a Success flag, message, codes, transaction id and
 * boleto URL, with a nested Rede3DSDTO; it has no notice collections or status flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class AutorizacaoPagamentoResponseDTO
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string AuthCode { get; set; }
        public string TransactionId { get; set; }
        public string UrlBoleto { get; set; }
        public string ResultCode { get; set; }
        public string ReturnMessage { get; set; }
        public Rede3DSDTO Rede3DS { get; set; }
    }
}
