/*
 * Settings for cas: two URLs, a user name and password, and a database number.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ParametrosCasDTO
    {
        public string CasUrl { get; set; }
        public string CasCadastrosOperacionaisUrl { get; set; }
        public string CasUsername { get; set; }
        public string CasPassword { get; set; }
        public int CasDatabase { get; set; }
    }
}
