/*
 * Declares nothing, so an instance holds no data.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class EnderecoCepDTO
    {
    }
}
