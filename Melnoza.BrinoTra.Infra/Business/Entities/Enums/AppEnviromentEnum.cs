using System;

namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Environment. App.LoadAppVersion picks the one whose Codigo ends the build string.
    /// </summary>
    public class AppEnviromentEnum
    {
        private const string UrlBaseVariable = "MELNOZA_URL_BASE";
        private const string UrlBasePadrao = "http://127.0.0.1:5080";

        public static readonly AppEnviromentEnum DevExterno = new AppEnviromentEnum(1);
        public static readonly AppEnviromentEnum HomolExterno = new AppEnviromentEnum(2);
        public static readonly AppEnviromentEnum ProdExterno = new AppEnviromentEnum(3);

        private AppEnviromentEnum(int codigo)
        {
            Codigo = codigo;
        }

        public int Codigo { get; }

        /// <summary>
        /// Base URL of the praça directory. Every environment reads it from MELNOZA_URL_BASE
        /// (default http://127.0.0.1:5080, the local backend stand-in).
        /// </summary>
        public string UrlBase
        {
            get
            {
                var url = Environment.GetEnvironmentVariable(UrlBaseVariable);
                return string.IsNullOrWhiteSpace(url) ? UrlBasePadrao : url.TrimEnd('/');
            }
        }
    }
}
