/*
 * Popup page whose view model can be set through its typed property or the untyped IViewFor
 * property; both store the one field, raise change notices and make it the binding context.
 */
using Rg.Plugins.Popup.Pages;
using Melnoza.BrinoTra.Application.ViewModel.Login;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Login {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecuperarSenhaPage : PopupPage, IViewFor<RecuperarSenhaViewModel>, IViewFor
    {
        private RecuperarSenhaViewModel _vm;
        public RecuperarSenhaViewModel ViewModel {
            get { return _vm; }
            set {
                // Assigning the same instance returns early, so no notices fire and bindings are
                // not reset.
                if (Equals(_vm, value))
                    return;
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel {
            get { return _vm; }
            set {
                if (Equals(this.ViewModel, value))
                    return;
                // A value of any other type throws InvalidCastException here; null passes the cast
                // and clears the binding context.
                this.ViewModel = (RecuperarSenhaViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public RecuperarSenhaPage() {
            InitializeComponent();
        }
    }
}
