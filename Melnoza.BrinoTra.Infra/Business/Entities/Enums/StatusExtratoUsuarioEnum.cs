/*
 * Defines four fixed origins, each pairing the service code with a display label. They carry no
 * number and are compared by reference.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Origin of a card statement entry. Descricao is ExtratoUsuarioDTO.origem; Alias is shown.
    /// </summary>
    public class StatusExtratoUsuarioEnum
    {
        public static readonly StatusExtratoUsuarioEnum EVENTO_RECARGA = new StatusExtratoUsuarioEnum("EVENTO_RECARGA", "Recarga");
        public static readonly StatusExtratoUsuarioEnum EVENTO_UTILIZACAO = new StatusExtratoUsuarioEnum("EVENTO_UTILIZACAO", "Utilização");
        public static readonly StatusExtratoUsuarioEnum EVENTO_PDV = new StatusExtratoUsuarioEnum("EVENTO_PDV", "Ponto de Venda");
        public static readonly StatusExtratoUsuarioEnum BLOQUEIO_PASSAGEM = new StatusExtratoUsuarioEnum("BLOQUEIO_PASSAGEM", "Bloqueio de Passagem");

        /// <summary>
        /// Private, so these four are the only instances.
        /// </summary>
        private StatusExtratoUsuarioEnum(string descricao, string alias)
        {
            Descricao = descricao;
            Alias = alias;
        }

        public string Descricao { get; }

        public string Alias { get; }

        /// <summary>
        /// Gives Alias, so EVENTO_PDV shows as Ponto de Venda.
        /// </summary>
        public override string ToString()
        {
            return Alias;
        }
    }
}
