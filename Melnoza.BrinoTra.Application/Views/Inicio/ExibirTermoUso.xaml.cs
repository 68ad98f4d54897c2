/*
 * Popup page that shows a view model bound as its BindingContext. Assigning the view model through
 * either the typed property or the interface property funnels into one setter, which raises change
 * notifications and rebinds the XAML. On the first appearance it starts the view model's
 * initialization in the background and sets a flag, so later appearances skip it. ViewModel must
 * be assigned before the page appears.
 */
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Inicio
{
    #region Class: ExibirTermoUso
    /// <summary>
    /// View: ExibirTermoUso
    /// Tela do ExibirTermoUso
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExibirTermoUso : PopupPage, IViewFor<ExibirTermoUsoViewModel>
    {
        #region Private Fields

        /// <summary>
        /// ViewModel _vm
        /// VM da Tela
        /// </summary>
        private ExibirTermoUsoViewModel _vm;

        #endregion

        #region Public Properties

        /// <summary>
        /// ExibirTermoUsoViewModel -> ViewModel <br />
        /// Propriedade da VM da Tela
        /// </summary>
        public ExibirTermoUsoViewModel ViewModel
        {
            get => _vm; set
            {
                // Assigning the same instance again returns early, avoiding duplicate
                // notifications and rebinding.
                if (Equals(_vm, value))
                {
                    return;
                }
                _vm = value;
                // Notifies under the interface's full member name, so listeners of the explicit
                // IViewFor.ViewModel also see the change.
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged();
                // Rebinding after the field update lets XAML bindings resolve against the new
                // instance.
                BindingContext = _vm;
            }
        }

        /// <summary>
        /// ExibirTermoUsoViewModel -> ViewModel <br />
        /// Propriedade da VM da Tela
        /// </summary>
        object IViewFor.ViewModel
        {
            get => _vm; set
            {
                if (Equals(ViewModel, value))
                {
                    return;
                }
                // The cast throws for a value that is not an ExibirTermoUsoViewModel; null passes
                // through.
                ViewModel = (ExibirTermoUsoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        #endregion

        #region Construtor
        /// <summary>
        /// Construtor 
        /// </summary>
        public ExibirTermoUso()
        {
            InitializeComponent();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Qnd a página é carregada
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!ViewModel.PageDidLoaded)
            {
                // The task is not awaited, so the page appears without waiting for Inicializar to
                // finish.
                Task.Run(() => ViewModel.Inicializar());
                // The flag is set as soon as initialization starts, so reappearing never starts it
                // again.
                ViewModel.PageDidLoaded = true;
            }
        }
        #endregion
    }
    #endregion
}
