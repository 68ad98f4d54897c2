/*
 * Error payload that carries only a description text.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ErrorMessageDTO
    {
        public string description { get; set; }
    }
}
