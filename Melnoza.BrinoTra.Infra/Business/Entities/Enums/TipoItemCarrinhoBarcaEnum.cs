/*
 * Cart item kinds; implicit values run from 0 (Veiculo) to 4 (Passageiro).
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    public enum TipoItemCarrinhoBarcaEnum
    {
        Veiculo,
        VeiculoFilaVirtual,
        Motorista,
        Condutor,
        Passageiro
    }
}
