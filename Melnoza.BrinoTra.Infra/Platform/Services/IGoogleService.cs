/*
 * Contract with one member, Logout, ending the Google sign-in session.
 */
namespace Melnoza.BrinoTra.Infra.Platform.Services
{
    public interface IGoogleService
    {
        void Logout();
    }
}
