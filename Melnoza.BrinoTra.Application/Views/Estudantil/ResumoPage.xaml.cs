/*
 * Code-behind for the student summary page: it holds the typed view model, exposes it untyped
 * through IViewFor, and starts the view model's one-time initialization the first time the page
 * appears.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace Melnoza.BrinoTra.Application.Views.Estudantil
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResumoPage : ContentPage, IViewFor<ResumoViewModel>
    {
        private ResumoViewModel _vm;
        /// <summary>
        /// Assigning a new view model also makes it the BindingContext, so XAML bindings point at
        /// it; change notices go out under both the interface-qualified name and ViewModel, so
        /// listeners of either name are told.
        /// </summary>
        public ResumoViewModel ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(_vm, value))
                {
                    return;
                }
                _vm = value;

                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                BindingContext = ViewModel;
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

                // Casts to ResumoViewModel, so assigning any other type throws
                // InvalidCastException; the typed setter handles storage and BindingContext.
                ViewModel = (ResumoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public ResumoPage()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which creates listaDocumentos.
            listaDocumentos.ItemTemplate = CreateDocumentTemplate();
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // PageDidLoaded lives on the view model and limits loading to the first appearance;
            // ViewModel must already be set here or this line throws NullReferenceException.
            if (!ViewModel.PageDidLoaded)
            {
                // Inicializar starts on the thread pool and is not awaited, so OnAppearing returns
                // at once and PageDidLoaded is set before loading finishes.
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
