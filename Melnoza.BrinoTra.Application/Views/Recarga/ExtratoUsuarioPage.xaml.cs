/*
 * Connects the statement page to its view model and handles its page events. Setting either
 * interface ViewModel routes into the public setter, which raises change notifications and then
 * makes the model the binding context. The constructor builds the UI first, then sets the status
 * bar color, the iOS large title and the back-button text from application resources. On first
 * appearance the model's initialization runs on a background task, and a flag on the model keeps
 * it from running again. Pressing back on a one-page navigation stack minimizes the app instead of
 * leaving the page.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExtratoUsuarioPage : SearchPage, IViewFor<ExtratoUsuarioViewModel>
	{
        private ExtratoUsuarioViewModel _vm;
        public ExtratoUsuarioViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Setting the same model again skips both notifications and the rebinding.
                if (Equals(_vm, value))
                {
                    return;
                }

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
                if (Equals(ViewModel, value))
                {
                    return;
                }

                // Null passes this cast, but an object of another type throws
                // InvalidCastException.
                ViewModel = (ExtratoUsuarioViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        ExtratoUsuarioViewModel IViewFor<ExtratoUsuarioViewModel>.ViewModel
        {
            get => ViewModel;
            set
            {
                if (Equals(ViewModel, value))
                {
                    return;
                }

                ViewModel = value;
            }
        }

        public ExtratoUsuarioPage ()
		{
			InitializeComponent ();
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetLargeTitleDisplay(On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.LargeTitleDisplayMode.Always);
            NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must already be set here. The flag is set right after the task starts, not
            // when Inicializar finishes, so appearing again during loading does not start a second
            // run.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Any null link in this chain makes the comparison false, so the default back handling
            // runs; returning true marks the press as handled.
            if (ViewModel?.NavigationService?.NavigationStack?.Count == 1)
            {
                ViewModel.MinimizeApp();
                return true;
            }
            else
                return base.OnBackButtonPressed();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a cleared search box acts here: it runs FiltroCommand with an empty string,
            // e.g. when the user deletes the whole text.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                if (ViewModel != null && ViewModel.FiltroCommand != null)
                    ViewModel.FiltroCommand.Execute("");
            }
        }
    }
}
