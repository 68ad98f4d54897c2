/*
 * Ticket order with its items, trips and vehicle. These are followed by classification flags, a
 * scheduled-trip total and one selected item, all held alongside the received data.
 */
using System;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class PedidoTicketBarcasDTO
    {
        public string id { get; set; }
        public string status { get; set; }
        public string ticketEventStatus { get; set; }
        public string transactionId { get; set; }
        public bool isHoraMarcada { get; set; }
        public bool isVehicle { get; set; }
        public double taxValue { get; set; }
        public DateTime createDate { get; set; }
        public ICollection<PedidoBarcasItemDTO> items { get; set; }
        public ICollection<PedidoBarcasTripDTO> trip { get; set; }
        public PedidoBarcasVeiculoDTO vehicle { get; set; }

        /// <summary>
        /// Independent booleans; the type keeps no rule between them, so combinations such as
        /// IsBarcas and IsOnibus both true are possible.
        /// </summary>
        public bool IsBarcas { get; set; }
        public bool IsOnibus { get; set; }
        public bool IsHoraMarcadaVeiculo { get; set; }
        public bool IsHoraMarcadaPedestre { get; set; }
        public bool IsReagendamentoHMVeiculo { get; set; }
        public bool IsReagendamentoHMPedestre { get; set; }
        public bool Reagendado { get; set; }
        public bool ReagendadoNovamente { get; set; }
        public double ValorTotalHoraMarcada { get; set; }
        public PedidoBarcasItemDTO ItemPedidoTicket { get; set; }

        /// <summary>
        /// Shallow copy: items, trip, vehicle and ItemPedidoTicket remain the same instances, so
        /// editing one of those lists or objects also changes the source.
        /// </summary>
        public PedidoTicketBarcasDTO Clone()
        {
            return (PedidoTicketBarcasDTO)MemberwiseClone();
        }
    }

    public class PedidoBarcasVeiculoDTO
    {
        public string id { get; set; }
        public string plate { get; set; }
        public int brandId { get; set; }
        /// <summary>
        /// Nullable, unlike brandId, so a vehicle can have a brand with no model.
        /// </summary>
        public int? modelId { get; set; }
        public string desMarca { get; set; }
        public string desModelo { get; set; }
    }
}
