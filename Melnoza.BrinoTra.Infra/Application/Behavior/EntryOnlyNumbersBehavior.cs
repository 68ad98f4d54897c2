using System.Linq;

namespace Melnoza.BrinoTra.Infra.Application.Behavior
{
    /// <summary>
    /// Drops every character that is not a digit.
    /// </summary>
    public class EntryOnlyNumbersBehavior : EntryTextBehavior
    {
        protected override string Format(string text)
        {
            return new string(text.Where(char.IsDigit).ToArray());
        }
    }
}
