/*
 * Turns an access token string into a GoogleProfileDTO, with no base URL or credential arguments.
 */
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface IGoogleRestService
    {
        Task<GoogleProfileDTO> GetGoogleProfile(string accessToken);
    }
}
