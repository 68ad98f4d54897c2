/*
 * Closed set of three re-registration statuses, each pairing a code with display text. Get scans
 * the private list for an exact, case-sensitive code match and returns null for an unknown or null
 * code.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Status of a student re-registration (statusRecad); Description is shown.
    /// </summary>
    public class StatusRecadastramentoEnum
    {
        public static readonly StatusRecadastramentoEnum EmAnalise = new StatusRecadastramentoEnum("EM_ANALISE", "Em análise");
        public static readonly StatusRecadastramentoEnum Aprovado = new StatusRecadastramentoEnum("APROVADO", "Aprovado");
        public static readonly StatusRecadastramentoEnum Recusado = new StatusRecadastramentoEnum("RECUSADO", "Recusado");

        /// <summary>
        /// Must stay below the three fields: static initializers run in source order, so placing
        /// the list above them would fill it with nulls.
        /// </summary>
        private static readonly List<StatusRecadastramentoEnum> _lista = new List<StatusRecadastramentoEnum>
        {
            EmAnalise, Aprovado, Recusado
        };

        private StatusRecadastramentoEnum(string code, string description)
        {
            Code = code;
            Description = description;
        }

        public string Code { get; }

        public string Description { get; }

        public static StatusRecadastramentoEnum Get(string code)
        {
            return _lista.FirstOrDefault(s => s.Code == code);
        }
    }
}
