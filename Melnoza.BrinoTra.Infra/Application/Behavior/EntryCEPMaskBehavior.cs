namespace Melnoza.BrinoTra.Infra.Application.Behavior
{
    /// <summary>
    /// Masks a CEP (postcode) as "XXXXX-XXX".
    /// </summary>
    public class EntryCEPMaskBehavior : EntryMaskBehavior
    {
        public EntryCEPMaskBehavior()
        {
            Mask = "XXXXX-XXX";
        }

        protected override bool Accepts(char c)
        {
            return char.IsDigit(c);
        }
    }
}
