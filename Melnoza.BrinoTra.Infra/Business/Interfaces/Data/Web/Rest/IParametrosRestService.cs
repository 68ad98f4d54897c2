/*
 * Declares an interface with no members, so implementing it requires nothing.
 */
namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface IParametrosRestService
    {
    }
}
