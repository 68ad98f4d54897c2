/*
 * Pairs an integer id with a card serial number string.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class Cartao
    {
        public int id { get; set; }
        public string cardSerialNumber { get; set; }
    }
}
