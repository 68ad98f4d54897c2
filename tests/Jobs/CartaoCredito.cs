using Melnoza.BrinoTra.Phone;

namespace Melnoza.BrinoTra.Tests.Jobs
{
    /// <summary>The payment card form (CartaoCreditoPage) as the job tests fill it.</summary>
    internal static class CartaoCredito
    {
        // Fills in a valid card for the holder named (month 12, the third year listed, code 123),
        // taps PAGAR and confirms; returns what the confirmation printed.
        public static string Pagar(PhoneHost phone, string nome)
        {
            phone.Run("type \"Número do cartão\" 4111111111111111");
            phone.Run($"type \"Nome impresso\" {nome}");
            phone.Run("tap 8");
            phone.Run("pick 12");
            phone.Run("tap 10");
            phone.Run("pick 3");
            phone.Run("type \"Código de segurança\" 123");
            phone.Run("tap PAGAR");
            return phone.Run("sim");
        }
    }
}
