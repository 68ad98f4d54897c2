/*
 * Backs a city-picker popup for one state. It loads the state's cities from the address service,
 * keeps the full result in CidadesBruto, and shows a filtered copy in Cidades that follows the
 * text in Filtro. Inicializar loads and filters once, while FiltroCommand reapplies the filter to
 * the cached list without calling the service again. The select and cancel commands report the
 * outcome through OnSelected: listeners receive the chosen city on selection and null on cancel.
 * Service calls use the current Praca's host and RawDescriptografado from GlobalResources together
 * with the state's id.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Endereco
{
    public class SelecaoCidadeViewModel : NavigationViewModel
    {

        #region Propriedades

        /* Services */
        protected IEnderecoServices _enderecoServices
        {
            get { return _enderecoServicesField; }
            set
            {
                if (object.Equals(_enderecoServicesField, value))
                {
                    return;
                }
                _enderecoServicesField = value;
                OnPropertyChanged(nameof(_enderecoServices));
            }
        }
        private IEnderecoServices _enderecoServicesField;

        /// <summary>
        /// Resolved in the constructor and used by Inicializar to hide the keyboard when loading
        /// starts.
        /// </summary>
        protected IKeyboardHelper _keyboardHelper;

        /* DTO */
        private EstadoDTO Estado
        {
            get { return estadoField; }
            set
            {
                if (object.Equals(estadoField, value))
                {
                    return;
                }
                estadoField = value;
                OnPropertyChanged(nameof(Estado));
            }
        }
        private EstadoDTO estadoField;
        /// <summary>
        /// The unfiltered cities as the service returned them. FiltrarCidades reads from this list,
        /// so it must be loaded before any filtering.
        /// </summary>
        public ICollection<CidadeDTO> CidadesBruto
        {
            get => cidadesBrutoField;
            set
            {
                if (object.Equals(cidadesBrutoField, value))
                { 
                    return;
                }
                cidadesBrutoField = value;
                OnPropertyChanged(nameof(CidadesBruto));
            }
        }
        private ICollection<CidadeDTO> cidadesBrutoField;
        /// <summary>
        /// Replaced with a new collection on each filter pass instead of being edited in place, so
        /// this setter's change notification is what refreshes the bound list.
        /// </summary>
        public ObservableCollection<CidadeDTO> Cidades
        {
            get => cidadesField;
            set
            {
                if (object.Equals(cidadesField, value))
                {
                    return;
                }
                cidadesField = value;
                OnPropertyChanged(nameof(Cidades));
            }
        }
        private ObservableCollection<CidadeDTO> cidadesField;
        /// <summary>
        /// The currently selected city, bound from the view and read by SelecionarCommand.
        /// </summary>
        public CidadeDTO Cidade
        {
            get => cidadeField;
            set
            {
                if (object.Equals(cidadeField, value))
                {
                    return;
                }
                cidadeField = value;
                OnPropertyChanged(nameof(Cidade));
            }
        }
        private CidadeDTO cidadeField;


        /* Filtro */
        public string Filtro
        {
            get => filtroField;
            set
            {
                if (string.Equals(filtroField, value, StringComparison.Ordinal))
                {
                    return;
                }
                filtroField = value;
                OnPropertyChanged(nameof(Filtro));
            }
        }
        private string filtroField;
        #endregion


        public event OnSelectedEventArgs OnSelected;
        public SelecaoCidadeViewModel(EstadoDTO estado)
        {
            Title = "Cidade";
            // The services are resolved on a pool thread, and Wait blocks the constructor until
            // all three are set, so they are ready before Estado is assigned.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _enderecoServices = IoCContainer.Container.Resolve<IEnderecoServices>();
                _keyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();
            }).Wait();
            Estado = estado;
        }


        #region Métodos
        public async Task Inicializar()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                Busy();
                Refreshing();
                // Hiding the keyboard touches the UI, so it is posted to the main thread, and the
                // load continues without waiting for it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _keyboardHelper.HideKeyboard();
                });
                // CidadesBruto must be assigned before FiltrarCidades runs, because that method
                // reads the property.
                CidadesBruto = await CarregarCidades();
                FiltrarCidades(CidadesBruto);
                NotBusy();
                NotRefreshing();
            }
            catch (AppException apex)
            {
                NotBusy();
                NotRefreshing();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", apex.Message, "OK");
                    await NavigationService.PopPopupAsync();
                });
            }
            finally
            {
                NotBusy();
                NotRefreshing();
            }
        }
        public async Task<ICollection<CidadeDTO>> CarregarCidades()
        {
            // Estado must be non-null here, and Estado.id selects which cities the service
            // returns.
            return await _enderecoServices.ConsultarCidades(
                GlobalResources.Current.Praca.host,
                GlobalResources.Current.Praca.RawDescriptografado,
                Estado.id);
        }
        public void FiltrarCidades(ICollection<CidadeDTO> cidades)
        {
            // A null, empty or whitespace-only Filtro shows the full list.
            if (!string.IsNullOrEmpty(Filtro) && !string.IsNullOrWhiteSpace(Filtro))
            {
                // Both sides are lowercased before the containment check, and only cities whose
                // estadoId equals Estado.id are kept. With Filtro "CLARO", a city "Rio Claro" in
                // the same state is kept. The filter text is not trimmed, so a leading space must
                // also appear in the name.
                var teste = CidadesBruto.Where(c=> c.estadoId == Estado.id && c.descricao.ToLower().Contains(Filtro.ToLower()));
                Cidades = new ObservableCollection<CidadeDTO>(teste);
            }
            else
            {
                // Copies every cached city without the estadoId check used above.
                Cidades = new ObservableCollection<CidadeDTO>(CidadesBruto);
            }
        }
        #endregion

        #region Comandos
        /* Filtro */
        public ICommand FiltroCommand => _filtroCommand ?? (_filtroCommand = new Command(async () => await ExecuteFiltroCommand()));
        private ICommand _filtroCommand;
        public virtual async Task ExecuteFiltroCommand()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                Busy();
                Refreshing();
                // Works on the cached CidadesBruto, so no service call is made.
                FiltrarCidades(CidadesBruto);
                NotBusy();
                NotRefreshing();
            }
            catch (AppException apex)
            {
                NotBusy();
                NotRefreshing();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", apex.Message, "OK");
                });
            }
        }
        
        
        /* Selecionar */
        public ICommand SelecionarCommand => _selecionarCommand ?? (_selecionarCommand = new Command(async () => await ExecuteSelecionarCommand()));
        private ICommand _selecionarCommand;
        public virtual async Task ExecuteSelecionarCommand()
        {
            // Nothing is raised until a city is chosen; the user gets an alert instead.
            if (Cidade == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", "Selecione a cidade.");
                });
            }
            else
            {
                if (OnSelected != null)
                {
                    OnSelected(this, Cidade);
                }
            }
        }


        /* Cancelar */
        public ICommand CancelarCommand => _cancelarCommand ?? (_cancelarCommand = new Command(async () => await ExecuteCancelarCommand()));
        private ICommand _cancelarCommand;
        public virtual async Task ExecuteCancelarCommand()
        {
            // Cancel is reported as a null city through the same event, and this view model does
            // not close the popup itself.
            if (OnSelected != null)
            {
                OnSelected(this, null);
            }
        }
        #endregion
    }
}
