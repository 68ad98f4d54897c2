/*
 * Wraps a single integer id with no other data or behaviour.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class TiposPermitidoDTO
    {
        public int id { get; set; }
    }
}
