/*
 * View model for a screen that loads a list of line-fare DTOs from the ticket service, filters it
 * locally, toggles a line's favorite flag and opens a purchase page for a tapped entry.
 * Inicializar decides, from the current user's ticket2d settings, whether lines are fetched by
 * line/type ids or in full, and the refresh and favorite commands reuse that choice through
 * BucarPorTipoLinha, LinId and TypeId. Each load stores the same collection in both LinhasTarifas,
 * which is what is shown, and _linhasTarifasCompletas, the unfiltered source. Filtering replaces
 * only LinhasTarifas, so later filters start again from the full list. IsBusy guards most entry
 * points against running while another operation is still in progress.
 */
using Autofac;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System.Linq;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    using IoC = Melnoza.BrinoTra.Application.IoC.IoCContainer;

    public class LinhasTarifasViewModel : NavigationViewModel
    {        
        protected ITicketServices _ticketServices;
        protected IKeyboardHelper _keyboardHelper;

        /// <summary>
        /// Services are resolved on a thread-pool task and the constructor blocks on Wait, so the
        /// navigation service, ticket services and keyboard helper are all set before any command
        /// can run.
        /// </summary>
        public LinhasTarifasViewModel()
        {
            Title = "Comprar Tickets";
            Task.Run(() =>
            {
                NavigationService = IoC.Container.Resolve<INavigationService>();
                _ticketServices = IoC.Container.Resolve<ITicketServices>();
                _keyboardHelper = IoC.Container.Resolve<IKeyboardHelper>();
            }).Wait();
        }
      
        /// <summary>
        /// While busy this reports records as present, so an empty state is not shown in the middle
        /// of a load. Otherwise it is true only for a non-null list with at least one item.
        /// </summary>
        protected override void SetHasRecords()
        {
            if (IsBusy)
                HasRecords = true;
            else
                HasRecords = LinhasTarifas != null && LinhasTarifas.Count > 0;
        }

        private System.Collections.ObjectModel.ObservableCollection<LinhaTarifaDTO> _linhasTarifas;
        /// <summary>
        /// Holds the last unfiltered load. FiltrarItem reads from here, so typing "10" and then "1"
        /// matches "1" against the full list, not against the "10" results.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<LinhaTarifaDTO> _linhasTarifasCompletas;
        public System.Collections.ObjectModel.ObservableCollection<LinhaTarifaDTO> LinhasTarifas
        {
            get
            {
                return _linhasTarifas;
            }
            set
            {
                // ObservableCollection does not override Equals, so this skips notification only
                // when the same instance is assigned again.
                if (object.Equals(_linhasTarifas, value)) return;
                _linhasTarifas = value;
                this.OnPropertyChanged("LinhasTarifas");
            }
        }
        private LinhaTarifaDTO _linhaTarifa;
        public LinhaTarifaDTO LinhaTarifa
        {
            get
            {
                return _linhaTarifa;
            }
            set
            {
                if (object.Equals(_linhaTarifa, value)) return;
                _linhaTarifa = value;
                this.OnPropertyChanged("LinhaTarifa");
            }
        }
        private string _textoFiltro = string.Empty;
        /// <summary>
        /// Set from the filter command's parameter and passed to FiltrarItem. It is separate from
        /// the public Filtro property.
        /// </summary>
        private string TextoFiltro
        {
            get
            {
                return _textoFiltro;
            }
            set
            {
                if (string.Equals(_textoFiltro, value, System.StringComparison.Ordinal)) return;
                _textoFiltro = value;
                this.OnPropertyChanged("TextoFiltro");
            }
        }
        private string _filtro;
        public string Filtro
        {
            get
            {
                return _filtro;
            }
            set
            {
                if (string.Equals(_filtro, value, System.StringComparison.Ordinal)) return;
                _filtro = value;
                OnPropertyChanged("Filtro");
            }
        }
        private bool _comprarVisivel;
        public bool ComprarVisivel
        {
            get
            {
                return _comprarVisivel;
            }
            set
            {
                if (_comprarVisivel == value) return;
                _comprarVisivel = value;
                OnPropertyChanged("ComprarVisivel");
            }
        }
        private int _quantidade;
        public int Quantidade
        {
            get
            {
                return _quantidade;
            }
            set
            {
                if (_quantidade == value) return;
                _quantidade = value;
                OnPropertyChanged("Quantidade");
            }
        }
        private bool _bucarPorTipoLinha;
        /// <summary>
        /// Selects which service query loads the list. It is set once in Inicializar and read again
        /// by the refresh and favorite commands.
        /// </summary>
        public bool BucarPorTipoLinha
        {
            get
            {
                return _bucarPorTipoLinha;
            }
            set
            {
                if (_bucarPorTipoLinha == value) return;
                _bucarPorTipoLinha = value;
                OnPropertyChanged("BucarPorTipoLinha");
            }
        }
        private string _typeId;
        public string TypeId
        {
            get
            {
                return _typeId;
            }
            set
            {
                if (string.Equals(_typeId, value, System.StringComparison.Ordinal)) return;
                _typeId = value;
                OnPropertyChanged("TypeId");
            }
        }
        private string _linId;
        public string LinId
        {
            get
            {
                return _linId;
            }
            set
            {
                if (string.Equals(_linId, value, System.StringComparison.Ordinal)) return;
                _linId = value;
                OnPropertyChanged("LinId");
            }
        }

        public async Task Inicializar()
        {

            try
            {
                // A call made while another operation holds the busy flag returns at once without
                // loading anything.
                if (IsBusy) return;

                ShowLoading("Carregando...");
                Busy();

                // The null-conditional chain turns a missing funcionalidade or ticket2d into
                // false. A null or empty formasPagamento also gives false, because the lifted
                // Count > 0 on a null int? evaluates to false.
                ComprarVisivel = GlobalResources.Current.Usuario.funcionalidade?.ticket2d?.formasPagamento != null &&
                                 GlobalResources.Current.Usuario.funcionalidade?.ticket2d?.formasPagamento.Count > 0;
                // A non-null value in either linId or tipId selects the typed query. Both ids are
                // passed on even when one of them is null.
                BucarPorTipoLinha = GlobalResources.Current.Usuario.funcionalidade?.ticket2d.linId != null || GlobalResources.Current.Usuario.funcionalidade?.ticket2d.tipId != null;
                if (BucarPorTipoLinha)
                {
                    LinId = GlobalResources.Current.Usuario.funcionalidade?.ticket2d.linId;
                    TypeId = GlobalResources.Current.Usuario.funcionalidade?.ticket2d.tipId;
                    await CarregarLinhasTarifasPorTipo(LinId, TypeId);
                }
                else
                {
                    await CarregarLinhasTarifas();
                }

                // NotBusy must come before SetHasRecords. Otherwise SetHasRecords still sees
                // IsBusy and reports records regardless of what was loaded.
                HideLoading();
                NotBusy();
                SetHasRecords();
            }

            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                SetHasRecords();
                // For an AppException the message is shown on the main thread and the page is then
                // popped, so a failed initial load leaves this screen.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await NavigationService.PopAsync();
                });
            }
            catch (System.Exception)
            {
                HideLoading();
                NotBusy();
                SetHasRecords();
                // Other exceptions reset the loading and busy state first, then propagate to the
                // caller.
                throw;
            }
        }     
        
        /// <summary>
        /// Loads every line for the user's host and region. The last argument is passed as null.
        /// Both list fields end up pointing to the same new collection.
        /// </summary>
        private async Task CarregarLinhasTarifas()
        {
            var result = await _ticketServices.ConsultarLinhasTarifasOnibus(
                GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                GlobalResources.Current.Praca.RawDescriptografado,
                GlobalResources.Current.Usuario.usuarioId,
                null);

            this.LinhasTarifas = new System.Collections.ObjectModel.ObservableCollection<LinhaTarifaDTO>(result);
            _linhasTarifasCompletas = this.LinhasTarifas;
        }

        /// <summary>
        /// Loads lines restricted by the given line ids and type id. The same two-field assignment
        /// keeps the filter source in step with what is displayed.
        /// </summary>
        private async Task CarregarLinhasTarifasPorTipo(string linhas, string tipoId)
        {
            var result = await _ticketServices.ConsultarLinhasTarifasPorTipo(
                GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                GlobalResources.Current.Praca.RawDescriptografado,
                GlobalResources.Current.Usuario.usuarioId,
                linhas,
                tipoId);

            LinhasTarifas = new System.Collections.ObjectModel.ObservableCollection<LinhaTarifaDTO>(result);
            _linhasTarifasCompletas = LinhasTarifas;
        }

        /// <summary>
        /// Does nothing when no line is selected. The confirmation wording depends on the line's
        /// current favorite state, and nothing is saved if the user declines.
        /// </summary>
        private async Task SalvarLinhaFavorita()
        {
            if (LinhaTarifa != null)
            {
                var result = false;
                if (LinhaTarifa.Favorito)
                {
                    result = await DisplayQuestionAsync("Atenção", "Remover linha da lista de favoritas?");
                }
                else
                {
                    result = await DisplayQuestionAsync("Atenção", "Marcar linha como favorita?");
                }

                if (result)
                {
                    LinhaTarifa.UsuarioId = GlobalResources.Current.Usuario.usuarioId;
                    // The flag is flipped before the service call, so the DTO sent carries the new
                    // favorite state along with the user id.
                    LinhaTarifa.Favorito = !LinhaTarifa.Favorito;

                    ShowLoading("Carregando...");
                    await _ticketServices.SalvarLinhaFavorita(
                                GlobalResources.Current.Usuario.usuarioId,                       
                                LinhaTarifa);
                    HideLoading();
                }
            }
        }
       
        private System.Windows.Input.ICommand _refreshCommand;
        public System.Windows.Input.ICommand RefreshCommand
        {
            get
            {
                return _refreshCommand ??
                  (_refreshCommand = new Command
                  (async () => await ExecuteRefreshCommand()));
            }
        }

        /// <summary>
        /// Uses the refreshing state instead of the busy flag, so it is not blocked by the IsBusy
        /// guards. Only AppException is caught here.
        /// </summary>
        public async virtual Task ExecuteRefreshCommand()
        {
            try
            {
                Refreshing();

                if (BucarPorTipoLinha)
                {
                    await CarregarLinhasTarifasPorTipo(LinId, TypeId);
                }
                else
                {
                    await CarregarLinhasTarifas();
                }

                NotRefreshing();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                NotRefreshing();
                SetHasRecords();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        private System.Windows.Input.ICommand _linhaFavoritaCommand;
        public System.Windows.Input.ICommand LinhaFavoritaCommand
        {
            get
            {
                return _linhaFavoritaCommand ??
                  (_linhaFavoritaCommand = new Command<object>
                  (async (obj) => await ExecuteLinhaFavoritaCommand(obj)));
            }
        }

        /// <summary>
        /// The list is reloaded after SalvarLinhaFavorita even when the user declined. The reload
        /// also resets both list fields, which drops any active filter.
        /// </summary>
        public async virtual Task ExecuteLinhaFavoritaCommand(object obj)
        {
            try
            {
                if (IsBusy) return;

                Busy();

                // A parameter that is not a LinhaTarifaDTO leaves LinhaTarifa null, and
                // SalvarLinhaFavorita then skips the save.
                LinhaTarifa = obj as LinhaTarifaDTO;

                await SalvarLinhaFavorita();

                ShowLoading("Carregando...");
                if (BucarPorTipoLinha)
                {
                    await CarregarLinhasTarifasPorTipo(LinId, TypeId);
                }
                else
                {
                    await CarregarLinhasTarifas();
                }

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        private System.Windows.Input.ICommand _comprarCommand;
        public System.Windows.Input.ICommand ComprarCommand
        {
            get
            {
                return _comprarCommand ??
                  (_comprarCommand = new Command<object>
                  (async (obj) => await ExecuteComprarCommand(obj)));
            }
        }

        /// <summary>
        /// Expects the list's item-tapped event args as its parameter. The tapped DTO becomes
        /// LinhaTarifa, and a ComprarTicketViewModel for it is pushed on the main thread with false
        /// as its second argument.
        /// </summary>
        public async virtual Task ExecuteComprarCommand(object obj)
        {
            try
            {
                var e = obj as ItemTappedEventArgs;
                LinhaTarifa = e.Item as LinhaTarifaDTO;

                if (LinhaTarifa != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await NavigationService.PushAsync(new ComprarTicketViewModel(LinhaTarifa, false));
                    });
                }
            }
            catch (AppException ex)
            {
                HideLoading();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        private System.Windows.Input.ICommand _filtroCommand;
        public System.Windows.Input.ICommand FiltroCommand
        {
            get
            {
                return _filtroCommand ??
                  (_filtroCommand = new Command<object>
                  (async (obj) => await ExecuteFiltroCommand(obj)));
            }
        }

        public async virtual Task ExecuteFiltroCommand(object obj)
        {
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                // Called after Busy, so the list keeps reporting records while the filter runs.
                SetHasRecords();

                // A null parameter stays null here. FiltrarItem treats that like an empty filter.
                TextoFiltro = obj?.ToString();
                await FiltrarItem(TextoFiltro);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The keyboard is hidden on the main thread once filtering has finished.
                    _keyboardHelper.HideKeyboard();
                });

                HideLoading();
                NotBusy();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                SetHasRecords();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        /// <summary>
        /// Runs the match on a thread-pool task. The LinhasTarifas assignment, and its
        /// PropertyChanged notification, happen on that thread.
        /// </summary>
        private async Task FiltrarItem(string filtro)
        {
            try
            {
                await Task.Run(() =>
                {
                    // Falls back to the displayed list when no full load has happened yet.
                    // Matching is a lower-cased substring test on line code or description, so
                    // filter "10" keeps code "110" or description "Linha 10". Items with a null
                    // line never match. An empty filter keeps every item whose line is set.
                    var linhas = (_linhasTarifasCompletas ?? LinhasTarifas).Where(p => (p.line != null && (p.line.code ?? string.Empty).ToLower().Contains((filtro ?? string.Empty).ToLower())) ||
                                                          (p.line != null && (p.line.description ?? string.Empty).ToLower().Contains((filtro ?? string.Empty).ToLower())));

                    this.LinhasTarifas = new System.Collections.ObjectModel.ObservableCollection<LinhaTarifaDTO>(linhas);
                });
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
    }
}
