/*
 * Exchanges an access token string for a FacebookProfileDTO; it takes no urlBase or credentials
 * object.
 */
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface IFacebookRestService
    {
        Task<FacebookProfileDTO> GetFacebookProfile(string accessToken);
    }
}
