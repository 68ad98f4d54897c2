// Namespace Entities.Enums: PixViewModel (Application) reaches this type only through that using.
namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Pix payment result. Every value except Sucesso is text, including amount, expiry and
    /// date-time, so callers must parse them when they need numbers or dates.
    /// </summary>
    public class PagamentoPixDTO
    {
        public bool Sucesso { get; set; }
        public string IdTransacao { get; set; }
        public string ImagemQRcode { get; set; }
        public string TextoImagemQRcode { get; set; }
        public string TempoExpiracao { get; set; }
        public string Instituicao { get; set; }
        public string Valor { get; set; }
        public string DataHora { get; set; }
        public string Status { get; set; }
    }
}
