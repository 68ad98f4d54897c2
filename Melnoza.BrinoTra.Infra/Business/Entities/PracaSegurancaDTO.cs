/*
 * Bundles the four strings that the urlBase-based REST methods take as their pracaSeguranca
 * argument.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class PracaSegurancaDTO
    {
        public string Authorization { get; set; }
        public string AuthToken { get; set; }
        public string user { get; set; }
        public string cred { get; set; }
    }
}
