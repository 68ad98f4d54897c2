/*
 * Internal response shape holding only Codigo, Mensagem and the pedidoId string.
 */
namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    class SolicitarBloqueioCartaoResponseDTO
    {
        public int Codigo { get; set; }

        public string Mensagem { get; set; }

        public string pedidoId { get; set; }
    }
}
