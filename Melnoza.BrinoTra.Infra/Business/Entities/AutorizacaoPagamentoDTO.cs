/*
 * Carries the outcome of a payment authorisation: success flag, transaction ids, boleto URL,
 * returned message, 3DS data and a debit flag.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class AutorizacaoPagamentoDTO
    {
        public bool Sucesso { get; set; }
        /// <summary>
        /// TransactionId and idTransacao are separate strings, and nothing here keeps them equal.
        /// </summary>
        public string TransactionId { get; set; }
        public string idTransacao { get; set; }
        public string UrlBoleto { get; set; }
        public string ReturnMessage { get; set; }
        public Rede3DSDTO Rede3DS { get; set; }
        public bool RedeDebito { get; set; }
    }
}
