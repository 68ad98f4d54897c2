/*
 * Holds a vehicle's string Id and Plate with integer BrandId and ModelId; VeiculoPlacaDTO.Veiculo
 * carries one.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class VeiculoDTO
    {
        public string Id { get; set; }
        public string Plate { get; set; }
        public int BrandId { get; set; }
        public int ModelId { get; set; }
    }
}
