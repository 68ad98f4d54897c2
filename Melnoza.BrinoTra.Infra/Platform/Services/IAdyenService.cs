using System;

namespace Melnoza.BrinoTra.Infra.Platform.Services
{
    public interface IAdyenService
    {
        /// <summary>
        /// The card data encrypted on the device with the merchant's public key (Adyen
        /// client-side encryption), to be sent in place of the card number.
        /// </summary>
        string GetEncryptedCreditCardData(string publicKey, string number, string holderName, string cvc, string expMonth, string expYear, DateTime generationTime);
    }
}
