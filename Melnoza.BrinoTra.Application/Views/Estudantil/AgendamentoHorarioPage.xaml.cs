/*
 * A popup page that shows an AgendamentoHorarioViewModel. Setting the view model, through the
 * typed property or the IViewFor interface, raises change notices and makes it the binding
 * context. The constructor takes the status bar colour and back-button title from app resources
 * and turns on iOS large titles. On the first appearance, the view model's Inicializar starts in
 * the background, guarded by PageDidLoaded.
 */
using System.Threading.Tasks;
using Autofac;
using Xamarin.Essentials;
using Melnoza.BrinoTra.Application.Converter;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Estudantil
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgendamentoHorarioPage : PopupPage, IViewFor<AgendamentoHorarioViewModel>
    {
        private AgendamentoHorarioViewModel _vm;

        public AgendamentoHorarioViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Skipping an equal value avoids repeated notifications and rebinding.
                if (Equals(_vm, value))
                {
                    return;
                }
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                // XAML bindings then resolve against the view model.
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
                // The cast throws InvalidCastException for a non-null object of another type.
                ViewModel = (AgendamentoHorarioViewModel) value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public AgendamentoHorarioPage() : base()
        {
            InitializeComponent();

            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetLargeTitleDisplay(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.LargeTitleDisplayMode.Always);
            NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must be set before the page appears, or this dereference throws.
            if (!ViewModel.PageDidLoaded)
            {
                // The task is not awaited, so PageDidLoaded is set before Inicializar finishes.
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
