/*
 * Page bound to a ResumoFilaVirtualViewModel: assigning the view model through either property
 * makes it the binding context, and the page's first appearance starts the view model's
 * asynchronous initialization.
 */
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResumoFilaVirtualPage : ContentPage, IViewFor<ResumoFilaVirtualViewModel>
    {

        private ResumoFilaVirtualViewModel _vm;
        public ResumoFilaVirtualViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Equal assignments return early, so no notifications or rebinding fire.
                if (Equals(_vm, value))
                    return;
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
                    return;
                // Routes through the typed setter so rebinding and notifications stay in one
                // place; a value of another type makes the cast throw.
                ViewModel = (ResumoFilaVirtualViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }



        public ResumoFilaVirtualPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must be assigned before the page appears. Inicializar runs on the thread
            // pool without being awaited, and the flag is set at once, so later appearances skip
            // it even while it is still running.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(async () =>
                {
                    await ViewModel.Inicializar();
                });
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
