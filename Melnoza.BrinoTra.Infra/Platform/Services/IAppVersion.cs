namespace Melnoza.BrinoTra.Infra.Platform.Services
{
    public interface IAppVersion
    {
        string GetAppVersion();

        /// <summary>
        /// The build string, e.g. "1.0.0.3": its next-to-last part names the client app and its
        /// end the environment (App.LoadAppVersion reads both).
        /// </summary>
        string GetBuild();
    }
}
