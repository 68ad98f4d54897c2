/*
 * Statement entry for a user's card, with timestamp, origin, line, sale point, debit type, card
 * data, amount and resulting balance.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ExtratoUsuarioDTO
    {
        /// <summary>
        /// Nullable, unlike the other numbers, so a missing id stays null instead of reading as 0.
        /// </summary>
        public long? id { get; set; }
        public DateTime dataHora { get; set; }
        public string origem { get; set; }
        public string linha { get; set; }
        public int pontoVendaId { get; set; }
        public ExtratoUsuarioTipoDebitoDTO tipoDebito { get; set; }
        public string tipoCartao { get; set; }
        public string numeroSerieCartao { get; set; }
        public double valor { get; set; }
        public double saldo { get; set; }
    }

    public class ExtratoUsuarioTipoDebitoDTO
    {
        public int codigo { get; set; }
    }
}
