/*
 * Shows the terms screen and ties it to a TermosViewModel used both as a typed property and
 * through the untyped IViewFor interface. The constructor sets the status bar colour, iOS large
 * titles and the back button title from application resources. On first appearance it starts the
 * view model's initialisation in the background, and the hardware back button minimises the app
 * instead of leaving the page.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Inicio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermosPage : ContentPage, IViewFor<TermosViewModel>
    {
        #region Variables
        private TermosViewModel _vm;
        public TermosViewModel ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(_vm, value))
                {
                    return;
                }
                _vm = value;
                // The notice uses the interface property's full name, so listeners bound to
                // IViewFor.ViewModel also see the change.
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                // Setting BindingContext here points the XAML bindings at the new view model.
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
                // The cast throws InvalidCastException for any object that is not a
                // TermosViewModel.
                ViewModel = (TermosViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }
        #endregion

        #region Construtor
        public TermosPage()
        {
            InitializeComponent();

            IoCContainer
                .Container
                    .Resolve<IDevice>()
                    .SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);

            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);

            NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }
        #endregion

        #region Despachadores
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // PageDidLoaded is set as soon as the task starts, so a later reappearance does not
            // initialise again. ViewModel must be assigned before the page appears.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
        
        protected override bool OnBackButtonPressed()
        {
            ViewModel.MinimizeApp();
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
        #endregion
    }
}
