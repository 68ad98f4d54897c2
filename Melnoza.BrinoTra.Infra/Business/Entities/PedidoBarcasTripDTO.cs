/*
 * Trip of an order: departure time, line id and line name.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class PedidoBarcasTripDTO
    {
        public DateTime tripTime { get; set; }
        public int linId { get; set; }
        public string desLine { get; set; }
    }
}
