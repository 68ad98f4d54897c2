namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Status codes of the ticket service replies (statusCode / responseCode): 2 = error,
    /// 3 = service unavailable.
    /// </summary>
    public enum RequestStatusResultEnum
    {
        Erro = 2,
        Indisponivel = 3
    }
}
