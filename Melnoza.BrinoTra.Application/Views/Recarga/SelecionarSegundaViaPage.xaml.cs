/*
 * Binds this Xamarin.Forms page to its view model and starts the view model's initialization the
 * first time the page appears. Navigation may assign the view model through either the typed
 * property or the untyped IViewFor.ViewModel; both routes end in the typed setter, which raises
 * change notifications and sets the BindingContext. The search box runs the filter command with an
 * empty string when its text becomes null.
 */
using System;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelecionarSegundaViaPage : ContentPage, IViewFor<SelecionarSegundaViaCartaoViewModel>
    {
        SelecionarSegundaViaCartaoViewModel _vm;
        public SelecionarSegundaViaCartaoViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Assigning the same instance again skips the notifications and rebinding.
                if (object.Equals(_vm, value))
                {
                    return;
                }
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(ViewModel, value))
                {
                    return;
                }
                // A non-null value of another type throws InvalidCastException here.
                ViewModel = (SelecionarSegundaViaCartaoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public SelecionarSegundaViaPage()
        {

            Title = "Cartões";

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The PageDidLoaded flag limits initialization to the first appearance.
            if (!this.ViewModel.PageDidLoaded)
            {
                // Inicializar runs on a thread-pool thread and is not awaited, so the flag is set
                // before it finishes.
                Task.Run(() => this.ViewModel.Inicializar());
                this.ViewModel.PageDidLoaded = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only null text resets the filter; other text changes do nothing here.
            if (e.NewTextValue == null)
            {
                this.ViewModel?.FiltroCommand?.Execute("");
            }
        }
    }
}
