/*
 * Xamarin.Forms page that holds a TrechosAvulsoViewModel, exposes it through typed and untyped
 * IViewFor properties, and makes it the BindingContext; on first appearance it starts the view
 * model's Inicializar in the background and sets a flag so later appearances skip it.
 */
using System;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrechosAvulsoPage : ContentPage, IViewFor<TrechosAvulsoViewModel>
    {
        private TrechosAvulsoViewModel _vm;
        
        public TrechosAvulsoViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Equal values return early, so no change notifications fire and BindingContext is
                // not reset.
                if (object.Equals(_vm, value)) return;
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
                if (object.Equals(ViewModel, value)) return;
                // Going through the typed setter keeps BindingContext in sync.
                ViewModel = (TrechosAvulsoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public TrechosAvulsoPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be assigned before the page appears, otherwise this throws
            // NullReferenceException.
            if (ViewModel.PageDidLoaded) return;
            
            // Inicializar is not awaited, so the flag is set at once.
            Task.Run(() => ViewModel.Inicializar());                
            ViewModel.PageDidLoaded = true;
        }
    }
}
