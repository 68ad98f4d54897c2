/*
 * Pairs a profile identifier with a token; the id property here is lowercase.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class GoogleProfileDTO
    {
        public string id { get; set; }
        public string Token { get; set; }
    }
}
