/*
 * Transport line with id, code, description and ticket validity in minutes.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class LinhaDTO
    {
        public int id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public int ticketExpirationMinutes { get; set; }
    }
}
