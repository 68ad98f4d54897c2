/*
 * Holds a card type's id, name and several settings. Most of the settings are strings; only
 * permitePrimeiraViaNovamente is an int.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class CartoesPermitidosParaPrimeiraViaDTO
    {
        public string id { get; set; }
        public string nome { get; set; }
        public string flagVerificaAprovacao { get; set; }
        public int permitePrimeiraViaNovamente { get; set; }
        public string selecionaEscola { get; set; }
        public string valorOrganizacao { get; set; }
        public string verificarControleVisual { get; set; }
    }
}
