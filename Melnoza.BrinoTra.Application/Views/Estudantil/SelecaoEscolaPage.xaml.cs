/*
 * A Xamarin.Forms page that shows a SelecaoEscolaViewModel, exposed through the IViewFor contract
 * so navigation code can assign it as a plain object. Assigning either ViewModel property raises
 * change notifications and makes the view model the BindingContext. The constructor styles the
 * status bar, iOS large title and back button from application resources. The first appearance
 * starts the view model's initialization on a background task.
 */
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using System.Threading.Tasks;
using Autofac;

namespace Melnoza.BrinoTra.Application.Views.Estudantil
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelecaoEscolaPage : ContentPage, IViewFor<SelecaoEscolaViewModel>
    {
        private SelecaoEscolaViewModel _vm;

        public SelecaoEscolaViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Reassigning the same instance skips notifications and rebinding.
                if (Equals(_vm, value))
                {
                    return;
                }

                _vm = value;
                // Also notifies under the interface-qualified name, for listeners of the explicit
                // IViewFor property.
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
                {
                    return;
                }

                // A non-null object of another type makes this cast throw InvalidCastException.
                ViewModel = (SelecaoEscolaViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public SelecaoEscolaPage()
        {
            InitializeComponent();

            // The "Primary" resource must be a Color or this cast throws.
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);

            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must be assigned before the page appears, or this read throws; the flag is
            // set without awaiting Inicializar, so reappearing never starts it again.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
