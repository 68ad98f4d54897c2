/*
 * A Xamarin.Forms page that holds a view model and makes it its binding context. The typed and
 * untyped ViewModel properties both lead to the typed setter, which raises change notifications.
 * On the page's first appearance, it starts the view model's initialization in the background and
 * marks the page as loaded.
 */
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtratoDetalheTicketPage : ContentPage, IViewFor<ExtratoDetalheTicketViewModel>
    {
        private ExtratoDetalheTicketViewModel _vm;
        public ExtratoDetalheTicketViewModel ViewModel
        {
            get
            {
                return _vm;
            }
            set
            {
                // An equal value returns early, so no notifications fire and the binding context
                // is not reset.
                if (object.Equals(_vm, value))
                {
                    return;
                }

                _vm             = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                BindingContext  = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set
            {
                if (object.Equals(this.ViewModel, value))
                {
                    return;
                }
                // A non-null value of another type throws InvalidCastException here.
                this.ViewModel  = (ExtratoDetalheTicketViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public ExtratoDetalheTicketPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be set before the page appears; the flag stops initialization from
            // running again on later appearances.
            if (!ViewModel.PageDidLoaded)
            {
                // The task is not awaited, so the flag is set before Inicializar finishes.
                Task.Run(async () =>
                {
                    await ViewModel.Inicializar();
                });
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
