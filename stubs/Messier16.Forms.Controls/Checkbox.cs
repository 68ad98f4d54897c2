// Stand-in for Messier16.Forms.Controls' Checkbox (Messier16.Forms.Controls, which NuGet here
// doesn't serve), as the summary pages use it for "Li e concordo com os Termos de Uso": a view
// whose Checked state is bound two-way; a tap on it turns the state over.
using System;
using Xamarin.Forms;

namespace Messier16.Forms.Controls
{
    public class Checkbox : View
    {
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(
            nameof(Checked), typeof(bool), typeof(Checkbox), false, BindingMode.TwoWay,
            propertyChanged: (checkbox, antigo, novo) => ((Checkbox)checkbox).CheckedChanged?.Invoke(checkbox, new CheckedChangedEventArgs((bool)novo)));

        public Checkbox()
        {
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Checked = !Checked) });
        }

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }
    }
}
