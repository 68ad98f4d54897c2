/*
 * Holds an application-wide constant string for the Adyen checkout token.
 */
namespace Melnoza.BrinoTra.Application.Utils
{
    public static class Consts
    {
        public const string AdyenCheckoutToken = "YOUR_ADYEN_CHECKOUT_TOKEN";
    }

}
