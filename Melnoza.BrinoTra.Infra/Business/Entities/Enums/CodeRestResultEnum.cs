namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Result codes of the user service replies (codigo), as read by UsuarioRestService and
    /// CartaoRestService: 2 = not found, 3 = error.
    /// </summary>
    public enum CodeRestResultEnum
    {
        NotFound = 2,
        Error = 3
    }
}
