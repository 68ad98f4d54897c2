/*
 * One element of ObterTarifasBarcas: a card type id paired with its double tariff value.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class TarifaBarcasDTO
    {
        public int tipoCartaoId { get; set; }
        public double valorTarifa { get; set; }
    }
}
