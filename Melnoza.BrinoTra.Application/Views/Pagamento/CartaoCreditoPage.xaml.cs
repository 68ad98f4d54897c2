/*
 * Code-behind for a credit card payment page bound to a CartaoCreditoViewModel. Assigning the view
 * model, through either the typed or the IViewFor property, also makes it the page's
 * BindingContext. On its first appearance the page starts the view model's Inicializar on a
 * background thread. The month and year pickers stay invisible and ignore touches, and open only
 * when their buttons focus them.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Pagamento;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Pagamento
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartaoCreditoPage : ContentPage, IViewFor<CartaoCreditoViewModel>
    {
        CartaoCreditoViewModel _vm;
        public CartaoCreditoViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // Reassigning the same instance returns early, so no change notifications are
                // raised and the BindingContext is not reset.
                if (Equals(_vm, value))
                {
                    return;
                }
                _vm = value;
                OnPropertyChanged(nameof(IViewFor.ViewModel));
                OnPropertyChanged(nameof(ViewModel));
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
                // The cast throws InvalidCastException for any value that is not a
                // CartaoCreditoViewModel.
                ViewModel = (CartaoCreditoViewModel)value;
                OnPropertyChanged(nameof(IViewFor.ViewModel));
            }
        }

        public CartaoCreditoPage()
        {
            InitializeComponent();
            // The pickers stay in the layout but are fully transparent and pass touches through,
            // so only Focus() from the buttons opens their selection.
            pickerMes.IsVisible = true;
            pickerMes.Opacity = 0;
            pickerMes.InputTransparent = true;
            pickerAno.IsVisible = true;
            pickerAno.Opacity = 0;
            pickerAno.InputTransparent = true;
            // The "Primary" and "BackButtonTitle" keys must exist in the application resources, or
            // the indexer throws.
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must be set before the page appears. Inicializar is not awaited, so the
            // flag is set before it finishes, and later appearances never start it again.
            if (this.ViewModel.PageDidLoaded is false)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }


        /// <summary>
        /// Focusing the hidden picker opens its native selector.
        /// </summary>
        private void btnMeses_Clicked(object sender, EventArgs e)
        {
            pickerMes.IsVisible = true;
            pickerMes.Opacity = 0;
            pickerMes.InputTransparent = true;
            pickerMes.Focus();
        }

        private void btnAno_Clicked(object sender, EventArgs e)
        {
            pickerAno.IsVisible = true;
            pickerAno.Opacity = 0;
            pickerAno.InputTransparent = true;
            pickerAno.Focus();
        }
    }
}
