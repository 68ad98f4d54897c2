namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// NFC ticket state. UsarNFCCorTextoConverter switches on Default/Awaiting/Success/Error;
    /// UsarTicketViewModel uses the Portuguese names, which share their values.
    /// </summary>
    public enum StatusGerarTicketNFCEnum
    {
        Default = 0,
        Awaiting = 1,
        Success = 2,
        Error = 3,
        DESLIGADO = Default,
        LIGADO = Awaiting,
        USADO = Success,
        REJEITADO = Error
    }
}
