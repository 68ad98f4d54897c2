/*
 * Xamarin.Forms page for the ticket rescheduling summary. Both ViewModel properties share one
 * field, and setting a new model makes it the BindingContext. On the first appearance it starts
 * the model's Inicializar on a background thread.
 */
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResumoReagendarTicketPage : ContentPage, IViewFor<ResumoReagendarTicketViewModel>
    {
        ResumoReagendarTicketViewModel _vm;
        /// <summary>
        /// Equal values are ignored; otherwise both the interface-qualified and the own property
        /// name are raised before the XAML bindings switch to the new model.
        /// </summary>
        public ResumoReagendarTicketViewModel ViewModel { get => _vm; set { if (_vm == value) { return; } _vm = value; OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel"); OnPropertyChanged(); BindingContext = _vm; } }
        /// <summary>
        /// Routes through the typed setter; a value of another type throws InvalidCastException on
        /// the cast.
        /// </summary>
        object IViewFor.ViewModel { get => _vm; set { if (ViewModel == value) { return; } ViewModel = (ResumoReagendarTicketViewModel)value; OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel"); } }

        public ResumoReagendarTicketPage()
        {
            InitializeComponent();
        }
       
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be assigned before the page appears, or this dereference fails.
            if ((!this.ViewModel.PageDidLoaded))
            {
                // Not awaited, so PageDidLoaded is set and OnAppearing returns while Inicializar
                // may still be running.
                Task.Run(() =>
                {
                    return this.ViewModel.Inicializar();
                });
                this.ViewModel.PageDidLoaded = true;
            }
        }
    }
}
