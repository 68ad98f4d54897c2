/*
 * Xamarin.Forms view model for a list of recharge orders, with text and status filtering. The
 * constructor resolves its services from the IoC container. Inicializar first settles orders still
 * awaiting payment through the Rede integrator, then loads the orders into PedidosBruto, builds
 * the status choices and projects the filtered result into Pedidos. PedidosBruto is the source for
 * every filter pass, so a filter command never refetches, while refresh reloads it from the
 * service. IsBusy checks stop initialisation and the filter commands from starting while work is
 * under way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.Converter;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Melnoza.BrinoTra.Infra.Platform.Tools;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    public class ExtratoRecargaViewModel : NavigationViewModel
    {
        #region Atributos
        protected IRecargaServices _recargaServices = null;
        protected IPagamentoServices _pagamentoServices = null;
        protected IKeyboardHelper _keyboardHelper = null;
        private IDevice _dispositivo;
        private IEnumerable<PedidoDTO> _pedidosBruto;
        private ObservableCollection<PedidoDTO> _pedidos;
        private PedidoDTO _pedido;
        private ObservableCollection<StatusPedidoRecargaEnum> _listaStatusFiltro;
        private StatusPedidoRecargaEnum _statusFiltro;
        private string _filtro;
        private bool _searchBarIOS10OrMinorVisible;
        #endregion

        #region Propriedades
        /// <summary>
        /// Each setter returns early when the value is unchanged, so bindings are notified only on
        /// real changes.
        /// </summary>
        private IDevice _device
        {
            get { return _dispositivo; }
            set
            {
                if (Equals(_dispositivo, value))
                    return;
                _dispositivo = value;
                OnPropertyChanged("_device");
            }
        }


        private IEnumerable<PedidoDTO> PedidosBruto
        {
            get { return _pedidosBruto; }
            set
            {
                if (Equals(_pedidosBruto, value))
                    return;
                _pedidosBruto = value;
                OnPropertyChanged("PedidosBruto");
            }
        }
        public ObservableCollection<PedidoDTO> Pedidos {
            get { return _pedidos; }
            set {
                if (Equals(_pedidos, value))
                    return;
                _pedidos = value;
                OnPropertyChanged("Pedidos");
            }
        }
        public PedidoDTO Pedido {
            get { return _pedido; }
            set {
                if (Equals(_pedido, value))
                    return;
                _pedido = value;
                OnPropertyChanged("Pedido");
            }
        }

        public ObservableCollection<StatusPedidoRecargaEnum> ListaStatusFiltro
        {
            get { return _listaStatusFiltro; }
            set {
                if (Equals(_listaStatusFiltro, value))
                    return;
                _listaStatusFiltro = value;
                OnPropertyChanged("ListaStatusFiltro");
            }
        }
        public StatusPedidoRecargaEnum StatusFiltro
        {
            get { return _statusFiltro; }
            set {
                if (Equals(_statusFiltro, value))
                    return;
                _statusFiltro = value;
                OnPropertyChanged("StatusFiltro");
            }
        }
        /// <summary>
        /// Bound text only; FiltrarPedidos receives its text as a parameter and does not read this
        /// property.
        /// </summary>
        public string Filtro {
            get { return _filtro; }
            set {
                if (string.Equals(_filtro, value, StringComparison.Ordinal))
                    return;
                _filtro = value;
                OnPropertyChanged("Filtro");
            }
        }

        public bool SearchBarIOS10OrMinorVisible {
            get { return _searchBarIOS10OrMinorVisible; }
            set {
                if (_searchBarIOS10OrMinorVisible == value)
                    return;
                _searchBarIOS10OrMinorVisible = value;
                OnPropertyChanged("SearchBarIOS10OrMinorVisible");
            }
        }
        #endregion

        #region Construtor
        public ExtratoRecargaViewModel() : base() {
            Title = "Extrato de recargas";

            // Wait blocks until every service is resolved, so all service fields are set before
            // the constructor returns and any method can use them.
            Task.Run(() =>
            {
                # region Services
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
                _keyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();
                _device = IoCContainer.Container.Resolve<IDevice>();
                #endregion
            }).Wait();
            
            // Visibility comes straight from the platform version check with arguments 10 and 3.
            SearchBarIOS10OrMinorVisible = PlatformTools.CheckiOSSystemVersion(10, 3);
        }
        #endregion

        #region Metodos
        public void MinimizeApp() {
            _device.MinimizeApp();
        }

        /// <summary>
        /// While busy, HasRecords is forced true; only once the work ends does it reflect whether
        /// Pedidos holds at least one order, with null counting as none.
        /// </summary>
        protected override void SetHasRecords() {
            if (IsBusy)
                HasRecords = true;
            else
                HasRecords = (Pedidos != null && Pedidos.Count > 0);
        }
        #endregion

        /// <summary>
        /// Order matters: payments are confirmed before the list is loaded, so orders confirmed
        /// here can already appear under their new status. The list is then loaded, the status
        /// choices are built, and an empty filter shows every loaded order. Only AppException is
        /// caught here; any other exception leaves the method.
        /// </summary>
        public async Task Inicializar() {
            if (IsBusy)
                return;

            try {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();

                await ConfirmarPagamentoPedidos();
                await CarregarPedidos(false);
                
                await CarregarListaStatusFiltro();
                
                await FiltrarPedidos(string.Empty);

                HideLoading();
                NotBusy();
                SetHasRecords();
            } catch (AppException ex) {
                HideLoading();
                NotBusy();
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        /// <summary>
        /// Works only on orders in AguardandoPagamento, which the displayed list never loads.
        /// </summary>
        public async Task ConfirmarPagamentoPedidos()
        {
            var pedidosList = (await _recargaServices.ListarPedidosRecarga(
                GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                GlobalResources.Current.Praca.RawDescriptografado,
                GlobalResources.Current.Usuario.usuarioId,
                null,
                StatusPedidoRecargaEnum.AguardandoPagamento));

            // Any exception is rethrown, so the first failing order ends the loop and later orders
            // are not tried.
            foreach (var pedido in pedidosList)
            {
                try
                {
                    // The integrator comes from the user's configuration, not from the order, so
                    // every order in the loop takes the same branch.
                    var integradorPagamentoEnum = IntegradorPagamentoEnum.GetEnum(
                    GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.id);

                    // Only the Rede integrator is handled; for any other code the order is skipped
                    // without a call.
                    if (integradorPagamentoEnum.Codigo == IntegradorPagamentoEnum.Rede.Codigo)
                    {
                        // Confirmation is sent only when Rede reports Sucesso, passing Rede's
                        // TransactionId. The order id string goes through Convert.ToInt32, so a
                        // non-numeric id throws.
                        AutorizacaoPagamentoDTO retornoPag = await ObterPagamentoRede(pedido.PedidoId);
                        if (retornoPag.Sucesso)
                        {
                           await _recargaServices.ConfirmarPagamento(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                             GlobalResources.Current.Praca.RawDescriptografado, Convert.ToInt32(pedido.PedidoId), retornoPag.TransactionId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Asks the Rede integration host for the payment of one order, using the same decrypted
        /// Praca value sent to the recharge service.
        /// </summary>
        private async Task<AutorizacaoPagamentoDTO> ObterPagamentoRede(string pedidoId)
        {

                            try
                {
                return  (await _pagamentoServices.RedeObterPagamento(
                                GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host,
                                GlobalResources.Current.Praca.RawDescriptografado, pedidoId));
            }
                catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// With isRefreshing true the loading overlay is neither shown nor hidden; otherwise the
        /// finally block hides it even when the call throws.
        /// </summary>
        public async Task CarregarPedidos(bool isRefreshing) {
            try {
                if (!isRefreshing)
                    ShowLoading("Carregando...");

                PedidosBruto = (await _recargaServices.ListarPedidosRecarga(
                    GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                    GlobalResources.Current.Praca.RawDescriptografado,
                    GlobalResources.Current.Usuario.usuarioId,
                    null,
                    StatusPedidoRecargaEnum.AguardandoAtendimento,
                    StatusPedidoRecargaEnum.Atendido,
                    StatusPedidoRecargaEnum.Efetivado));
            } catch (AppException ex) {
                throw ex;
            } finally {
                if (!isRefreshing)
                    HideLoading();
            }
        }

        public async Task CarregarListaStatusFiltro()
        {
            try
            {
                ListaStatusFiltro = new ObservableCollection<StatusPedidoRecargaEnum>(
                new List<StatusPedidoRecargaEnum>() {
                    StatusPedidoRecargaEnum.Todos,
                    StatusPedidoRecargaEnum.AguardandoAtendimento,
                    StatusPedidoRecargaEnum.Atendido,
                    StatusPedidoRecargaEnum.Efetivado
                });
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the filtering on a worker task and replaces Pedidos with a new collection on each
        /// pass. An order is kept when its converted date, its currency-formatted value or its
        /// converted status description contains the text, ignoring case.
        /// </summary>
        private async Task FiltrarPedidos(string filtro) {
            try {
                await Task.Run(() => {
                    DataPedidoRecargaConverter dataPedidoConverter = new DataPedidoRecargaConverter();
                    StatusPedidoRecargaDescricaoConverter statusPedidoRecargaDescricaoConverter = new StatusPedidoRecargaDescricaoConverter();

                    // An empty filter matches every order, since any string contains the empty
                    // string. Example: filtro "25" matches an order whose Valor, formatted with
                    // "C" under the current culture, contains "25".
                    var pedidosFiltro = PedidosBruto.Where(p =>
                        dataPedidoConverter.Convert(p.DataPedido, null, null, null).ToString().ToLower().Contains(filtro.ToLower())
                        || p.Valor.ToString("C").ToLower().Contains(filtro.ToLower())
                        || statusPedidoRecargaDescricaoConverter.Convert(p, null, null, null).ToString().ToLower().Contains(filtro.ToLower())
                    );

                    if (StatusFiltro != null && StatusFiltro.Codigo != StatusPedidoRecargaEnum.Todos.Codigo)
                    {
                        pedidosFiltro = (pedidosFiltro != null ? pedidosFiltro.Where(p => p.Status != null && p.Status.Equals(StatusFiltro.Alias)) : null);
                    }
                    Pedidos = new ObservableCollection<PedidoDTO>(
                        pedidosFiltro
                    );
                });
            } catch (Exception ex) {
                throw ex;
            }
        }


        #region Commands

        /// <summary>
        /// Each command is created on first access and then cached in its field, so bindings always
        /// get the same instance.
        /// </summary>
        ICommand _detalheCommand;
        public ICommand DetalheCommand => _detalheCommand ?? (_detalheCommand = new Command(async () => await ExecuteDetalheCommand()));

        ICommand _refreshCommand;
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new Command(async () => await ExecuteRefreshCommand()));

        

        ICommand _abrirBoletoCommand;
        public ICommand AbrirBoletoCommand => _abrirBoletoCommand ?? (_abrirBoletoCommand = new Command<object>(async (obj) => await ExecuteAbrirBoletoCommand(obj)));

        ICommand _filtroCommand;
        public ICommand FiltroCommand => _filtroCommand ?? (_filtroCommand = new Command<object>(async (obj) => await ExecuteFiltroCommand(obj)));

        ICommand _filtroStatusCommand;
        public ICommand FiltroStatusCommand => _filtroStatusCommand ?? (_filtroStatusCommand = new Command(async () => await ExecuteFiltroStatusCommand()));
        #endregion

        #region Executes

        public virtual async Task ExecuteDetalheCommand() {
            
        }

        /// <summary>
        /// Refresh reloads from the service without the loading overlay and reapplies an empty text
        /// filter, so any typed text filter is dropped while the chosen status is kept.
        /// </summary>
        public virtual async Task ExecuteRefreshCommand() {
            try {
                Refreshing();
                await CarregarPedidos(true);
                await FiltrarPedidos(string.Empty);
                NotRefreshing();
                SetHasRecords();
            } catch (AppException ex) {
                NotRefreshing();
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }


        /// <summary>
        /// Objects that are not a PedidoDTO are ignored. The boleto URL opens only after the user
        /// confirms, and it is opened on the main thread.
        /// </summary>
        public virtual async Task ExecuteAbrirBoletoCommand(object obj) {
            try {
                var pedido = obj as PedidoDTO;
                if (pedido != null) {
                    bool confirma = await DisplayQuestionAsync("Atenção", "Visualizar o boleto?");
                    if (confirma) {
                        Device.BeginInvokeOnMainThread(() => Device.OpenUri(new Uri(pedido.UrlBoleto)));
                    }
                }
            } catch (AppException ex) {
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        /// <summary>
        /// A null parameter becomes the empty string, which shows every order that passes the
        /// status filter.
        /// </summary>
        public virtual async Task ExecuteFiltroCommand(object obj) {
            if (IsBusy)
                return;

            try {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();

                string filtro = obj?.ToString() ?? string.Empty;
                await FiltrarPedidos(filtro);

                // The keyboard is hidden on the main thread after filtering finishes.
                Device.BeginInvokeOnMainThread(() => _keyboardHelper.HideKeyboard());

                HideLoading();
                NotBusy();
                SetHasRecords();
            } catch (AppException ex) {
                HideLoading();
                NotBusy();
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        /// <summary>
        /// Reapplies the current StatusFiltro with empty text, so a status change drops any typed
        /// text filter.
        /// </summary>
        public virtual async Task ExecuteFiltroStatusCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();
                
                await FiltrarPedidos(string.Empty);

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
        #endregion
    }
}
