namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Result codes of the user service replies (codigo). Same numbers as the literals in
    /// CartaoRestService: 2 = not found, 3 = error.
    /// </summary>
    public enum CodeRestResultEnum
    {
        NotFound = 2,
        Error = 3
    }
}
