/*
 * Code-behind that keeps the typed ResumoHoraMarcadaVeiculoViewModel and the page's BindingContext
 * in step, installs the code-built item template after the XAML loads, and starts the view model's
 * Inicializar on a background task the first time the page appears with that view model.
 */
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResumoHoraMarcadaVeiculoPage : ContentPage, IViewFor<ResumoHoraMarcadaVeiculoViewModel>
    {
        ResumoHoraMarcadaVeiculoViewModel _vm;
        public ResumoHoraMarcadaVeiculoViewModel ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(this._vm, value))
                {
                    return;
                }

                this._vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => this._vm;
            set
            {
                if (Equals(this.ViewModel, value))
                {
                    return;
                }

                // A value of another type makes this cast throw.
                this.ViewModel = (ResumoHoraMarcadaVeiculoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public ResumoHoraMarcadaVeiculoPage()
        {
            InitializeComponent();
            // listaItens exists only after InitializeComponent, so the template is assigned after
            // it.
            listaItens.ItemTemplate = CriarTemplateItem();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Requires ViewModel to be set; PageDidLoaded is set right after scheduling, so
            // re-appearing does not start Inicializar again while the flag stays set.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
