namespace Melnoza.BrinoTra.Infra.Platform.Services
{
    /// <summary>
    /// The user a Google sign-in returned; the app only passes it along.
    /// </summary>
    public class GoogleUser
    {
    }
}
