/*
 * Holds codigo, imagem and texto strings; UsuarioAutenticadoDTO.templates carries a collection of
 * these.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class TemplateDTO
    {
        public string codigo { get; set; }
        public string imagem { get; set; }
        public string texto { get; set; }
    }
}
