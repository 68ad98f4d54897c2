/*
 * Holds a result code, a message and a float CMMResult value.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class CMMVendaDTO
    {
        public int Codigo { get; set; }
        public string Mensagem { get; set; }
        public float CMMResult { get; set; }
    }
}
