/*
 * Popup page for choosing a city, bound to its view model, which it starts initializing the first
 * time it appears. Setting the view model through either property stores it, raises change
 * notifications and makes it the binding context; one must be set before the page appears.
 */
namespace Melnoza.BrinoTra.Application.Views.Endereco
{
    using System.Threading.Tasks;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using Melnoza.BrinoTra.Application.ViewModel.Endereco;
    using Melnoza.BrinoTra.Infra.Application.Navigation;

    /// <summary>
    /// Page to select the city.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelecaoCidadePage : PopupPage, IViewFor<SelecaoCidadeViewModel>
    {
        #region Fields

        private SelecaoCidadeViewModel _vm;

        #endregion

        #region Properties

        public SelecaoCidadeViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Reassigning the same instance returns early, so no notifications fire and the
                // binding context is left as is.
                if (Equals(_vm, value)) return;

                _vm = value;
                // Raised under the explicit interface property's full name so listeners of
                // IViewFor.ViewModel also hear it.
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

                // A value of another type makes this cast throw InvalidCastException.
                ViewModel = (SelecaoCidadeViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        #endregion

        #region Builders

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SelecaoCidadePage()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        #region Ovveride

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!ViewModel.PageDidLoaded)
            {
                // Not awaited: Inicializar runs on the thread pool and the flag is set before it
                // finishes, so later appearances never restart it.
                Task.Run(() => { return ViewModel.Inicializar(); });
                ViewModel.PageDidLoaded = true;
            }

        }

        #endregion

        #endregion


    }
}
