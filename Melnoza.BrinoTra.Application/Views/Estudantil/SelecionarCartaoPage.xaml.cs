/*
 * A Xamarin.Forms page that keeps a typed view model, sets it as BindingContext and starts the
 * view model's initialization once, on the first appearance. The typed and untyped ViewModel
 * properties share the _vm field. The constructor sets the status bar colour, the iOS large title
 * and the back button title from application resources.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Estudantil
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelecionarCartaoPage : ContentPage, IViewFor<SelecionarCartaoViewModel>
    {
        SelecionarCartaoViewModel _vm;

        public SelecionarCartaoViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // Setting the same instance again returns early, so no notifications fire and
                // BindingContext stays as it is.
                if (Equals(_vm, value))
                {
                    return;
                }

                _vm = value;
                // Raises the change under the interface property's full name as well as the typed
                // name, so listeners on either one see it.
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged();
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get { return _vm; }
            set
            {
                if (Equals(ViewModel, value))
                {
                    return;
                }

                // A non-null value of another type throws InvalidCastException here.
                ViewModel = (SelecionarCartaoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public SelecionarCartaoPage()
        {
            InitializeComponent();

            IDevice _device = IoCContainer.Container.Resolve<IDevice>();
            _device.SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be assigned before the page appears. The flag lives on the view
            // model, so the page does not initialize again when it reappears.
            if (!ViewModel.PageDidLoaded)
            {
                // The task is not awaited, so the flag is set before Inicializar finishes.
                Task.Run(() => { return ViewModel.Inicializar(); });
                ViewModel.PageDidLoaded = true;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
    }
}
