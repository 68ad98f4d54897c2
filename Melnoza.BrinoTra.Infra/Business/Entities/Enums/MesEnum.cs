/*
 * Builds the twelve months as fixed instances, each holding its number and Portuguese name, and
 * keeps them in a list in calendar order. ObterMeses hands that list out in an already completed
 * Task, and ToString returns the name, so a picker bound to the list shows month names while code
 * reads Codigo.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Month of a credit card's expiry date; Codigo is the month number.
    /// </summary>
    public class MesEnum
    {
        public static readonly MesEnum Janeiro = new MesEnum(1, "Janeiro");
        public static readonly MesEnum Fevereiro = new MesEnum(2, "Fevereiro");
        public static readonly MesEnum Marco = new MesEnum(3, "Março");
        public static readonly MesEnum Abril = new MesEnum(4, "Abril");
        public static readonly MesEnum Maio = new MesEnum(5, "Maio");
        public static readonly MesEnum Junho = new MesEnum(6, "Junho");
        public static readonly MesEnum Julho = new MesEnum(7, "Julho");
        public static readonly MesEnum Agosto = new MesEnum(8, "Agosto");
        public static readonly MesEnum Setembro = new MesEnum(9, "Setembro");
        public static readonly MesEnum Outubro = new MesEnum(10, "Outubro");
        public static readonly MesEnum Novembro = new MesEnum(11, "Novembro");
        public static readonly MesEnum Dezembro = new MesEnum(12, "Dezembro");

        /// <summary>
        /// This order is the order ObterMeses yields, so it has to stay January to December.
        /// </summary>
        private static readonly List<MesEnum> _lista = new List<MesEnum>
        {
            Janeiro, Fevereiro, Marco, Abril, Maio, Junho, Julho, Agosto, Setembro, Outubro, Novembro, Dezembro
        };

        private MesEnum(int codigo, string descricao)
        {
            Codigo = codigo;
            Descricao = descricao;
        }

        public int Codigo { get; }

        public string Descricao { get; }

        public static Task<IEnumerable<MesEnum>> ObterMeses()
        {
            // Task.FromResult completes synchronously, and the stored list itself is what is
            // returned, typed only as IEnumerable.
            return Task.FromResult<IEnumerable<MesEnum>>(_lista);
        }

        public override string ToString()
        {
            return Descricao;
        }
    }
}
