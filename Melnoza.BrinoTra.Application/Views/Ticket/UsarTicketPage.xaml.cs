/*
 * Code-behind for UsarTicketPage: it keeps the typed view model and BindingContext in step, sets
 * the status bar colour and iOS large titles, runs Inicializar once per view model on a background
 * task, and forwards its two buttons to events on GlobalResources.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsarTicketPage : ContentPage, IViewFor<UsarTicketViewModel>
    {
        private UsarTicketViewModel _vm;
        public UsarTicketViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Assigning the same view model again raises no notifications and leaves
                // BindingContext unchanged.
                if (Equals(_vm, value))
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
                if (Equals(ViewModel, value))
                {
                    return;
                }

                ViewModel = (UsarTicketViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public UsarTicketPage()
        {
            InitializeComponent();

            // The colour is read from the application resources, not the page's, and the cast
            // requires Primary to hold a Color.
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);

            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);

            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be set before the page appears; setting the flag right after
            // scheduling keeps later appearances from starting Inicializar again.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() =>
                {
                    return ViewModel.Inicializar();
                });

                ViewModel.PageDidLoaded = true;
            }
        }

        /// <summary>
        /// Raises the used event on the shared GlobalResources instance; Button_Clicked_1 below
        /// raises the rejected one.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            GlobalResources.Current.InvokeHCETicketUsedEvent();
        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            GlobalResources.Current.InvokeHCETicketRejectedEvent();
        }
    }
}
