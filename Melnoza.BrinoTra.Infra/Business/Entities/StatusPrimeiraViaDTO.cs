/*
 * Result of VerificarStatusPrimeiraVia: nomeUsuario, nomeOrg and justificativa, all strings.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class StatusPrimeiraViaDTO
    {
        public string nomeUsuario { get; set; }
        public string nomeOrg { get; set; }
        public string justificativa { get; set; }
    }
}
