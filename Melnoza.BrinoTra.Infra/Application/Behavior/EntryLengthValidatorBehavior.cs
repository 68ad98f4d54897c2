namespace Melnoza.BrinoTra.Infra.Application.Behavior
{
    /// <summary>
    /// Cuts the text to MaxLength characters.
    /// </summary>
    public class EntryLengthValidatorBehavior : EntryTextBehavior
    {
        public int MaxLength { get; set; }

        protected override string Format(string text)
        {
            return text.Length > MaxLength ? text.Substring(0, MaxLength) : text;
        }
    }
}
