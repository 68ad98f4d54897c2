/*
 * Holds a parameter's id, its active flag and its string value.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ConsumerParameterDTO
    {
        public int id { get; set; }
        public bool active { get; set; }
        public string value { get; set; }
    }
}
