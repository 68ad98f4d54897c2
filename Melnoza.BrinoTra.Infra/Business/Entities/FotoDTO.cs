/*
 * Photo response: a status code, a message and the image as raw bytes.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class FotoDTO
    {
        public int codigo { get; set; }
        public string mensagem { get; set; }
        public byte[] foto { get; set; }
    }
}
