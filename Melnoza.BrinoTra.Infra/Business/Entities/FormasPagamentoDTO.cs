/*
 * Payment method with its integrator and charge parameters. ToString shows the description, or an
 * empty string when it is null, so pickers can display it.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class FormasPagamentoDTO
    {
        public int id { get; set; }
        public string descricao { get; set; }
        public FormasPagamentoIntegradorDTO integrador { get; set; }
        /// <summary>
        /// A list, so one method can carry charge parameters for several banks, each entry keyed by
        /// idBanco.
        /// </summary>
        public List<FormasPagamentoParametroCobrancaDTO> parametroCobranca { get; set; }

        // Pickers without ItemDisplayBinding show ToString().
        public override string ToString()
        {
            return descricao ?? string.Empty;
        }
    }

    public class FormasPagamentoIntegradorDTO
    {
        public int id { get; set; }
        public string chaveCriptCliente { get; set; }
    }

    public class FormasPagamentoParametroCobrancaDTO
    {
        public int idBanco { get; set; }
        public string instrucaoPagamento { get; set; }
        public int qtdeDiasVencimento { get; set; }
    }
}
