/*
 * Shows a PIX charge screen bound to a PixViewModel, which can be assigned through either the
 * typed or the interface property; both paths raise change notifications and rebind the page. The
 * constructor styles the status bar and navigation, the first appearance starts the view model's
 * initialization in the background, and a handler copies the shown code to the clipboard.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.ViewModel.Pagamento;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Clipboard;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CobrancaPixPage : ContentPage, IViewFor<PixViewModel>
    {
        private PixViewModel _vm;

        public PixViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Returning on an equal value avoids redundant notifications and rebinding.
                if (Equals(_vm, value))
                    return;

                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                // Rebinding makes the XAML bindings read from the new view model.
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(ViewModel, value))
                    return;

                // A value that isn't a PixViewModel makes this cast throw InvalidCastException.
                ViewModel = (PixViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public CobrancaPixPage()
        {
            InitializeComponent();
            // The "Primary" resource must hold a Color, or this cast fails.
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be set before the page appears; the flag stops a second
            // initialization when the page reappears.
            if (!ViewModel.PageDidLoaded)
            {
                // Not awaited, so OnAppearing returns at once, and the flag is set before
                // initialization finishes.
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }

        private void Copiar(object sender, EventArgs e)
        {
            CrossClipboard.Current.SetText(textCopyAndPaste.Text);
        }
    }
}
