/*
 * Catalogue of the 27 federative units, each holding a numeric code kept as a string, a two-letter
 * abbreviation and a name. A private list fixes their order for ObterEstados, and both lookups
 * scan it linearly: GetEnum by exact code text, GetCodigo by abbreviation ignoring case. Each
 * lookup returns null when nothing matches, and ToString yields the full name for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Brazilian states. Codigo is the IBGE code, which is also the state id of the address
    /// service (EstadoDTO.id, CidadeDTO.estadoId); Sigla is the two-letter code.
    /// </summary>
    public class UFEnum
    {
        public static readonly UFEnum AC = new UFEnum("12", "AC", "Acre");
        public static readonly UFEnum AL = new UFEnum("27", "AL", "Alagoas");
        public static readonly UFEnum AP = new UFEnum("16", "AP", "Amapá");
        public static readonly UFEnum AM = new UFEnum("13", "AM", "Amazonas");
        public static readonly UFEnum BA = new UFEnum("29", "BA", "Bahia");
        public static readonly UFEnum CE = new UFEnum("23", "CE", "Ceará");
        public static readonly UFEnum DF = new UFEnum("53", "DF", "Distrito Federal");
        public static readonly UFEnum ES = new UFEnum("32", "ES", "Espírito Santo");
        public static readonly UFEnum GO = new UFEnum("52", "GO", "Goiás");
        public static readonly UFEnum MA = new UFEnum("21", "MA", "Maranhão");
        public static readonly UFEnum MT = new UFEnum("51", "MT", "Mato Grosso");
        public static readonly UFEnum MS = new UFEnum("50", "MS", "Mato Grosso do Sul");
        public static readonly UFEnum MG = new UFEnum("31", "MG", "Minas Gerais");
        public static readonly UFEnum PA = new UFEnum("15", "PA", "Pará");
        public static readonly UFEnum PB = new UFEnum("25", "PB", "Paraíba");
        public static readonly UFEnum PR = new UFEnum("41", "PR", "Paraná");
        public static readonly UFEnum PE = new UFEnum("26", "PE", "Pernambuco");
        public static readonly UFEnum PI = new UFEnum("22", "PI", "Piauí");
        public static readonly UFEnum RJ = new UFEnum("33", "RJ", "Rio de Janeiro");
        public static readonly UFEnum RN = new UFEnum("24", "RN", "Rio Grande do Norte");
        public static readonly UFEnum RS = new UFEnum("43", "RS", "Rio Grande do Sul");
        public static readonly UFEnum RO = new UFEnum("11", "RO", "Rondônia");
        public static readonly UFEnum RR = new UFEnum("14", "RR", "Roraima");
        public static readonly UFEnum SC = new UFEnum("42", "SC", "Santa Catarina");
        public static readonly UFEnum SP = new UFEnum("35", "SP", "São Paulo");
        public static readonly UFEnum SE = new UFEnum("28", "SE", "Sergipe");
        public static readonly UFEnum TO = new UFEnum("17", "TO", "Tocantins");

        /// <summary>
        /// Must come after all 27 fields because static initializers run in source order; placed
        /// earlier, it would hold nulls. Its entries are ordered by full name, so AP (Amapá)
        /// precedes AM (Amazonas).
        /// </summary>
        private static readonly List<UFEnum> _lista = new List<UFEnum>
        {
            AC, AL, AP, AM, BA, CE, DF, ES, GO, MA, MT, MS, MG, PA, PB, PR, PE, PI, RJ, RN, RS, RO, RR, SC, SP, SE, TO
        };

        private UFEnum(string codigo, string sigla, string descricao)
        {
            Codigo = codigo;
            Sigla = sigla;
            Descricao = descricao;
        }

        public string Codigo { get; }

        public string Sigla { get; }

        public string Descricao { get; }

        /// <summary>
        /// Yields the entries in their declared order, by full name, and returns the same list
        /// instance on every call.
        /// </summary>
        public static IEnumerable<UFEnum> ObterEstados()
        {
            return _lista;
        }

        /// <summary>
        /// State whose Codigo (state id) is given.
        /// </summary>
        public static UFEnum GetEnum(string codigo)
        {
            // Uses ordinal, case-sensitive equality, so an id must be passed as text: the number
            // 33 must become "33" first, and "033" or " 33" finds nothing.
            return _lista.FirstOrDefault(u => u.Codigo == codigo);
        }

        /// <summary>
        /// State whose Sigla is given (the uf of a CEP lookup).
        /// </summary>
        public static UFEnum GetCodigo(string sigla)
        {
            // Ignores case, so "rj" and "RJ" both return the Rio de Janeiro entry; a null or
            // unknown abbreviation gives null.
            return _lista.FirstOrDefault(u => string.Equals(u.Sigla, sigla, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the full name, e.g. "São Paulo" for SP, so pickers and string formatting show
        /// it.
        /// </summary>
        public override string ToString()
        {
            return Descricao;
        }
    }
}
