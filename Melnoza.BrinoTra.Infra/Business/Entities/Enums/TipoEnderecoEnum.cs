/*
 * Fixed set of address types, each pairing a numeric code with a label. ToString returns the
 * label, so bindings and string formatting show the text rather than the type name.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Address type of the Stone boleto (tipoEndereco); Nenhum is rejected by the domain.
    /// </summary>
    public class TipoEnderecoEnum
    {
        public static readonly TipoEnderecoEnum Nenhum = new TipoEnderecoEnum(0, "Nenhum");
        public static readonly TipoEnderecoEnum Residencial = new TipoEnderecoEnum(1, "Residencial");
        public static readonly TipoEnderecoEnum Comercial = new TipoEnderecoEnum(2, "Comercial");

        private TipoEnderecoEnum(int codigo, string descricao)
        {
            Codigo = codigo;
            Descricao = descricao;
        }

        public int Codigo { get; }

        public string Descricao { get; }

        /// <summary>
        /// For example, Comercial prints as "Comercial", not as its code 2.
        /// </summary>
        public override string ToString()
        {
            return Descricao;
        }
    }
}
