namespace Melnoza.BrinoTra.Infra.Platform.Services
{
    public interface INFCService
    {
        /// <summary>
        /// Whether the device can emulate a card (host card emulation) for the NFC ticket.
        /// </summary>
        bool IsHCESupported();

        bool IsNFCEnabled();

        /// <summary>
        /// Opens the device's NFC settings so the user can turn it on.
        /// </summary>
        void EnableNFC();
    }
}
