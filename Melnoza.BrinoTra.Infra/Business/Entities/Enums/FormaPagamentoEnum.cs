using System.Collections.Generic;
using System.Linq;

namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Payment form. Codigo is FormasPagamentoDTO.id (the server's list) and the paymentType /
    /// tipoPagamentoId sent; CodigoMelnoza is what an order's charging.formaPagamento holds;
    /// Alias is the gateway's FPG for cards (PIX sends its Descricao).
    /// </summary>
    public class FormaPagamentoEnum
    {
        public static readonly FormaPagamentoEnum CartaoCredito = new FormaPagamentoEnum(1, "Cartão de Crédito", "CARTAO_CREDITO", "CREDITO");
        public static readonly FormaPagamentoEnum CartaoDebito = new FormaPagamentoEnum(2, "Cartão de Débito", "CARTAO_DEBITO", "DEBITO");
        public static readonly FormaPagamentoEnum Boleto = new FormaPagamentoEnum(3, "Boleto", "BOLETO", "BOLETO");
        public static readonly FormaPagamentoEnum PIX = new FormaPagamentoEnum(4, "PIX", "PIX", "PIX");
        public static readonly FormaPagamentoEnum LivreDeCobranca = new FormaPagamentoEnum(25, "Livre de Cobrança", "LIVRE_COBRANCA", "LIVRE_COBRANCA");

        private static readonly List<FormaPagamentoEnum> _lista = new List<FormaPagamentoEnum>
        {
            CartaoCredito, CartaoDebito, Boleto, PIX, LivreDeCobranca
        };

        private FormaPagamentoEnum(int codigo, string descricao, string codigoMelnoza, string alias)
        {
            Codigo = codigo;
            Descricao = descricao;
            CodigoMelnoza = codigoMelnoza;
            Alias = alias;
        }

        public int Codigo { get; }

        public string Descricao { get; }

        public string CodigoMelnoza { get; }

        public string Alias { get; }

        public static FormaPagamentoEnum GetEnum(int codigo)
        {
            return _lista.FirstOrDefault(f => f.Codigo == codigo);
        }

        /// <summary>
        /// Finds the form named by an order's charging.formaPagamento, which callers compare
        /// with CodigoMelnoza (cards) or Descricao (PIX).
        /// </summary>
        public static FormaPagamentoEnum GetEnumDescricao(string descricao)
        {
            return _lista.FirstOrDefault(f => f.Descricao == descricao || f.CodigoMelnoza == descricao);
        }
    }
}
