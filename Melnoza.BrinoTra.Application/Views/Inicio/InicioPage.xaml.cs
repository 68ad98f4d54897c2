/*
 * Start page bound to an InicioViewModel. The typed ViewModel property and the navigation
 * interface property share one field and one BindingContext. The constructor sets the status bar
 * to the app's "Primary" colour and asks iOS for large titles. On its first appearance the page
 * starts the view model's initialization in the background. The back button minimizes the app.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Inicio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InicioPage : ContentPage, Infra.Application.Navigation.IViewFor<Melnoza.BrinoTra.Application.ViewModel.Inicio.InicioViewModel>
    {

        #region Properties
        InicioViewModel _vm = null;

        public InicioViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // Assigning the same instance again returns early, so it raises no notifications
                // and does not rebind.
                if (Object.Equals(_vm, value))
                    return;
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged("ViewModel");
                // XAML bindings resolve against the view model from here on.
                this.BindingContext = _vm;
            }
        }


        object Infra.Application.Navigation.IViewFor.ViewModel
        {
            get { return _vm; }
            set
            {
                if (Object.Equals(this.ViewModel, value))
                    return;
                // The typed setter does the storing, notifying and binding; a value of another
                // type makes this cast throw.
                this.ViewModel = (InicioViewModel)value;

                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        #endregion
        #region Construtures
        public InicioPage()
        {
            InitializeComponent();

            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetLargeTitleDisplay(Xamarin.Forms.PlatformConfiguration.iOSSpecific.LargeTitleDisplayMode.Always);
        }

        protected override bool OnBackButtonPressed()
        {
            this.ViewModel.MinimizeApp();
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
        #endregion

        #region Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be set before the page appears. The flag is set as soon as the task
            // starts, not when it ends, so later appearances never start initialization again.
            if(!this.ViewModel.PageDidLoaded)
            {
                Task.Run(() => { return this.ViewModel.Inicializar();});
                this.ViewModel.PageDidLoaded = true;
            }
        }
        #endregion
    }
}
