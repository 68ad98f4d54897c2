/*
 * Vehicle model with an id, a name and a group. ToString shows the name for pickers, and the group
 * gives the passenger capacity and the card type tied to the model.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ModeloVeiculoDTO
    {
        public int id { get; set; }
        public string descricao { get; set; }
        public GrupoVeiculoDTO grupoVeiculo { get; set; }

        // Pickers without ItemDisplayBinding show ToString().
        public override string ToString()
        {
            return descricao ?? string.Empty;
        }
    }

    public class GrupoVeiculoDTO
    {
        public int quantidadePassageiros { get; set; }
        public TipoCartaoPedidoTicketDTO tipoCartao { get; set; }
    }
}
