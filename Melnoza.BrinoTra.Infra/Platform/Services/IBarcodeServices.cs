namespace Melnoza.BrinoTra.Infra.Platform.Services
{
    /// <summary>
    /// Resolved by the ticket screen; no member of it is called.
    /// </summary>
    public interface IBarcodeServices
    {
    }
}
