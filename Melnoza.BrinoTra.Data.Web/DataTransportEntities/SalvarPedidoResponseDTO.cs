/*
 * Holds Codigo and Mensagem, erros as plain strings, the PedidoId string and the EntidadeId int.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class SalvarPedidoResponseDTO
    {
        public int Codigo { get; set; }
        public string Mensagem { get; set; }
        public ICollection<string> erros { get; set; }
        public string PedidoId { get; set; }
        public int EntidadeId { get; set; }
    }
}
