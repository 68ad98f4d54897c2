/*
 * Holds one entry returned by IPracaRestService, pairing the raw string with a PracaSegurancaDTO
 * that is set separately.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class PracaDTO
    {
        public int id { get; set; }
        public string descricao { get; set; }
        public string host { get; set; }
        public string raw { get; set; }
        public string termoUso { get; set; }

        public PracaSegurancaDTO RawDescriptografado { get; set; }

        // Pickers without ItemDisplayBinding show ToString().
        public override string ToString()
        {
            // A null descricao yields "" instead of null, so ToString never returns null.
            return descricao ?? string.Empty;
        }
    }
}
