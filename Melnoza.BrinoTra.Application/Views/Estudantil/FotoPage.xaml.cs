/*
 * Hosts a FotoViewModel as this page's BindingContext, accepting it through either the typed or
 * untyped IViewFor property. The constructor styles the status bar, iOS large title and
 * back-button text from application resources. Appearing starts the view model's initialization
 * once per view model.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Estudantil
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FotoPage : ContentPage, IViewFor<FotoViewModel>, IViewFor
    {
        public FotoViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // An equal value returns early, so no change events fire and BindingContext is
                // left as is.
                if (object.Equals(_vm, value))
                {
                    return;
                }

                _vm = value;
                this.OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                this.OnPropertyChanged(nameof(ViewModel));
                BindingContext = _vm;

            }
        }

        #region IViewFor Members
        object IViewFor.ViewModel
        {
            get { return _vm; }
            set
            {
                if (object.Equals(this.ViewModel, value))
                {
                    return;
                }

                // A value that is not a FotoViewModel throws here; routing through the typed
                // setter keeps field and BindingContext updates in one place.
                this.ViewModel = (FotoViewModel)value;
                this.OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }
        #endregion

        FotoViewModel _vm = null;

        public FotoPage()
        {
            InitializeComponent();

            // The container must be built before this page is constructed.
            var device = IoCContainer.Container.Resolve<IDevice>();
            device.SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);

            this.On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must already be assigned here, and the flag lives on the view model.
            if (!ViewModel.PageDidLoaded)
            {
                // Not awaited, so OnAppearing returns while Inicializar runs on the thread pool.
                Task.Run(() =>
                {
                    return ViewModel.Inicializar();
                });

                // Set as soon as the task starts, not when it finishes.
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
