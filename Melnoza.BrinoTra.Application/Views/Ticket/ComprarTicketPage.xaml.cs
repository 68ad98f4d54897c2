/*
 * Purchase page that binds itself to a ComprarTicketViewModel and, on first appearance, starts
 * that model's Inicializar in the background. The ViewModel setter is where the model is replaced:
 * it raises change notifications and resets BindingContext, and the untyped IViewFor setter routes
 * through it. The constructor installs the fee list template and styles the page. OnAppearing uses
 * the model's PageDidLoaded flag so that loading starts once per model.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComprarTicketPage : ContentPage, IViewFor<ComprarTicketViewModel>
    {
        private ComprarTicketViewModel _vm;
        public ComprarTicketViewModel ViewModel
        {
            get => _vm;
            set
            {
                // When the model is equal, return early so that no notification is raised and
                // BindingContext is not reset.
                if (object.Equals(_vm, value)) return;
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                // This is set last, so bindings re-evaluate against the new model after listeners
                // have been notified.
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => _vm;
            set
            {
                if (object.Equals(this.ViewModel, value)) return;
                // The cast throws InvalidCastException for a non-null object of another type; null
                // passes through.
                this.ViewModel = (ComprarTicketViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public ComprarTicketPage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates the listaTaxas field.
            listaTaxas.ItemTemplate = CriarTemplateDescricao();

            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            this.On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);

            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (this.ViewModel.PageDidLoaded) return;

            // Inicializar is not awaited, so PageDidLoaded is set at once, before it finishes, and
            // a quick reappearance does not start a second run. ViewModel must be assigned before
            // the page appears.
            Task.Run(() => this.ViewModel.Inicializar());

            this.ViewModel.PageDidLoaded = true;
        }
    }
}
