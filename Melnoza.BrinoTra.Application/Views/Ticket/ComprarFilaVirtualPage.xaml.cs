/*
 * Hosts a ComprarFilaVirtualViewModel as the binding context, settable through a typed or untyped
 * IViewFor property, and starts its initialization in the background the first time the page
 * appears.
 */
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComprarFilaVirtualPage : ContentPage, IViewFor<ComprarFilaVirtualViewModel>
    {
        private ComprarFilaVirtualViewModel _vm;

        public ComprarFilaVirtualViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // Equal assignments return early, which avoids redundant notifications and
                // rebinding.
                if (Equals(_vm, value))
                    return;

                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged();

                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(ViewModel, value))
                    return;

                // Null passes the cast and clears the binding context, while any other type throws
                // InvalidCastException.
                ViewModel = (ComprarFilaVirtualViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public ComprarFilaVirtualPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, and the flag limits initialization to the first one,
            // so ViewModel must already be set.
            if (!ViewModel.PageDidLoaded)
            {
                // The task is not awaited, so the flag is set before Inicializar finishes.
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
