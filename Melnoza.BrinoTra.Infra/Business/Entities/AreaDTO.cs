/*
 * Describes one card area with its card type, recharge permission, priority and area types,
 * entity, balance and status.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class AreaDTO
    {
        public int TipoCartaoId { get; set; }
        public string TipoCartaoDesc { get; set; }
        public bool PermiteRecarga { get; set; }
        public int TipoPrioritario { get; set; }
        public int TipoArea { get; set; }
        public int EntidadeId { get; set; }
        public double Saldo { get; set; }
        /// <summary>
        /// The balance update time is kept as a string rather than a DateTime, so nothing here
        /// parses it.
        /// </summary>
        public string dataAtualizacaoSaldo { get; set; }
        public string Status { get; set; }
    }
}
