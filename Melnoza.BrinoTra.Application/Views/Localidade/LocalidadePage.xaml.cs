/*
 * Xamarin.Forms page that binds to a LocalidadeViewModel and opens a location picker that stays
 * invisible through zero opacity. Assigning the view model through either the typed or the
 * interface property updates BindingContext and raises change notifications. On first appearance
 * it starts the view model's initialization on a background task. The back button minimizes the
 * app instead of leaving the page.
 */
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Localidade;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Rg.Plugins.Popup.Pages;
using FFImageLoading.Forms;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Localidade
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalidadePage : ContentPage , IViewFor<LocalidadeViewModel>
    {
        private LocalidadeViewModel _vm;

        private int contador;

        public LocalidadePage()
        {
            InitializeComponent();

            // The picker stays visible but fully transparent, so Focus can act on it while it
            // stays unseen.
            pickerLocalidade.IsVisible = true;
            pickerLocalidade.Opacity = 0;
            pickerLocalidade.Focus();

            // The cast throws if the "Primary" resource is missing or is not a Color.
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
        }

        public LocalidadePage(LocalidadeViewModel viewModel)
        {
            InitializeComponent();
            this.ViewModel = viewModel;
            BindingContext = this.ViewModel;

            pickerLocalidade.IsVisible = true;
            pickerLocalidade.Opacity = 0;
            pickerLocalidade.Focus();


            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
        }

        public LocalidadeViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // Equal values return early, so bindings are not refreshed again.
                if (Equals(_vm,value))
                    return;

                _vm = value;
                // This name matches the explicit interface member, so bindings through
                // IViewFor.ViewModel refresh too.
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
                // A value of any other type throws InvalidCastException here.
                ViewModel = (LocalidadeViewModel)value;

                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        void ExtButton_Clicked(System.Object sender, System.EventArgs e)
        {
            pickerLocalidade.IsVisible = true;
            pickerLocalidade.Opacity = 0;
            pickerLocalidade.Focus();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be assigned before the page appears; the parameterless constructor
            // leaves it null.
            if (!ViewModel.PageDidLoaded)
            {
                // The task is not awaited, so the flag below is set before initialization finishes
                // and later appearances skip it.
                Task.Run(() => { return ViewModel.Inicializar(); });
                ViewModel.PageDidLoaded = true;

            }
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.MinimizeApp();

            // Returning true consumes the back press, so the page is not popped.
            return true;

        }
        
    }
}
