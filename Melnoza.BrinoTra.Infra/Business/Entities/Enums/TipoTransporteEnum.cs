namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Transport kind; Code is the tipoTransporte query value of the ticket service.
    /// </summary>
    public class TipoTransporteEnum
    {
        public static readonly TipoTransporteEnum Onibus = new TipoTransporteEnum("ONIBUS");
        public static readonly TipoTransporteEnum Barcas = new TipoTransporteEnum("BARCAS");

        private TipoTransporteEnum(string code)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
