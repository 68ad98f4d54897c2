/*
 * Wrapper that holds a single integer id.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class PesIdDTO
    {
        public int id { get; set; }
    }
}
