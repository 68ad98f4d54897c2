/*
 * Empty type with no members; it carries no data.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class PassageiroDTO
    {
    }
}
