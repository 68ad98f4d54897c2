/*
 * Code-behind for a Xamarin.Forms page bound to AgendamentoViewModel. Assigning the view model
 * through either the typed or the untyped IViewFor property sets it as the BindingContext. When
 * the page first appears, the view model's Inicializar runs once on a background task.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Application.Views.Estudantil
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgendamentoPage : ContentPage, IViewFor<AgendamentoViewModel>
    {
        private AgendamentoViewModel _vm;

        public AgendamentoViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Skips the change notifications and the rebinding when the same instance is
                // assigned again.
                if (EqualityComparer<AgendamentoViewModel>.Default.Equals(_vm, value))
                    return;
                _vm = value;
                // Raises the notification under the explicit interface member's full name as well
                // as the plain name.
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
                // A value that is not an AgendamentoViewModel makes the cast below throw
                // InvalidCastException.
                if (object.Equals(ViewModel, value))
                    return;
                ViewModel = (AgendamentoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public AgendamentoPage()
        {
            InitializeComponent();
            IoCContainer.Container.Resolve<IDevice>()
                .SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            this.On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be assigned before the page appears. The PageDidLoaded flag on the
            // view model keeps later appearances from running Inicializar again.
            if (!ViewModel.PageDidLoaded)
            {
                // The task is not awaited, so Inicializar runs off the UI thread while the page
                // keeps rendering.
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
        }
    }
}
