/*
 * Card restriction reason with a numeric id and a description.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class MotivosRestricoesCartoesDTO
    {
        public int id { get; set; }
        public string descricao { get; set; }
    }
}
