/*
 * Connects the payment page to its view model and handles its events. Setting the model through
 * the interface goes through the public setter, which raises notifications and then makes the
 * model the binding context. The constructor builds the UI first, then applies the status bar
 * color, the iOS large title and the back-button text from application resources. On first
 * appearance Inicializar runs on a background task, and the model's flag stops it from running
 * again.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Entry = Xamarin.Forms.Entry;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagarBloqueioViaCartaoPage : ContentPage, IViewFor<PagarBloqueioCartaoViewModel>
    {
        private PagarBloqueioCartaoViewModel _vm;
        public PagarBloqueioCartaoViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Reassigning the same model leaves the bindings and notifications untouched.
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
                ViewModel = (PagarBloqueioCartaoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public PagarBloqueioViaCartaoPage()
        {
            InitializeComponent();
            IoCContainer
                .Container
                .Resolve<IDevice>()
                .SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must be set before the page appears. The flag is raised as soon as the
            // task starts, not when it finishes.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An entry that had a previous value and now reads "R$ 0,0" in any case is rewritten
            // to "R$ 0,00", e.g. after the last digit of "R$ 0,00" is deleted. The rewrite fires
            // this handler again, but "R$ 0,00" does not match, so it does not loop.
            if (e != null && e.OldTextValue != null && e.NewTextValue.ToUpper().Equals("R$ 0,0"))
            {
                (sender as Entry).Text = "R$ 0,00";
            }
        }

        private void btnFormaPagamento_Clicked(object sender, EventArgs e)
        {
            // Depends on InitializeComponent having created the picker field.
            pickerFormaPagamento.Focus();
        }
    }
}
