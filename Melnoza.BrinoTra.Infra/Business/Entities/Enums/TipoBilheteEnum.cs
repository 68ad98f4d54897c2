namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Ticket kind of the ferry trips query (tipoBilhete).
    /// </summary>
    public class TipoBilheteEnum
    {
        public static readonly TipoBilheteEnum HoraMarcada = new TipoBilheteEnum(2);

        private TipoBilheteEnum(int code)
        {
            Code = code;
        }

        public int Code { get; }
    }
}
