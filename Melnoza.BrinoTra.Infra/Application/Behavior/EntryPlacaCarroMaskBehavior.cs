namespace Melnoza.BrinoTra.Infra.Application.Behavior
{
    /// <summary>
    /// Masks a vehicle plate as "XXX-XXXX".
    /// </summary>
    public class EntryPlacaCarroMaskBehavior : EntryMaskBehavior
    {
        public EntryPlacaCarroMaskBehavior()
        {
            Mask = "XXX-XXXX";
        }

        protected override bool Accepts(char c)
        {
            return char.IsLetterOrDigit(c);
        }
    }
}
