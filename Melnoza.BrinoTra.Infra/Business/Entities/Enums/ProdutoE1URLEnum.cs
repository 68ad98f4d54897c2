namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Products listed in funcionalidade.produtos; Code is matched with produto.
    /// </summary>
    public class ProdutoE1URLEnum
    {
        public static readonly ProdutoE1URLEnum CadastrosOperacionais = new ProdutoE1URLEnum("CADASTROS_OPERACIONAIS");

        private ProdutoE1URLEnum(string code)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
