/*
 * Xamarin.Forms page bound to an AnexarDocumentosViewModel. Setting the view model, typed or
 * through IViewFor, raises change notifications and makes it the BindingContext. The constructor
 * colours the status bar, shows large iOS titles and sets the back-button text from app resources.
 * On first appearance it starts the view model's initialization in the background.
 */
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
    public partial class AnexarDocumentosPage : IViewFor<AnexarDocumentosViewModel>
    {

        AnexarDocumentosViewModel _vm;

        public AnexarDocumentosViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // Assigning the same instance returns early, so no notifications fire and
                // BindingContext is not reset.
                if (Equals(_vm, value)) return;
                _vm = value;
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
                if (Equals(ViewModel, value)) return;
                // A non-null value of another type throws InvalidCastException here.
                ViewModel = (AnexarDocumentosViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public AnexarDocumentosPage()
        {
            InitializeComponent();
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must be set before the page appears, or this throws
            // NullReferenceException.
            if (!ViewModel.PageDidLoaded)
            {
                // Inicializar is not awaited, so PageDidLoaded is set at once and later
                // appearances skip it even if it is still running.
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
