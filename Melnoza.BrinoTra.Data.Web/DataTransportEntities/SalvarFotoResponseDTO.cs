/*
 * Holds a photo-save result: Codigo and Mensagem plus a PhotoDTO, which holds a raw byte array
 * image and the id and meaningfulNumber ints.
 */
namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class SalvarFotoResponseDTO
    {
        public int Codigo { get; set; }
        public string Mensagem { get; set; }
        public PhotoDTO photo { get; set; }
    }
    public class PhotoDTO
    {
        public int meaningfulNumber { get; set; }
        public int id { get; set; }
        public byte[] image { get; set; }
    }

}
