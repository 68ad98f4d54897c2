/*
 * Holds codigo and mensagem plus the nomeUsuario, nomeOrg and justificativa strings, all plain
 * auto-properties.
 */
namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class StatusPrimeiraViaResponseDTO
    {
        public int codigo { get; set; }
        public string mensagem { get; set; }
        public string nomeUsuario { get; set; }
        public string nomeOrg { get; set; }
        public string justificativa { get; set; }
    }
}
