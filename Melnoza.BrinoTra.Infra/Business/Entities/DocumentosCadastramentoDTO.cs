/*
 * Pairs a document type id with the document's image, held as a string.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class DocumentosCadastramentoDTO
    {
        public int documentTypeId { get; set; }
        public string imagem { get; set; }
    }
}
