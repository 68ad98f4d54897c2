/*
 * Holds the numeric result code and message returned for adding a card.
 */
namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class AdicionarCartaoResponseDTO
    {
        public int Codigo { get; set; }
        public string Mensagem { get; set; }
    }
}
