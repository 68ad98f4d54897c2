// Stand-in for MaskedBehavior (Xamarin.Forms.BehaviorValidationPack, which NuGet here doesn't
// serve), as DadosCadastraisPage uses it: each X of the Mask takes the next character typed, and
// the mask's other characters are put in between as the text reaches them, so "0101" with the
// mask "XX/XX/XXXX" reads "01/01". Text longer than the mask is cut.
using System.Linq;
using System.Text;

namespace Xamarin.Forms.BehaviorValidationPack
{
    public class MaskedBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty MaskProperty = BindableProperty.Create(
            nameof(Mask), typeof(string), typeof(MaskedBehavior), null);

        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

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

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(entry.Text))
            {
                return;
            }

            var digitado = entry.Text.Where(c => !Mask.Where(m => m != 'X').Contains(c)).ToArray();
            var texto = new StringBuilder();
            var proximo = 0;
            foreach (var m in Mask)
            {
                if (proximo >= digitado.Length)
                {
                    break;
                }
                texto.Append(m == 'X' ? digitado[proximo++] : m);
            }

            if (entry.Text != texto.ToString())
            {
                entry.Text = texto.ToString();
            }
        }
    }
}
