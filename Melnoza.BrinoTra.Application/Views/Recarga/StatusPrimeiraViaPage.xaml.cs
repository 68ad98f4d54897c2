/*
 * Popup page that holds a typed view model, mirrors it into its binding context, and on
 * construction sets the status bar color, iOS large title mode and back button title from app
 * resources. On first appearance it starts the view model's initialization in the background once.
 */
using System;
using Autofac;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;
using Xfx;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Application.IoC;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusPrimeiraViaPage : PopupPage, IViewFor<Melnoza.BrinoTra.Application.ViewModel.Estudantil.StatusPrimeiraViaViewModel>
    {
        /// <summary>
        /// Backing field shared by the typed property and the explicit interface property, so both
        /// always return the same instance.
        /// </summary>
        Melnoza.BrinoTra.Application.ViewModel.Estudantil.StatusPrimeiraViaViewModel _vm;

        public Melnoza.BrinoTra.Application.ViewModel.Estudantil.StatusPrimeiraViaViewModel ViewModel
        {
            get
            {
                return _vm;
            }
            set
            {
                // Assigning an equal value returns early, so no change notifications are raised
                // and BindingContext is not reset.
                if (object.Equals(_vm, value))
                {
                    return;
                }
                _vm = value;
                // Notifies under the interface member name and the public name, so listeners bound
                // to either see the update.
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get { return _vm; }
            set
            {
                if (Object.Equals(this.ViewModel, value))
                    return;
                // The cast throws InvalidCastException for any other type; null passes through and
                // clears the view model.
                this.ViewModel = (Melnoza.BrinoTra.Application.ViewModel.Estudantil.StatusPrimeiraViaViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public StatusPrimeiraViaPage()
        {
            InitializeComponent();

            // Ajusta cor da StatusBar
            var device = IoCContainer.Container.Resolve<IDevice>();
            // Resolve throws if IDevice is not registered in the container.
            device.SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);

            NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must be assigned before the page appears, or this throws
            // NullReferenceException.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                // The flag is set right after scheduling, not on completion, so a second
                // appearance while initialization still runs does not start another.
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
