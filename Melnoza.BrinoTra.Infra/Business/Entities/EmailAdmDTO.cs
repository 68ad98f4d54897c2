/*
 * Holds a parameter id together with its name and value strings.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class EmailAdmDTO
    {
        public int id { get; set; }
        public string nomeParam { get; set; }
        public string valorParam { get; set; }
    }
}
