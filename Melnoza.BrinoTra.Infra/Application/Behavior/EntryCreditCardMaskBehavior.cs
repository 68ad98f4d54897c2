namespace Melnoza.BrinoTra.Infra.Application.Behavior
{
    /// <summary>
    /// Masks a card number as "XXXX XXXX XXXX XXXX".
    /// </summary>
    public class EntryCreditCardMaskBehavior : EntryMaskBehavior
    {
        public EntryCreditCardMaskBehavior()
        {
            Mask = "XXXX XXXX XXXX XXXX";
        }

        protected override bool Accepts(char c)
        {
            return char.IsDigit(c);
        }
    }
}
