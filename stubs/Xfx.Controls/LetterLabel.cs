// Stand-in for LetterLabel (Xfx.Controls, which NuGet here doesn't serve), as only
// ComprarHoraMarcadaVeiculoPage.xaml uses it: a Label with a named text style (Herança), an icon
// (Icone) and the icon's colour (IconeOutraCor).
using Xamarin.Forms;

namespace Xfx
{
    public class LetterLabel : Label
    {
        public string Herança { get; set; }

        public string Icone { get; set; }

        public Color IconeOutraCor { get; set; }
    }
}
