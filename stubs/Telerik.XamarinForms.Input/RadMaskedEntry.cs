// Stand-in for Telerik's RadMaskedEntry (Telerik.XamarinForms.Input, which NuGet here doesn't
// serve), as ComprarHoraMarcadaVeiculoPage.xaml declares it: an Entry holding the mask settings
// and the paste command it is given. The text is not checked against the mask here.
using System.Windows.Input;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input.MaskedEntry
{
    public class RadMaskedEntry : Entry
    {
        public static readonly BindableProperty MaskProperty = BindableProperty.Create(
            nameof(Mask), typeof(string), typeof(RadMaskedEntry), null);

        public static readonly BindableProperty MaskCharProperty = BindableProperty.Create(
            nameof(MaskChar), typeof(string), typeof(RadMaskedEntry), "_");

        public static readonly BindableProperty AcceptsReturnProperty = BindableProperty.Create(
            nameof(AcceptsReturn), typeof(bool), typeof(RadMaskedEntry), false);

        public static readonly BindableProperty PasteCommandProperty = BindableProperty.Create(
            nameof(PasteCommand), typeof(ICommand), typeof(RadMaskedEntry), null);

        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        public string MaskChar
        {
            get => (string)GetValue(MaskCharProperty);
            set => SetValue(MaskCharProperty, value);
        }

        public bool AcceptsReturn
        {
            get => (bool)GetValue(AcceptsReturnProperty);
            set => SetValue(AcceptsReturnProperty, value);
        }

        public ICommand PasteCommand
        {
            get => (ICommand)GetValue(PasteCommandProperty);
            set => SetValue(PasteCommandProperty, value);
        }
    }
}
