/*
 * Holds an integer statusCartao and the bloqueiaRecadastro flag, with no behaviour.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class CardHistoryDTO
    {
        public int statusCartao { get; set; }
        public bool bloqueiaRecadastro { get; set; }
    }
}
