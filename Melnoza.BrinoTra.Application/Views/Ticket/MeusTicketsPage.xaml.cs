/*
 * Code-behind for the ticket list page: it plugs three code-built item templates into the XAML
 * template selector, keeps the typed view model and BindingContext in step, and starts the view
 * model's loading the first time the page appears. It also handles the back button at the root of
 * navigation and resets the filter when the search box is cleared.
 */
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.TemplateSelector;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeusTicketsPage : SearchPage, IViewFor<MeusTicketsViewModel>

    {
        private MeusTicketsViewModel _vm;
        public MeusTicketsPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which fills Resources; the cast fails if the key is
            // missing or holds another type. Each template gets this page as its parent so page
            // resources override application ones.
            var seletor = (MeusTicketsTemplateSelector)Resources["meusTicketsItemTemplate"];
            seletor.TicketOnibusTemplate = new DataTemplate(new TicketOnibusItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
            seletor.TicketBarcasTemplate = new DataTemplate(new TicketBarcasItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
            seletor.TicketBarcasHoraMarcadaTemplate = new DataTemplate(new TicketBarcasHoraMarcadaItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color) Xamarin.Forms.Application.Current.Resources["Primary"]);

            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }
        public MeusTicketsViewModel ViewModel
        {
            get => this._vm;
            set
            {
                if (Equals(this._vm, value)) return;
                this._vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(this.ViewModel));
                BindingContext = this._vm;
            }
        }
        
        object IViewFor.ViewModel
        {
            get => this._vm;

            set
            {
                if (Equals(this.ViewModel, value)) return;
                // A value that is not a MeusTicketsViewModel makes this cast throw
                // InvalidCastException; null passes.
                this.ViewModel = (MeusTicketsViewModel) value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be set before the page appears. The flag lives on the view model, so
            // Inicializar runs once per view model; it is set right after scheduling, so returning
            // to the page does not start a second run.
            if (!this.ViewModel.PageDidLoaded)
            {
                Task.Run(() => { return this.ViewModel.Inicializar(); });
                this.ViewModel.PageDidLoaded = true;
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Any null link makes the comparison false, so base handling applies; with this as the
            // only page, the app is minimized and true stops the default back action.
            if (this.ViewModel?.NavigationService?.NavigationStack?.Count == 1)
            {
                this.ViewModel.MinimizeApp();
                return true;
            }

            return base.OnBackButtonPressed();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only clearing the box acts here, running FiltroCommand with an empty string;
            // non-empty text is not handled in this method.
            if (string.IsNullOrEmpty(e.NewTextValue))
                this.ViewModel?.FiltroCommand?.Execute("");
        }

    }
}
