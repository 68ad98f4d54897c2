/*
 * Rewrites the Entry's text in lower case with invariant-culture rules on each change.
 */
namespace Melnoza.BrinoTra.Infra.Application.Behavior
{
    public class EntryLowerCaseBehavior : EntryTextBehavior
    {
        protected override string Format(string text)
        {
            return text.ToLowerInvariant();
        }
    }
}
