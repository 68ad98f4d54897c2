/*
 * Wraps one message string and defines no other state or behaviour.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class AlterarStatusDTO
    {
        public string message { get; set; }
    }
}
