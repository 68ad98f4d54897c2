/*
 * Splits a date into year, month and day strings and does no validation.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class DataReagendamentoDTO
    {
        public string ano { get; set; }
        public string mes { get; set; }
        public string dia { get; set; }
    }
}
