/*
 * Contract exposing a single Logout call for the Facebook sign-in.
 */
namespace Melnoza.BrinoTra.Infra.Platform.Services
{
    public interface IFacebookService
    {
        void Logout();
    }
}
