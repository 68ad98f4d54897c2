/*
 * Statement page built on SearchPage and bound to an ExtratoTicketsViewModel. The constructor
 * takes extratoTicketsTemplateSelector from the page resources and gives both of its templates the
 * single card from LoadDataTemplate. It then styles the status bar, iOS large title and back
 * button. The ViewModel setter raises notifications and resets BindingContext, and OnAppearing
 * starts Inicializar once per model. Clearing the search box re-runs the filter with an empty
 * string.
 */
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Application.TemplateSelector;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtratoTicketsPage : SearchPage, IViewFor<ExtratoTicketsViewModel>
    {

        private ExtratoTicketsViewModel _vm;
        public ExtratoTicketsViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // For an unchanged model, notifications and rebinding are skipped.
                if (Equals(_vm, value)) return;
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                base.BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get { return _vm; }
            set
            {
                if (Equals(this.ViewModel, value)) return;

                this.ViewModel = (ExtratoTicketsViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public ExtratoTicketsPage()
        {
            InitializeComponent();
            var seletor = (ExtratoTicketsTemplateSelector)Resources["extratoTicketsTemplateSelector"];
            // Both selector properties get one shared DataTemplate instance, so either branch
            // renders the same card. This must run after InitializeComponent has loaded the
            // selector resource.
            seletor.ExtratoOnibusTemplate = seletor.ExtratoBarcasTemplate = LoadDataTemplate();
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!ViewModel.PageDidLoaded)
            {
                // Not awaited; PageDidLoaded is set immediately, so later appearances never start
                // a second Inicializar for this model.
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an emptied search box acts here: FiltroCommand runs with an empty string, and
            // nothing happens when there is no model or command. Non-empty text does not filter
            // from this handler.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ViewModel?.FiltroCommand?.Execute("");
            }
        }
    }
}
