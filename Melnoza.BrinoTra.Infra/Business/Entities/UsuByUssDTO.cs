/*
 * Pairs two integers, usuId and orgId, with no further fields.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class UsuByUssDTO
    {
        public int usuId { get; set; }
        public int orgId { get; set; }
    }
}
