using System.Text.RegularExpressions;

namespace Melnoza.BrinoTra.Infra.Business.Utils
{
    public static class ValidationUtils
    {
        private static readonly Regex Placa = new Regex("^[A-Z]{3}[0-9][A-Z0-9][0-9]{2}$", RegexOptions.IgnoreCase);

        /// <summary>
        /// A Brazilian plate without its hyphen: the old form "ABC1234" or the Mercosul one
        /// "ABC1D23".
        /// </summary>
        public static bool PlacaVeiculoValida(string placa)
        {
            return placa != null && Placa.IsMatch(placa);
        }
    }
}
