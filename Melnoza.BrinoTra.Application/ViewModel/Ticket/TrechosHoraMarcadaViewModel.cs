/*
 * Drives a screen for picking a scheduled-time trip, either to buy a new ticket or to reschedule
 * an existing order. One of the two Parametrizar methods must run first to set the mode flags,
 * title and date, and Inicializar then loads the selectable lines and, when rescheduling, the
 * calendar of allowed dates and the order's own line. BuscarCommand checks the chosen date and
 * line and loads that day's trips. In rescheduling mode the trips are filtered against the
 * calendar and the original trip time. ComprarCommand takes the tapped trip and pushes the
 * matching purchase or rescheduling summary view model, and every command shares the IsBusy guard
 * so only one runs at a time.
 */
using Autofac;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    /// <summary>
    /// Two modes share this class: purchase when Reagendamento is false and rescheduling when it is
    /// true; nothing shown ever sets it back to false.
    /// </summary>
    public class TrechosHoraMarcadaViewModel : NavigationViewModel
    {

        #region Propriedades
        /// <summary>
        /// Both services are resolved from the container in the constructor and used by all loading
        /// methods.
        /// </summary>
        protected ITicketServices _ticketServices;
        protected ICadastrosOperacionaisService _cadastrosOperacionaisService;

        /// <summary>
        /// Set to the current date and time by both Parametrizar methods; only its date part is
        /// sent when trips are loaded.
        /// </summary>
        private DateTime _DataViagem;
        public DateTime DataViagem
        {
            get { return _DataViagem; }
            set
            {
                if (Equals(_DataViagem, value))
                    return;
                _DataViagem = value;
                OnPropertyChanged(nameof(DataViagem));
            }
        }

        private ObservableCollection<LinhaTarifaDTO> _Trechos;
        public ObservableCollection<LinhaTarifaDTO> Trechos
        {
            get { return _Trechos; }
            set
            {
                if (Equals(_Trechos, value))
                    return;
                _Trechos = value;
                OnPropertyChanged(nameof(Trechos));
            }
        }

        /// <summary>
        /// The selected line; it must be non-null before trips can be searched, and in rescheduling
        /// mode it is preselected from the order.
        /// </summary>
        private LinhaTarifaDTO _Trecho;
        public LinhaTarifaDTO Trecho
        {
            get { return _Trecho; }
            set
            {
                if (Equals(_Trecho, value))
                    return;
                _Trecho = value;
                OnPropertyChanged(nameof(Trecho));
            }
        }

        private ObservableCollection<ViagemDTO> _Viagens;
        public ObservableCollection<ViagemDTO> Viagens
        {
            get { return _Viagens; }
            set
            {
                if (Equals(_Viagens, value))
                    return;
                _Viagens = value;
                OnPropertyChanged(nameof(Viagens));
            }
        }

        /// <summary>
        /// Set from the tapped list item in ExecuteComprarCommand and passed on to the next view
        /// model.
        /// </summary>
        private ViagemDTO _Viagem;
        public ViagemDTO Viagem
        {
            get { return _Viagem; }
            set
            {
                if (Equals(_Viagem, value))
                    return;
                _Viagem = value;
                OnPropertyChanged(nameof(Viagem));
            }
        }

        /// <summary>
        /// Filled only in rescheduling mode; it is the calendar handed to
        /// FiltrarViagensParaReagendamento.
        /// </summary>
        private ObservableCollection<DataReagendamentoDTO> _DatasReagendamento;
        public ObservableCollection<DataReagendamentoDTO> DatasReagendamento
        {
            get { return _DatasReagendamento; }
            set
            {
                if (Equals(_DatasReagendamento, value))
                    return;
                _DatasReagendamento = value;
                OnPropertyChanged(nameof(DatasReagendamento));
            }
        }

        /// <summary>
        /// When both flags are true the vehicle flow wins, both for the title and for the screen
        /// pushed on purchase.
        /// </summary>
        private bool _HoraMarcadaVeiculo;
        public bool HoraMarcadaVeiculo
        {
            get { return _HoraMarcadaVeiculo; }
            set
            {
                if (_HoraMarcadaVeiculo == value)
                    return;

                _HoraMarcadaVeiculo = value;
                OnPropertyChanged(nameof(HoraMarcadaVeiculo));
            }
        }

        private bool _HoraMarcadaPedestre;
        public bool HoraMarcadaPedestre
        {
            get { return _HoraMarcadaPedestre; }
            set
            {
                if (_HoraMarcadaPedestre == value)
                    return;
                _HoraMarcadaPedestre = value;
                OnPropertyChanged(nameof(HoraMarcadaPedestre));
            }
        }

        private bool _Reagendamento;
        public bool Reagendamento
        {
            get { return _Reagendamento; }
            set
            {
                if (_Reagendamento == value)
                    return;

                _Reagendamento = value;
                OnPropertyChanged(nameof(Reagendamento));
            }
        }

        /// <summary>
        /// Text shown when the trip list is empty; its wording depends on the mode and is set at
        /// the end of Inicializar.
        /// </summary>
        private string _MensagemListaVazia;
        public string MensagemListaVazia
        {
            get { return _MensagemListaVazia; }
            set
            {
                if (string.Equals(_MensagemListaVazia, value, StringComparison.Ordinal))
                    return;
                _MensagemListaVazia = value;
                OnPropertyChanged(nameof(MensagemListaVazia));
            }
        }

        private PedidoTicketBarcasDTO pedidoTicketReagendamento;

        /// <summary>
        /// The order being rescheduled; set only by ParametrizarReagendamento and read for its id,
        /// its first trip's line and its trip time.
        /// </summary>
        private PedidoTicketBarcasDTO _pedidoTicketReagendamento
        {
            get { return pedidoTicketReagendamento; }
            set
            {
                if (Equals(pedidoTicketReagendamento, value))
                    return;
                pedidoTicketReagendamento = value;
                OnPropertyChanged(nameof(_pedidoTicketReagendamento));
            }
        }

        private ItensPedidoTicketVeiculoDTO itensPedidoReagendamento;

        /// <summary>
        /// Vehicle items of the order being rescheduled; only forwarded to the summary view model.
        /// </summary>
        private ItensPedidoTicketVeiculoDTO _itensPedidoReagendamento
        {
            get { return itensPedidoReagendamento; }
            set
            {
                if (Equals(itensPedidoReagendamento, value))
                    return;
                itensPedidoReagendamento = value;
                OnPropertyChanged(nameof(_itensPedidoReagendamento));
            }
        }

        #endregion

        /// <summary>
        /// Resolves the dependencies on a thread-pool task and blocks on Wait, so the constructor
        /// returns only after all three are set; a resolution failure surfaces here wrapped in an
        /// AggregateException.
        /// </summary>
        public TrechosHoraMarcadaViewModel()
        {
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _ticketServices = IoCContainer.Container.Resolve<ITicketServices>();
                _cadastrosOperacionaisService = IoCContainer.Container.Resolve<ICadastrosOperacionaisService>();
            }).Wait();
        }

        /// <summary>
        /// Purchase mode; if both flags are false the title is left unchanged and ComprarCommand
        /// pushes nothing.
        /// </summary>
        public void ParametrizarCompra(bool horaMarcadaVeiculo, bool horaMarcadaPedestre)
        {
            HoraMarcadaVeiculo = horaMarcadaVeiculo;
            HoraMarcadaPedestre = horaMarcadaPedestre;

            if (HoraMarcadaVeiculo)
                Title = "Comprar Hora Marcada Veículo";
            else if (HoraMarcadaPedestre)
                Title = "Comprar Hora Marcada Pedestre";

            // Holds the current time, but the date check in ExecuteBuscarCommand compares against
            // today's midnight, so today is accepted.
            DataViagem = DateTime.Now;
        }

        /// <summary>
        /// Stores the order and its items before setting Reagendamento, so any listener of that
        /// flag already sees them.
        /// </summary>
        public void ParametrizarReagendamento(bool horaMarcadaVeiculo, bool horaMarcadaPedestre, PedidoTicketBarcasDTO pedido, ItensPedidoTicketVeiculoDTO itensPedido)
        {
            Title = "Reagendar Ticket";

            HoraMarcadaVeiculo = horaMarcadaVeiculo;
            HoraMarcadaPedestre = horaMarcadaPedestre;

            _pedidoTicketReagendamento = pedido;
            _itensPedidoReagendamento = itensPedido;
            Reagendamento = true;

            DataViagem = DateTime.Now;
        }

        /// <summary>
        /// Returns at once if another operation holds IsBusy; otherwise it shows the loader, marks
        /// busy and clears both on success or on an AppException.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // Lines are loaded first; in rescheduling mode this also preselects Trecho from
                // the order before the calendar is fetched.
                await CarregarTrechos();
                if (Reagendamento)
                    await CarregarCalendarioReagendamento();

                MensagemListaVazia = Reagendamento ? "Não há possibilidade de reagendamento para esta data" : "Ainda não foram disponibilizadas viagens para esta data";

                HideLoading();
                NotBusy();
                // Set to true after loading even though no trips have been fetched yet;
                // SetHasRecords recomputes it after a search.
                HasRecords = true;
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();

                // On an AppException the alert is shown and then the page is popped, so the screen
                // closes whenever its initial data cannot be loaded.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await NavigationService.PopAsync();
                });
                return;
            }
        }

        /// <summary>
        /// Records exist only with a selected line and at least one trip; for example Trecho set
        /// with zero Viagens gives false.
        /// </summary>
        protected override void SetHasRecords()
        {
            HasRecords = Trecho != null && Viagens != null && Viagens.Count > 0;
        }

        private async Task CarregarCalendarioReagendamento()
        {
            try
            {
                // The calendar is requested for the order's id, using the host and locality taken
                // from global resources.
                var calendarioReagendamento = await _ticketServices.ConsultarCalendarioReagendamento(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host, GlobalResources.Current.Praca.RawDescriptografado, _pedidoTicketReagendamento.id);

                DatasReagendamento = new ObservableCollection<DataReagendamentoDTO>(calendarioReagendamento);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task CarregarTrechos()
        {
            try
            {
                // Lines are filtered by the card type from the first entry of the global
                // parameters.
                var trechos = await _ticketServices.ConsultarLinhasTarifasBarcas(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host, GlobalResources.Current.Praca.RawDescriptografado, GlobalResources.Current.Usuario.usuarioId, null, GlobalResources.Current.ParametrosBarcas.FirstOrDefault().tipoCartaoHoraMarcadaId);

                Trechos = new ObservableCollection<LinhaTarifaDTO>(trechos);

                if (Reagendamento)
                    Trecho = trechos.FirstOrDefault(t => t.line.id == _pedidoTicketReagendamento.trip.FirstOrDefault().linId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task CarregarViagens()
        {
            try
            {
                // The date is sent in year-month-day form with a four-digit year and two-digit
                // month and day.
                var viagens = await _cadastrosOperacionaisService.ObterViagens(GlobalResources.Current.ParametrosCas, Trecho.line.id, DataViagem.ToString("yyyy-MM-dd"), null, TipoBilheteEnum.HoraMarcada);

                if (Reagendamento)
                {
                    // The original trip time is converted from UTC to local time before being
                    // compared with the candidate trips and the allowed dates.
                    var viagensReagendamento = _ticketServices.FiltrarViagensParaReagendamento(viagens, DatasReagendamento, _pedidoTicketReagendamento.trip.FirstOrDefault().tripTime.UTCToLocalTime(CultureInfo.CurrentCulture));

                    Viagens = new ObservableCollection<ViagemDTO>(viagensReagendamento);
                }
                else
                    Viagens = new ObservableCollection<ViagemDTO>(viagens);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region Buscar
        private ICommand _buscarCommand;
        public ICommand BuscarCommand
        {
            get
            {
                // The command is created on first access and cached, so the view binds to the same
                // instance each time.
                return (_buscarCommand ?? (_buscarCommand = new Command(async () =>
                {
                    await ExecuteBuscarCommand();
                })));
            }
        }

        /// <summary>
        /// Validates before loading: a date earlier than today's midnight is rejected first, then a
        /// missing line.
        /// </summary>
        public virtual async Task ExecuteBuscarCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                if (DataViagem < DateTime.Now.Date)
                    throw new DomainValidationException("A data da viagem deve ser posterior à data atual");
                if (Trecho == null)
                    throw new DomainValidationException("Selecione o trecho");

                await CarregarViagens();

                HideLoading();
                NotBusy();
                // Recomputes HasRecords from the freshly loaded trips instead of keeping the value
                // set by Inicializar.
                SetHasRecords();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();

                // Only the alert is shown here and the page stays open, unlike Inicializar, which
                // pops the page.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
                // Waits one second before clearing the refreshing state, so a pull-to-refresh
                // indicator stops only after the alert has been queued.
                await Task.Delay(1000);
                NotRefreshing();
                return;
            }
        }
        #endregion

        #region Comprar
        private ICommand _comprarCommand;
        public ICommand ComprarCommand
        {
            get
            {
                // The parameter is either the tap event args of the list or a ViagemDTO bound
                // directly, and both forms are handled below.
                return (_comprarCommand ?? (_comprarCommand = new Command<object>(async obj =>
                {
                    await ExecuteComprarCommand(obj);
                })));
            }
        }

        public virtual async Task ExecuteComprarCommand(object parameter)
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // The tapped item is cast with as, so anything other than a ViagemDTO leaves
                // Viagem null.
                if (parameter is ItemTappedEventArgs)
                    Viagem = (parameter as ItemTappedEventArgs).Item as ViagemDTO;
                else
                    Viagem = parameter as ViagemDTO;

                // Joins the trip's date and time text with a space and parses it with the current
                // culture, giving one DateTime for the next screen.
                DateTime dataHoraViagem = Convert.ToDateTime($"{Viagem.data} {Viagem.hora}");

                if (HoraMarcadaVeiculo)
                {
                    if (Reagendamento)
                    {
                        // Navigation is queued on the main thread, so HideLoading and NotBusy
                        // below run before the push has finished.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var vm = new ResumoHoraMarcadaVeiculoViewModel();
                            // The summary view model gets the order, its vehicle items, the new
                            // trip and line, which together define the rescheduled ticket.
                            vm.ParametrizarReagendamento(dataHoraViagem, _pedidoTicketReagendamento, _itensPedidoReagendamento, Viagem, Trecho);

                            await NavigationService.PushAsync(vm);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The vehicle purchase screen receives the trip's vehicle seats
                            // available, while the pedestrian branch passes the pedestrian seat
                            // count instead.
                            await NavigationService.PushAsync(new ComprarHoraMarcadaVeiculoViewModel(dataHoraViagem, Viagem, Trecho, Viagem.VagasDisponiveisVeiculo));
                        });
                    }
                }

                else if (HoraMarcadaPedestre)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await NavigationService.PushAsync(new ComprarHoraMarcadaPedestreViewModel(dataHoraViagem, Trecho, Viagem.vagas.pedestre));
                    });

                }
                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
                return;
            }
        }
        #endregion

        #region Refresh
        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                return (_refreshCommand ?? (_refreshCommand = new Command(async () =>
                {
                    await ExecuteRefreshCommand();
                })));
            }
        }

        /// <summary>
        /// Shows the refreshing state and reuses the search; if the search returns early because
        /// IsBusy is set, NotRefreshing still runs here.
        /// </summary>
        public virtual async Task ExecuteRefreshCommand()
        {
            try
            {
                Refreshing();
                await ExecuteBuscarCommand();
                NotRefreshing();
                // Recomputes HasRecords after the refresh, also on the failure path below, so the
                // empty-list message matches the current trips.
                SetHasRecords();
            }
            catch (AppException ex)
            {
                NotRefreshing();
                SetHasRecords();

                // ExecuteBuscarCommand already handles its own AppException, so this alert appears
                // only for an AppException raised outside that handler.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
                return;
            }
        }
        #endregion
    }
}
