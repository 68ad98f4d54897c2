/*
 * Builds a closed set of gateway values as static instances of a class whose constructor is
 * private, so no other codes can be created. GetEnum scans the fixed list for the matching Codigo,
 * and instances can be compared by reference.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Payment gateway. Codigo is FormasPagamentoDTO.integrador.id and integracaoPagamento.id.
    /// </summary>
    public class IntegradorPagamentoEnum
    {
        public static readonly IntegradorPagamentoEnum Adyen = new IntegradorPagamentoEnum(1);
        public static readonly IntegradorPagamentoEnum Stone = new IntegradorPagamentoEnum(2);
        public static readonly IntegradorPagamentoEnum Cielo = new IntegradorPagamentoEnum(3);
        public static readonly IntegradorPagamentoEnum Rede = new IntegradorPagamentoEnum(4);

        private static readonly List<IntegradorPagamentoEnum> _lista = new List<IntegradorPagamentoEnum>
        {
            Adyen, Stone, Cielo, Rede
        };

        private IntegradorPagamentoEnum(int codigo)
        {
            Codigo = codigo;
        }

        public int Codigo { get; }

        public static IntegradorPagamentoEnum GetEnum(int codigo)
        {
            // Returns null for any code outside 1 to 4, so GetEnum(5) yields null and callers must
            // check the result before use.
            return _lista.FirstOrDefault(i => i.Codigo == codigo);
        }
    }
}
