/*
 * Rewrites the Entry's text in upper case with invariant-culture rules on each change.
 */
namespace Melnoza.BrinoTra.Infra.Application.Behavior
{
    public class EntryUpperCaseBehavior : EntryTextBehavior
    {
        protected override string Format(string text)
        {
            return text.ToUpperInvariant();
        }
    }
}
