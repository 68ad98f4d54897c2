/*
 * Error payload holding a description and the key of its source.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ErrorDTO
    {
        public string description { get; set; }
        public string sourceKey { get; set; }
    }
}
