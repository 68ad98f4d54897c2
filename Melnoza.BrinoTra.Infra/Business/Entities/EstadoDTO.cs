/*
 * State entry with a numeric id and a name. ToString returns the name, or an empty string when the
 * name is null.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class EstadoDTO
    {
        public int id { get; set; }
        public string descricao { get; set; }

        // Pickers without ItemDisplayBinding show ToString().
        public override string ToString()
        {
            return descricao ?? string.Empty;
        }
    }
}
