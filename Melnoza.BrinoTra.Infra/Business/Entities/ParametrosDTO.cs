/*
 * Parameters: terms-of-use text and two card type ids.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ParametrosDTO
    {
        public string termoUso { get; set; }
        public int tipoCartaoAvulsoId { get; set; }
        public int tipoCartaoHoraMarcadaId { get; set; }
    }
}
