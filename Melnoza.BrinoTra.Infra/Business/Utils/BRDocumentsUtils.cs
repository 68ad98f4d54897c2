using System.Linq;

namespace Melnoza.BrinoTra.Infra.Business.Utils
{
    public static class BRDocumentsUtils
    {
        /// <summary>
        /// Checks a CPF, with or without its mask ("123.456.789-09"): 11 digits, not all the
        /// same, whose two check digits match the first nine.
        /// </summary>
        public static bool IsCPFValid(string cpf)
        {
            if (string.IsNullOrWhiteSpace(cpf))
            {
                return false;
            }

            int[] digits = cpf.Where(char.IsDigit).Select(c => c - '0').ToArray();
            if (digits.Length != 11 || digits.All(d => d == digits[0]))
            {
                return false;
            }

            return digits[9] == CheckDigit(digits, 9) && digits[10] == CheckDigit(digits, 10);
        }

        private static int CheckDigit(int[] digits, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += digits[i] * (count + 1 - i);
            }
            int rest = sum % 11;
            return rest < 2 ? 0 : 11 - rest;
        }
    }
}
