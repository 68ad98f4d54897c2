/*
 * Binds a BoletoViewModel as the page's context, styles the status bar and iOS title, and starts
 * the view model's initialization in the background when the page first appears.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Melnoza.BrinoTra.Application.ViewModel.Pagamento;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Platform.Services;

namespace Melnoza.BrinoTra.Application.Views.Pagamento
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoletoPage : ContentPage, IViewFor<BoletoViewModel>
    {
        BoletoViewModel _vm;

        public BoletoViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Equal values return early, so no change notifications fire and BindingContext is
                // not reset.
                if (object.Equals(_vm, value))
                {
                    return;
                }
                _vm = value;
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
                if (object.Equals(ViewModel, value))
                {
                    return;
                }
                // A value that is not a BoletoViewModel throws InvalidCastException here.
                ViewModel = (BoletoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public BoletoPage()
        {
            InitializeComponent();

            // The global container must be built before this page is constructed.
            var device = IoCContainer.Container.Resolve<IDevice>();
            device.SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);

            On<iOS>().SetLargeTitleDisplay(Xamarin.Forms.PlatformConfiguration.iOSSpecific.LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must be set before the page appears. The flag lives on the view model, so
            // returning to the page skips initialization, and it is set as soon as Inicializar is
            // started, not when it finishes.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }

		/// <summary>
		/// Focusing the entry moves focus to the picker, so the value is chosen from the picker's
		/// list.
		/// </summary>
		void entryTipoEndereco_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
			 pickerTipoEndereco.Focus();
		}

		void entryEstado_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
			 pickerEstado.Focus();
		}

	}
}
