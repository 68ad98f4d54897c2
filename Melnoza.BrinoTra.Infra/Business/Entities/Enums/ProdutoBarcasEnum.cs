/*
 * Defines four fixed ferry product instances, each holding a long Code and a description; the
 * private constructor keeps the set closed.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Ferry products; Code is the product id (api/product/{Code}, ProdutoBarcasDTO.id).
    /// </summary>
    public class ProdutoBarcasEnum
    {
        public static readonly ProdutoBarcasEnum HoraMarcadaPedestre = new ProdutoBarcasEnum(1, "Hora Marcada Pedestre");
        public static readonly ProdutoBarcasEnum HoraMarcadaVeiculo = new ProdutoBarcasEnum(2, "Hora Marcada Veículo");
        public static readonly ProdutoBarcasEnum ReagendamentoHMPedestre = new ProdutoBarcasEnum(3, "Reagendamento Hora Marcada Pedestre");
        public static readonly ProdutoBarcasEnum ReagendamentoHMVeiculo = new ProdutoBarcasEnum(4, "Reagendamento Hora Marcada Veículo");

        /// <summary>
        /// Private, so the four static fields above are the only instances, and two instances with
        /// equal codes are never created.
        /// </summary>
        private ProdutoBarcasEnum(long code, string description)
        {
            Code = code;
            Description = description;
        }

        /// <summary>
        /// Code is a long even though the values assigned are only 1 to 4.
        /// </summary>
        public long Code { get; }

        public string Description { get; }
    }
}
