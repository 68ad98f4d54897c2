/*
 * A page for the card recharge view that keeps its typed view model and the untyped
 * IViewFor.ViewModel in sync, binds the view model as BindingContext, and sets the status bar,
 * large-title and back-button look on construction.
 */
using Autofac;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Platform.Services;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecargaCartaoPage : ContentPage, IViewFor<RecargaCartaoViewModel>
    {
        RecargaCartaoViewModel _vm;

        public RecargaCartaoViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // Assigning the same view model again returns early, so there are no repeated
                // change notifications and no rebinding.
                if (Equals(_vm, value)) return;
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                // BindingContext is set after the notifications, so the XAML bindings attach to
                // the new view model.
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get { return _vm; }
            set
            {
                if (Equals(ViewModel, value)) return;
                // The cast throws if the assigned object is not a RecargaCartaoViewModel.
                this.ViewModel = (RecargaCartaoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public RecargaCartaoPage()
        {
            InitializeComponent();
            // The shared container must already be built, and the "Primary" resource must hold a
            // Color, or this lookup or cast throws.
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }
    }
}
