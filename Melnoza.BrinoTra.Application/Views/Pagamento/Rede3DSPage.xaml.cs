/*
 * Hosts a Xamarin.Forms page whose web view loading drives a progress bar animation. The typed and
 * untyped ViewModel properties share one backing field, and setting either raises change notices
 * and makes the view model the binding context. Navigating grows the bar to 80%; Navigated fills
 * it, hides it, then rewinds it for the next load.
 */
using Melnoza.BrinoTra.Application.ViewModel.Pagamento;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Pagamento
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Rede3DSPage : ContentPage, IViewFor<Rede3DSViewModel>
    {
        private Rede3DSViewModel _vm;

        public Rede3DSViewModel ViewModel
        {
            get { return _vm; }

            set
            {
                // First check if the incomming value is different to what we have
                if (Equals(_vm, value)) return;

                _vm = value;

                // Trigger re-binding things
                OnPropertyChanged(nameof(IViewFor.ViewModel));
                OnPropertyChanged(nameof(ViewModel));

                // Ensure the binding context is set
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get { return _vm; }

            set
            {
                // Goes through the typed property so both setters guard on the same field; a value
                // of another type throws at the cast.
                if (Equals(ViewModel, value)) return;

                ViewModel = (Rede3DSViewModel)value;

                OnPropertyChanged(nameof(IViewFor.ViewModel));
            }
        }

        public Rede3DSPage()
        {
            InitializeComponent();
        }

        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            progressBar.IsVisible = true;
            await progressBar.ProgressTo(0.8, 900, Easing.SpringIn);
        }

        private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            await progressBar.ProgressTo(1, 900, Easing.SpringIn);
            progressBar.IsVisible = false;
            // Rewinding after hiding lets the next navigation start from zero without a visible
            // backward jump.
            await progressBar.ProgressTo(0, 900, Easing.SpringIn);
        }
    }
}
