/*
 * Describes an appointment as a nested data tree: the root holds the attendance window and an
 * organisation, the organisation holds an address, the address holds a city, and the city holds a
 * state. Each level is a plain property bag with no logic, so every nested reference stays null
 * until something assigns it.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class AgendamentoRecadastramentoDTO
    {
        public AgendamentoOrganizacaoDTO organizacao { get; set; }
        /// <summary>
        /// inicioAtendimento and fimAtendimento are set independently, and nothing here checks that
        /// the start comes before the end.
        /// </summary>
        public DateTime inicioAtendimento { get; set; }
        public DateTime fimAtendimento { get; set; }
    }

    public class AgendamentoOrganizacaoDTO
    {
        public int id { get; set; }
        public string name { get; set; }
        public string phoneNumber { get; set; }
        public AgendamentoEnderecoDTO adress { get; set; }
    }

    public class AgendamentoEnderecoDTO
    {
        public string description { get; set; }
        public string number { get; set; }
        public string complement { get; set; }
        /// <summary>
        /// hasComplement is stored beside complement, and nothing here keeps the two consistent.
        /// </summary>
        public bool hasComplement { get; set; }
        public string neighborhood { get; set; }
        public string postalCode { get; set; }
        public AgendamentoCidadeDTO city { get; set; }
    }

    public class AgendamentoCidadeDTO
    {
        public string description { get; set; }
        public AgendamentoEstadoDTO state { get; set; }
    }

    public class AgendamentoEstadoDTO
    {
        public string description { get; set; }
    }
}
