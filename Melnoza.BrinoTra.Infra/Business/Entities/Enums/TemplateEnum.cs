/*
 * Fixed set of five template codes with no lookup list, so callers compare Codigo directly.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Server templates; Codigo is matched case-insensitively with TemplateDTO.codigo.
    /// </summary>
    public class TemplateEnum
    {
        public static readonly TemplateEnum MPLogoCartao = new TemplateEnum("MPLogoCartao");
        public static readonly TemplateEnum TemplateInfoCharge = new TemplateEnum("TemplateInfoCharge");
        public static readonly TemplateEnum TemplateTicket = new TemplateEnum("TemplateTicket");
        public static readonly TemplateEnum TemplateInfoFotoRecadastramento = new TemplateEnum("TemplateInfoFotoRecadastramento");
        public static readonly TemplateEnum TemplateImgCardOrientation = new TemplateEnum("TemplateImgCardOrientation");

        /// <summary>
        /// Private, so no template codes can exist beyond the five static fields above.
        /// </summary>
        private TemplateEnum(string codigo)
        {
            Codigo = codigo;
        }

        public string Codigo { get; }
    }
}
