/*
 * Popup page that shows an AgendamentoLocalViewModel. Assigning the view model through either the
 * typed or the IViewFor property stores it, raises change notifications and makes it the
 * BindingContext. The constructor sets the status bar colour, iOS large-title display and
 * back-button text from application resources. On appearing, the view model's initialization is
 * started only once, guarded by a flag kept on the view model itself.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.Page;

namespace Melnoza.BrinoTra.Application.Views.Estudantil
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgendamentoLocalPage : PopupPage, IViewFor<AgendamentoLocalViewModel>
    {
        #region Propriedades

        public AgendamentoLocalViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Skips notifications and rebinding when the same instance is assigned again.
                if (Equals(_vm, value)) { return; }
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                base.BindingContext = _vm;
            }
        }
        object IViewFor.ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(ViewModel, value)) { return; }
                // Routes through the typed setter so binding stays in one place; a value of
                // another type throws InvalidCastException.
                ViewModel = (AgendamentoLocalViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        private AgendamentoLocalViewModel _vm;

        #endregion

        #region  Construtores

        public AgendamentoLocalPage()
        {
            InitializeComponent();
            // Requires a Color resource keyed "Primary" in the application resources.
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        #endregion

        #region Métodos

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must be assigned before the page appears.
            if (!ViewModel.PageDidLoaded)
            {
                // Not awaited, so the page is shown while initialization still runs in the
                // background.
                Task.Run(async () => await ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }

        #endregion
    }
}
