/*
 * Hooks the Entry's TextChanged while the behaviour is attached and lets subclasses supply Format;
 * the handler is removed on detach, so a removed behaviour no longer rewrites the text.
 */
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Behavior
{
    /// <summary>
    /// Base of the Entry behaviours: whenever the text changes it is replaced by Format(text).
    /// </summary>
    public abstract class EntryTextBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        protected abstract string Format(string text);

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Null or empty text is left alone, so Format never receives it and clearing the field
            // never triggers a rewrite.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                return;
            }

            string formatted = Format(e.NewTextValue);
            // Comparing first stops a loop: writing Text raises TextChanged again, and the second
            // pass finds the text already formatted, provided Format returns its own output
            // unchanged.
            if (formatted != e.NewTextValue)
            {
                ((Entry)sender).Text = formatted;
            }
        }
    }
}
