/*
 * Code-behind for a Xamarin.Forms search page bound to a SolicitacoesUsuarioViewModel. Setting the
 * view model through either property makes it the BindingContext and raises change notifications.
 * The constructor styles the status bar, iOS title and back button from application resources. The
 * first appearance starts the view model's initialization once. Back on the root page minimizes
 * the app, and clearing the search text runs the filter command with an empty string.
 */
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
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SolicitacoesUsuarioPage : Infra.Application.Controls.SearchPage, IViewFor<SolicitacoesUsuarioViewModel>
    {
        private SolicitacoesUsuarioViewModel _vm;

        public SolicitacoesUsuarioViewModel ViewModel
        {
            get => _vm;
            set
            {
                // An equal view model returns early, so no notifications fire and BindingContext
                // is not reset.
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

                // A value of another type makes this cast throw, while null passes and clears the
                // view model.
                ViewModel = (SolicitacoesUsuarioViewModel) value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public SolicitacoesUsuarioPage()
        {
            InitializeComponent();

            // The "Primary" resource must hold a Color, or the unboxing cast throws.
            IoCContainer.Container.Resolve<IDevice>()
                .SetStatusBarColor((Color) Xamarin.Forms.Application.Current.Resources["Primary"]);

            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);

            NavigationPage.SetBackButtonTitle(this,
                Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be set before the page appears. The flag is set without waiting for
            // Inicializar, so coming back to the page never starts it twice.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(async () => await ViewModel.Inicializar());

                ViewModel.PageDidLoaded = true;
            }  
        }

        protected override bool OnBackButtonPressed()
        {
            // A null anywhere in this chain makes the comparison false, so default back handling
            // runs.
            if (ViewModel?.NavigationService?.NavigationStack?.Count == 1)
            {
                ViewModel.MinimizeApp();

                return true;
            }

            return base.OnBackButtonPressed();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only null or empty text triggers the filter; typed text is not handled here.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ViewModel?.FiltroCommand?.Execute("");
            }
        }
    }
}
