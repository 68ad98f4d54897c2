/*
 * Code-behind for a registration page that stores its view model, makes it the binding context,
 * and passes state, city and postal-code lookups to it. The typed ViewModel setter is the one
 * place the model is stored, and the untyped interface property casts and forwards to it. The
 * first appearance starts initialization on a background task.
 */
using System.Threading.Tasks;
using System;
using Autofac;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Melnoza.BrinoTra.Application.ViewModel.Login;

namespace Melnoza.BrinoTra.Application.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastroUsuarioPage : Xamarin.Forms.ContentPage, IViewFor<CadastroUsuarioViewModel>
    {
        private CadastroUsuarioViewModel _vm;
     
        public CadastroUsuarioViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Returning early on the same instance avoids repeated change notifications and
                // resetting the binding context.
                if (Equals(_vm, value))
                    return;

                _vm = value;

                // ReSharper disable once ExplicitCallerInfoArgument
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                // XAML bindings follow whichever view model was assigned last.
                base.BindingContext = this._vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(ViewModel, value))
                    return;

                // A value of another type throws InvalidCastException here, while null passes
                // through the cast.
                ViewModel = (CadastroUsuarioViewModel)value;

                // ReSharper disable once ExplicitCallerInfoArgument
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public CadastroUsuarioPage()
        {
            InitializeComponent();

            // The picker stays visible but transparent and ignores touches, so it can still take
            // focus when btnEstados_Clicked calls it.
            pickerEstados.IsVisible = true;
            pickerEstados.Opacity = 0;
            pickerEstados.InputTransparent = true;

            IoC.IoCContainer.Container.Resolve<Infra.Platform.Services.IDevice>().SetStatusBarColor((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetLargeTitleDisplay(Xamarin.Forms.PlatformConfiguration.iOSSpecific.LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
           
            // ViewModel must be assigned before the page appears. The flag prevents a second
            // initialization, and it is set before the unawaited task finishes.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
        private void btnEstados_Clicked(object sender, EventArgs e)
        {
            pickerEstados.IsVisible = true;
            pickerEstados.Opacity = 0;
            pickerEstados.InputTransparent = true;

            pickerEstados.Focus();
        }

        private void btnCidades_Clicked(object sender, EventArgs e) => ViewModel.CidadeCommand?.Execute(null);

        private async void OnDisplayAlertButtonClicked(object sender, EventArgs e)
        {
            // Only null is skipped, so an empty CEP still starts a lookup.
            if (ViewModel.CEP != null)
            {

                ViewModel.BuscarEnderecoCep(ViewModel.CEP);
            }
        }
    }
}
