/*
 * Pairs a profile identifier with the token that came with it.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class FacebookProfileDTO
    {
        public string Id { get; set; }
        public string Token { get; set; }
    }
}
