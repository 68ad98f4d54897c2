namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Social login network. Descricao prefixes the social login ("Facebook_{id}") and, upper
    /// case, is sent as redeSocial.
    /// </summary>
    public class RedeSocialEnum
    {
        public static readonly RedeSocialEnum Nenhum = new RedeSocialEnum(0, "Nenhum");
        public static readonly RedeSocialEnum Facebook = new RedeSocialEnum(1, "Facebook");
        public static readonly RedeSocialEnum Google = new RedeSocialEnum(2, "Google");

        private RedeSocialEnum(int codigo, string descricao)
        {
            Codigo = codigo;
            Descricao = descricao;
        }

        public int Codigo { get; }

        public string Descricao { get; }
    }
}
