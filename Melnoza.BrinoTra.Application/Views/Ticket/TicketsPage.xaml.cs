/*
 * Shows the tickets screen for a TicketsViewModel and styles it when built. Assigning the model
 * through either the typed property or the IViewFor interface stores it, raises change
 * notifications under both property names and makes it the BindingContext.
 */
using Xamarin.Forms;
using Melnoza.BrinoTra.Application.ViewModel;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Xamarin.Forms.Xaml;
using Melnoza.BrinoTra.Infra.Application.Converter;
using Melnoza.BrinoTra.Application.Views.Login;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Autofac;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketsPage : ContentPage, IViewFor<TicketsViewModel>
    {
        private TicketsViewModel _vm;

        public TicketsViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Assigning the same model again returns early, so bindings are not reset and no
                // notifications fire.
                if (Equals(_vm, value)) return;
                _vm = value;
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
                // A null value passes through, but a non-null value of another type throws
                // InvalidCastException.
                ViewModel = (TicketsViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public TicketsPage() : base()
        {
            InitializeComponent();
            // The IoC container must already be built, and the "Primary" resource must be a Color,
            // or construction throws.
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            // This title appears on the back button of pages pushed on top of this one.
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }        

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
