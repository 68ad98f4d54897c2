/*
 * A Xamarin.Forms page titled "Cartões" that shows a BloquearCartaoViewModel assigned through
 * IViewFor. Setting either ViewModel property stores the model, raises change notices and makes it
 * the BindingContext. On first appearance the model's Inicializar runs on a background task, and a
 * flag stops it from running again. A separate ViewModel class builds a list of numbered DataItem
 * entries.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Data.DB.Productivity.Model;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga.SelecionarCartaoBloqueio
{
    public partial class SelecionarCartaoBloqueio : ContentPage, IViewFor<BloquearCartaoViewModel>
    {
        public SelecionarCartaoBloqueio()
        {
            Title = "Cartões";
            InitializeComponent();
        }

        private BloquearCartaoViewModel _vm;
        public BloquearCartaoViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Assigning the same instance returns early, so there is no repeated notification
                // or rebinding.
                if (Equals(_vm, value)) return;
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged();
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(ViewModel, value)) return;
                // Goes through the typed setter so binding stays in one place; a value of another
                // type throws InvalidCastException.
                ViewModel = (BloquearCartaoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be assigned before the page appears. The flag is set without waiting
            // for the task, so reappearing during initialization does not start it twice.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an empty or null text resets the filter, by running FiltroCommand with an empty string.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ViewModel?.FiltroCommand?.Execute("");
            }
        }
    }

    public class ViewModel
    {
        public ObservableCollection<DataItem> Items { get; set; }
         
        public ViewModel()
        {

            Items =  GenerateData(20);
        }

        private ObservableCollection<DataItem> GenerateData(int itemsCount)
        {
            ObservableCollection<DataItem> items = new ObservableCollection<DataItem>();
            // Counts 1 through itemsCount inclusive, so 20 gives "Data Item 1" to "Data Item 20";
            // zero gives an empty collection.
            for (int counter = 1; counter <= itemsCount; counter++)
            {
                items.Add(new DataItem("Data Item " + counter));
            }
            return items;
        }
}
}
