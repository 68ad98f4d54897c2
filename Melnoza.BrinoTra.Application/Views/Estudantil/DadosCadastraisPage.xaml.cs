/*
 * A registration-data page that binds a DadosCadastraisViewModel as its binding context and
 * forwards user actions to it. Assigning the view model through either the typed or the IViewFor
 * property updates the binding context and raises change notifications. The constructor styles the
 * status bar and navigation bar, and the first appearance starts the view model's initialization
 * in the background. The postal-code entry, the state button and the city button each hand off to
 * the view model or to the state picker.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Application.IoC;
using Xfx;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Autofac;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Application.Behavior;

namespace Melnoza.BrinoTra.Application.Views.Estudantil
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DadosCadastraisPage : ContentPage, IViewFor<DadosCadastraisViewModel>
    {
        private DadosCadastraisViewModel _vm;
        public DadosCadastraisViewModel ViewModel
        {
            get
            {
                return _vm;
            }
            set
            {
                // Skipping an equal value avoids redundant notifications and rebinding.
                if (Equals(_vm, value))
                    return;

                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                BindingContext = _vm;
            }
        }
        object IViewFor.ViewModel
        {
            get
            {
                return _vm;
            }
            set
            {
                if (Equals(ViewModel, value))
                    return;

                // Goes through the typed setter so the binding context is updated too; any other
                // type throws InvalidCastException.
                ViewModel = (DadosCadastraisViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public DadosCadastraisPage()
        {
            InitializeComponent();

            pickerEstados.IsVisible = true;
            // With opacity zero, focusing opens the picker's selection while the control itself
            // stays invisible.
            pickerEstados.Opacity = 0;
            pickerEstados.Focus();

            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetLargeTitleDisplay(On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.LargeTitleDisplayMode.Always);
            NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The flag lives on the view model, so initialization runs once per view model, not
            // once per appearance; ViewModel must already be set here.
            if (!ViewModel.PageDidLoaded)
            {
                // Not awaited, so the flag is set as soon as the task starts.
                Task.Run(() => { return ViewModel.Inicializar(); });

                ViewModel.PageDidLoaded = true;
            }

        }

        void Entry_Completed(System.Object sender, System.EventArgs e)
        {
            ViewModel.BuscarEnderecoCep(ViewModel.UsuarioDados.cep);
        }

        private void btnEstados_Clicked(object sender, EventArgs e)
        {
            pickerEstados.IsVisible = true;
            pickerEstados.Opacity = 0;
            pickerEstados.Focus();
        }

        private void btnCidades_Clicked(object sender, EventArgs e)
        {
            // If no command is set, the click does nothing.
            ViewModel.CidadeCommand?.Execute(null);
        }
    }
}
