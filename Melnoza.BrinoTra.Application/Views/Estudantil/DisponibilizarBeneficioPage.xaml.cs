/*
 * A Xamarin.Forms page holds a typed view model, exposes it both as a typed property and through
 * the untyped IViewFor interface, and uses it as its binding context. The constructor sets the
 * status bar colour, the iOS large title and the back-button text from application resources. On
 * first appearance it starts the view model's initialization on a background thread and marks the
 * page as loaded, so later appearances skip that step.
 */
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Melnoza.BrinoTra.Infra.Application.Navigation;

namespace Melnoza.BrinoTra.Application.Views.Estudantil
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisponibilizarBeneficioPage : ContentPage, IViewFor<DisponibilizarBeneficioViewModel>, IViewFor
    {
        private DisponibilizarBeneficioViewModel _vm;
        public DisponibilizarBeneficioViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Returning early on an equal value avoids redundant change notifications and
                // rebinding.
                if (Equals(_vm, value)) return;
                _vm = value;
                // Notifies under both the interface-qualified name and the plain name, so
                // listeners on either form see the change.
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
                if (Equals(ViewModel, value)) return;
                // A value of another type throws InvalidCastException here, while null passes
                // through.
                ViewModel = (DisponibilizarBeneficioViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }
        public DisponibilizarBeneficioPage()
        {
            InitializeComponent();
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            this.On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must be assigned before the page appears, because a null one throws here.
            if (ViewModel.PageDidLoaded == false)
            {
                // Inicializar is not awaited, so PageDidLoaded becomes true before initialization
                // finishes.
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
