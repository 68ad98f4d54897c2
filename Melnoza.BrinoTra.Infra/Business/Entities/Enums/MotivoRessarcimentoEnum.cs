namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Refund reason; Descricao is sent as reason.
    /// </summary>
    public class MotivoRessarcimentoEnum
    {
        public static readonly MotivoRessarcimentoEnum Expired = new MotivoRessarcimentoEnum("EXPIRED");

        private MotivoRessarcimentoEnum(string descricao)
        {
            Descricao = descricao;
        }

        public string Descricao { get; }
    }
}
