/*
 * Groups an Id, a PracaId and the login data, which is either a username and password or a social
 * id and token, alongside a flag for social login.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class AppCacheDTO
    {
        public Guid Id { get; set; }
        public int PracaId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool LoginSocialHabilitado { get; set; }
        public string SocialId { get; set; }
        public string SocialToken { get; set; }
    }
}
