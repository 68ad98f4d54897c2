/*
 * Carries a single redirect URL string; the class adds no checks on its format.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class Rede3DSDTO
    {
        public string RedirectURL { get; set; }
    }
}
