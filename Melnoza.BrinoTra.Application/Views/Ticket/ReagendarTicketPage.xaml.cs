/*
 * Xamarin.Forms page that holds a ReagendarTicketViewModel, exposes it as a typed property and
 * through the untyped IViewFor interface, and makes it the BindingContext. On first appearance it
 * starts the view model's Inicializar and flags the view model so later appearances skip it.
 */
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReagendarTicketPage : ContentPage, IViewFor<ReagendarTicketViewModel>
    {
        private ReagendarTicketViewModel _vm;

        public ReagendarTicketViewModel ViewModel
        {
            get => _vm;
            set
            {
                // An equal value returns early, so no notifications are raised and BindingContext
                // is not reset.
                if (object.Equals(_vm, value))
                {
                    return;
                }

                _vm = value;
                // Both the interface property name and the typed name are notified because both
                // read the same field.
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
                if (object.Equals(this.ViewModel, value))
                {
                    return;
                }

                // A value of another type throws InvalidCastException here.
                ViewModel = (ReagendarTicketViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public ReagendarTicketPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be assigned before the page appears.
            if (!this.ViewModel.PageDidLoaded)
            {
                // Inicializar runs on a thread-pool thread without being awaited, so the flag is
                // set before it may finish.
                Task.Run(() => this.ViewModel.Inicializar());
                this.ViewModel.PageDidLoaded = true;
            }
        }
    }
}
