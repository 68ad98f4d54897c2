/*
 * Hosts a LinhasTarifasViewModel, which becomes the page's BindingContext whether it is set
 * through the typed property or the IViewFor interface. The constructor styles the status bar, the
 * iOS large title and the back-button text from app resources. On first appearance the page starts
 * the view model's initialization in the background. Clearing the search box reapplies the filter
 * with an empty string.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinhasTarifasPage : ContentPage, IViewFor<LinhasTarifasViewModel>
    {
        LinhasTarifasViewModel _vm;

        public LinhasTarifasViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // Returning early on an equal value avoids duplicate notifications and a needless
                // BindingContext reset.
                if (Equals(_vm, value)) return;
                _vm = value;
                // Notifies under the explicit interface property's full name as well as the typed
                // property's name.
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
                if (Equals(ViewModel, value)) return;
                // A non-null value of another type throws InvalidCastException here.
                ViewModel = (LinhasTarifasViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public LinhasTarifasPage()
        {
            InitializeComponent();

            // Throws if IDevice is not registered in the container or if "Primary" is not a Color.
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must already be set, or this throws; the flag prevents reinitialization on
            // later appearances.
            if (!ViewModel.PageDidLoaded)
            {
                // Not awaited, so the flag below is set before Inicializar finishes.
                System.Threading.Tasks.Task.Run(() => ViewModel.Inicializar());
#pragma warning disable CS0618 // Tipo ou membro obsoleto
                ViewModel.PageDidLoaded = true;
#pragma warning restore CS0618 // Tipo ou membro obsoleto
            }
        }

        private void listView_Tapped(object sender, System.EventArgs e)
        {
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an emptied box runs the filter, with an empty string; other edits do nothing
            // here.
            if (string.IsNullOrEmpty(e.NewTextValue))
                ViewModel?.FiltroCommand?.Execute("");
        }
    }
}
