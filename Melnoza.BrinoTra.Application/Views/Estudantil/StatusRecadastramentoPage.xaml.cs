/*
 * Popup page that shows a StatusRecadastramentoViewModel and binds to it. Assigning the model
 * through either the typed or the IViewFor property sets BindingContext and raises change
 * notifications. The constructor applies status bar color, iOS large-title mode and back-button
 * text from app resources. On first appearance the model's initialization starts on a background
 * thread.
 */
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Melnoza.BrinoTra.Application.Views.Estudantil
{
    public partial class StatusRecadastramentoPage : PopupPage, IViewFor<StatusRecadastramentoViewModel>
    {
        #region Propriedades

        private StatusRecadastramentoViewModel _vm;
        public StatusRecadastramentoViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // Returning early on an equal value avoids repeated notifications and rebinding.
                if (Equals(_vm, value))
                    return;

                _vm = value;
                // Raised under the interface-qualified name so listeners on IViewFor.ViewModel
                // also see the change.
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
                if (Equals(ViewModel, value))
                    return;

                // A value that is not StatusRecadastramentoViewModel throws here; null passes the
                // cast.
                ViewModel = (StatusRecadastramentoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }
        #endregion

        #region Construtor
        public StatusRecadastramentoPage()
		{
            InitializeComponent();

            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);

            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);

            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }
		#endregion

        #region Métodos de Inicialização

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be assigned before the page appears. Inicializar is not awaited, and
            // the flag keeps later appearances from starting it again.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
        #endregion
    }
}
