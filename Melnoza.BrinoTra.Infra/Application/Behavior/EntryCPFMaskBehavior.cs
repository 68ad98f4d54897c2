/*
 * Keeps digits only and lays them into the CPF mask, e.g. "12345678901" becomes "123.456.789-01".
 */
namespace Melnoza.BrinoTra.Infra.Application.Behavior
{
    /// <summary>
    /// Masks a CPF as "XXX.XXX.XXX-XX".
    /// </summary>
    public class EntryCPFMaskBehavior : EntryMaskBehavior
    {
        public EntryCPFMaskBehavior()
        {
            Mask = "XXX.XXX.XXX-XX";
        }

        protected override bool Accepts(char c)
        {
            return char.IsDigit(c);
        }
    }
}
