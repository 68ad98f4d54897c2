/*
 * Assigning ViewModel makes it the BindingContext that the code-built bindings read. The
 * constructor styles the status bar, large title and back button, OnAppearing starts the view
 * model's loading once, and clearing the search text resets the filter.
 */
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CartoesPage : SearchPage, IViewFor<CartoesViewModel>
    {

        private CartoesViewModel _vm;

        public CartoesViewModel ViewModel
        {
            get
            {
                return _vm;
            }
            set
            {
                // An equal value is ignored; otherwise both notification names are raised before
                // the page is rebound.
                if (Equals(_vm, value)) return;
                _vm = value;

                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get
            {
                return _vm;
            }
            set
            {
                if (Equals(ViewModel, value)) return;
                // The cast throws for any object that is not a CartoesViewModel.
                ViewModel = (CartoesViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public CartoesPage()
        {
            InitializeComponent();
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!ViewModel.PageDidLoaded)
            {
                // Loading runs on an unawaited background task, and the flag is set right away, so
                // a later appearance does not start it again, even while the first load is still
                // running.
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an emptied box triggers filtering here, by running FiltroCommand with an empty
            // string; non-empty text goes through the bound search command when submitted.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ViewModel?.FiltroCommand?.Execute("");
            }
        }
    }
}
