/*
 * Loads the signed-in user's recharge requests from the recharge service and shows a list of them
 * that can be filtered by text and by status, with a detail action for each request. The
 * constructor resolves the services, and Inicializar must run before the commands: CarregarPedidos
 * fills PedidosBruto, the status options are then built, and FiltrarPedidos builds Pedidos from
 * PedidosBruto. The filter, status and refresh commands all rebuild Pedidos from that same raw
 * list, and only refresh fetches it again. The detail command acts on the selected Pedido: it
 * opens a status popup, opens a credit card or PIX payment screen whose approval events are
 * handled here, or shows a waiting message.
 */
using Melnoza.BrinoTra.Application.Converter;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Melnoza.BrinoTra.Infra.Platform.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Application.ViewModel.Pagamento;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    public class SolicitacoesUsuarioViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        protected IRecargaServices _recargaServices;
        protected IPagamentoServices _pagamentoServices;
        protected IKeyboardHelper _keyboardHelper;

        private IDevice _deviceService;
        private IEnumerable<PedidoDTO> _pedidosBruto;
        private IEnumerable<PedidoDTO> _pedidosCartao;
        private ObservableCollection<PedidoDTO> _pedidos;
        private PedidoDTO _pedido;
        private ObservableCollection<StatusPedidoRecargaEnum> _listaStatusFiltro;
        private StatusPedidoRecargaEnum _statusFiltro;
        private string _filtro;
        private FormasPagamentoDTO _formaPagamento;
        private StatusPrimeiraViaDTO _statusPrimeiraVia;
        private ObservableCollection<FormasPagamentoDTO> _formasPagamento;
        private IntegradorPagamentoEnum _integrador;

        /// <summary>
        /// Every property setter in this class returns early when the new value equals the current
        /// one, so PropertyChanged is raised only on a real change.
        /// </summary>
        private IDevice _device
        {
            get { return _deviceService; }

            set
            {
                if (Equals(_deviceService, value)) return;
                _deviceService = value;
                OnPropertyChanged("_device");
            }
        }

        /// <summary>
        /// Holds the server result after the type filter in CarregarPedidos, and every
        /// FiltrarPedidos call reads it, so it must be loaded before any filtering.
        /// </summary>
        private IEnumerable<PedidoDTO> PedidosBruto
        {
            get { return _pedidosBruto; }
            set
            {
                if (Equals(_pedidosBruto, value)) return;
                _pedidosBruto = value;
                OnPropertyChanged("PedidosBruto");
            }
        }

        private IEnumerable<PedidoDTO> PedidosCartao
        {
            get { return _pedidosCartao; }
            set
            {
                if (Equals(_pedidosCartao, value)) return;
                _pedidosCartao = value;
                OnPropertyChanged("PedidosCartao");
            }
        }

        /// <summary>
        /// Replaced by a new collection on each filter, so the view gets one "Pedidos" notification
        /// instead of item-level changes.
        /// </summary>
        public ObservableCollection<PedidoDTO> Pedidos
        {
            get { return _pedidos; }
            set
            {
                if (Equals(_pedidos, value)) return;
                _pedidos = value;
                OnPropertyChanged("Pedidos");
            }
        }

        /// <summary>
        /// ExecuteDetalheCommand reads the selected order from here, so it must be non-null, with
        /// Status and tipoPedido set, before DetalheCommand runs.
        /// </summary>
        public PedidoDTO Pedido
        {
            get { return _pedido; }
            set
            {
                if (Equals(_pedido, value)) return;
                _pedido = value;
                OnPropertyChanged("Pedido");
            }
        }

        public ObservableCollection<StatusPedidoRecargaEnum> ListaStatusFiltro
        {
            get { return _listaStatusFiltro; }
            set
            {
                if (Equals(_listaStatusFiltro, value)) return;
                _listaStatusFiltro = value;
                OnPropertyChanged("ListaStatusFiltro");
            }
        }

        public StatusPedidoRecargaEnum StatusFiltro
        {
            get { return _statusFiltro; }
            set
            {
                if (Equals(_statusFiltro, value)) return;
                _statusFiltro = value;
                OnPropertyChanged("StatusFiltro");
            }
        }

        /// <summary>
        /// Only ExecuteRefreshCommand reads this value, to reapply the text filter.
        /// ExecuteFiltroCommand takes its text from the command parameter and does not store it
        /// here.
        /// </summary>
        public string Filtro
        {
            get { return _filtro; }
            set
            {
                // The comparison is ordinal, so a change in letter case alone, such as "a" to "A",
                // counts as a change and raises the notification.
                if (string.Equals(_filtro, value, StringComparison.Ordinal)) return;
                _filtro = value;
                OnPropertyChanged("Filtro");
            }
        }

        public FormasPagamentoDTO FormaPagamento
        {
            get { return _formaPagamento; }
            set
            {
                if (Equals(_formaPagamento, value)) return;
                _formaPagamento = value;
                OnPropertyChanged("FormaPagamento");
            }
        }

        public StatusPrimeiraViaDTO StatusPrimeiraVia
        {
            get { return _statusPrimeiraVia; }
            set
            {
                if (Equals(_statusPrimeiraVia, value)) return;
                _statusPrimeiraVia = value;
                OnPropertyChanged("StatusPrimeiraVia");
            }
        }

        public ObservableCollection<FormasPagamentoDTO> FormasPagamento
        {
            get { return _formasPagamento; }
            set
            {
                if (Equals(_formasPagamento, value)) return;
                _formasPagamento = value;
                OnPropertyChanged("FormasPagamento");
            }
        }
        private bool _SearchBarIOS10OrMinorVisible;
        /// <summary>
        /// Assigned once, in the constructor, from PlatformTools.CheckiOSSystemVersion(10, 3).
        /// </summary>
        public bool SearchBarIOS10OrMinorVisible
        {
            get { return _SearchBarIOS10OrMinorVisible; }
            set
            {
                if (_SearchBarIOS10OrMinorVisible == value) return;
                _SearchBarIOS10OrMinorVisible = value;
                OnPropertyChanged("SearchBarIOS10OrMinorVisible");
            }
        }

        /// <summary>
        /// Assigned only in ExecuteDetalheCommand, from the payment form that matches the order,
        /// and passed on to CartaoCreditoViewModel.
        /// </summary>
        private IntegradorPagamentoEnum _integradorPagamento
        {
            get { return _integrador; }
            set
            {
                if (Equals(_integrador, value)) return;
                _integrador = value;
                OnPropertyChanged("_integradorPagamento");
            }
        }

        public SolicitacoesUsuarioViewModel()
        {
            Title = "Solicitações do Usuário";

            // Wait blocks the constructor until the four services are resolved, so they are ready
            // when it returns.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _keyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();
                _device = IoCContainer.Container.Resolve<IDevice>();
            }).Wait();

            SearchBarIOS10OrMinorVisible = PlatformTools.CheckiOSSystemVersion(10, 3);
        }

        public void MinimizeApp()
        {
            _device.MinimizeApp();
        }

        /// <summary>
        /// While busy, HasRecords is true whatever Pedidos holds. Otherwise it is true only for a
        /// non-null, non-empty list: an empty Pedidos when not busy gives false.
        /// </summary>
        protected override void SetHasRecords() => HasRecords = IsBusy ? true : Pedidos != null && Pedidos.Count > 0;

        public async Task Inicializar()
        {
            // A call made while another operation is busy returns at once and loads nothing.
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();

                // The raw list must be loaded first, because FiltrarPedidos reads PedidosBruto. An
                // empty filter string matches every order, since any string contains "", so only
                // the status filter can narrow the first list.
                await CarregarPedidos(true);
                await CarregarListaStatusFiltro();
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

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await NavigationService.PopAsync();
                });
            }
        }

        public async Task CarregarListaStatusFiltro()
        {
            try
            {
                ListaStatusFiltro = new ObservableCollection<StatusPedidoRecargaEnum>(new List<StatusPedidoRecargaEnum>
                {
                    StatusPedidoRecargaEnum.Todos,
                    StatusPedidoRecargaEnum.AguardandoPagamento,
                    StatusPedidoRecargaEnum.AguardandoAtendimento,
                    StatusPedidoRecargaEnum.Atendido,
                    StatusPedidoRecargaEnum.Efetivado,
                    StatusPedidoRecargaEnum.Excluido109
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// When isRefreshing is true this method shows no overlay of its own. Both calls in this
        /// class pass true, and their callers show loading or refreshing state themselves.
        /// </summary>
        private async Task CarregarPedidos(bool isRefreshing)
        {
            try
            {
                if (!isRefreshing)
                    ShowLoading("Carregando...");

                // The request passes the recharge host, the praça's RawDescriptografado value, the
                // user id, null, and the five statuses to fetch.
                PedidosBruto = await _recargaServices.ListarTodosPedidos(
                    GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                    GlobalResources.Current.Praca.RawDescriptografado,
                    GlobalResources.Current.Usuario.usuarioId,
                    null,
                    new StatusPedidoRecargaEnum[]
                    {
                        StatusPedidoRecargaEnum.AguardandoAtendimento,
                        StatusPedidoRecargaEnum.Atendido,
                        StatusPedidoRecargaEnum.AguardandoPagamento,
                        StatusPedidoRecargaEnum.Efetivado,
                        StatusPedidoRecargaEnum.Excluido109
                    });

                // Keeps only orders with tipoPedido "2", "3", "4" or "12", so an order with "5" is
                // dropped. ToList fixes the result, so later filters do not run this query again.
                PedidosBruto = PedidosBruto.Where(p => p.tipoPedido == "2" || p.tipoPedido == "3" || p.tipoPedido == "4" || p.tipoPedido == "12").ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (!isRefreshing)
                    HideLoading();
            }
        }

        /// <summary>
        /// Matching is case-insensitive through ToLower on both sides. An order passes if the
        /// filter text appears in its converted date, its value formatted as currency in the
        /// current culture, or its converted status description. filtro must be non-null, because
        /// ToLower is called on it. Each caller passes either string.Empty or a value coalesced to
        /// it.
        /// </summary>
        private async Task FiltrarPedidos(string filtro)
        {
            try
            {
                await Task.Run(() =>
                {
                    var convsDataPedido = new DataPedidoRecargaConverter();
                    var convsSatusPedido = new StatusPedidoRecargaDescricaoConverter();

                    // The query is lazy and runs when the ObservableCollection is built below,
                    // still inside Task.Run.
                    var tmpPedidos = PedidosBruto.Where(p =>
                        convsDataPedido.Convert(p.DataPedido, null, null, null).ToString().ToLower().Contains(filtro.ToLower())
                        ||
                        p.Valor.ToString("C").ToLower().Contains(filtro.ToLower())
                        ||
                        convsSatusPedido.Convert(p, null, null, null).ToString().ToLower().Contains(filtro.ToLower())
                    );

                    if (StatusFiltro != null && StatusFiltro.Codigo != StatusPedidoRecargaEnum.Todos.Codigo)
                    {
                        tmpPedidos = tmpPedidos?.Where(p => p.Status != null && p.Status.Equals(StatusFiltro.Alias));
                    }

                    Pedidos = new ObservableCollection<PedidoDTO>(tmpPedidos);
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private ICommand _filtroCommand;
        /// <summary>
        /// The command is created on first access and cached, so the view always binds to the same
        /// instance.
        /// </summary>
        public ICommand FiltroCommand => _filtroCommand ?? (_filtroCommand = new Command(async (obj) => await ExecuteFiltroCommand(obj)));

        public virtual async Task ExecuteFiltroCommand(object obj)
        {
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();

                // A null parameter becomes the empty string, which matches every order.
                var filtro = obj?.ToString() ?? string.Empty;

                await FiltrarPedidos(filtro);

                // The keyboard is hidden through the main thread, because this code may resume on
                // another thread after the await.
                Device.BeginInvokeOnMainThread(() => _keyboardHelper.HideKeyboard());

                HideLoading();
                NotBusy();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        private ICommand _filtroStatusCommand;
        public ICommand FiltroStatusCommand => _filtroStatusCommand ?? (_filtroStatusCommand = new Command(async () => await ExecuteFiltroStatusCommand()));

        /// <summary>
        /// The status filter runs with an empty text filter, so any search text applied earlier no
        /// longer narrows the list.
        /// </summary>
        public virtual async Task ExecuteFiltroStatusCommand()
        {
            if (IsBusy) return;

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

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        private ICommand _refreshCommand;
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new Command(async () => await ExecuteRefreshCommand()));

        /// <summary>
        /// This method does not check IsBusy and uses the refreshing state instead of the loading
        /// overlay. It fetches the orders again and then reapplies the stored Filtro text.
        /// </summary>
        public virtual async Task ExecuteRefreshCommand()
        {
            try
            {
                Refreshing();

                await CarregarPedidos(true);
                await FiltrarPedidos(Filtro ?? string.Empty);

                NotRefreshing();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                NotRefreshing();
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        private ICommand _detalheCommand;
        public ICommand DetalheCommand => _detalheCommand ?? (_detalheCommand = new Command(async () => await ExecuteDetalheCommand()));

        /// <summary>
        /// The branches are taken in order: tipoPedido "4", then a Status equal to
        /// AguardandoPagamento's Descricao, then a Status equal to AguardandoAtendimento's
        /// Descricao. Any other order does nothing. Status is compared with Descricao here, while
        /// FiltrarPedidos compares with Alias.
        /// </summary>
        public virtual async Task ExecuteDetalheCommand()
        {
            if (IsBusy) return;

            try
            {
                Busy();
                if (Pedido.tipoPedido.Equals("4"))
                {
                    ShowLoading("Carregando informações...");
                    // The id comes from the first item only. With no items, idItem2 stays "" and
                    // the status service is not called.
                    ItemPedidoDTO item2 = Pedido.Itens.FirstOrDefault();
                    var idItem2 = "";
                    if (item2 != null)
                    {
                        idItem2 = item2.idItem;
                    }
                    if (idItem2 != null && idItem2 != "")
                    {
                        try
                        {
                            StatusPrimeiraVia = await _recargaServices.VerificarStatusPrimeiraVia(
                                GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                GlobalResources.Current.Praca.RawDescriptografado,
                                GlobalResources.Current.Usuario.usuarioId,
                                idItem2);
                        }
                        catch (Infra.Library.ExtendedException.RestException ex)
                        {
                            await this.DisplayAlertAsync("Atenção", "Não possui cadastro de benefício para essa solicitação de primeira via.", "OK");
                            StatusPrimeiraVia = null;
                            HideLoading();
                        }
                        catch (Exception ex)
                        {
                            await this.DisplayAlertAsync("Erro", "Ocorreu um erro inesperado.", "OK");
                            StatusPrimeiraVia = null;
                            HideLoading();
                        }
                    }
                    HideLoading();

                    // The popup opens only when the service returned a status.
                    if (StatusPrimeiraVia != null)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await NavigationService.PushPopupAsync(new StatusPrimeiraViaViewModel(StatusPrimeiraVia, Pedido));
                        });
                    }
                }
                else if (Pedido.Status.Equals(StatusPedidoRecargaEnum.AguardandoPagamento.Descricao))
                {
                    // If the user, functionality, recharge or payment-form list is null, an empty
                    // collection is used. The loop below then matches nothing.
                    FormasPagamento = new ObservableCollection<FormasPagamentoDTO>(GlobalResources.Current.Usuario?.funcionalidade?.recarga?.formasPagamento ?? Enumerable.Empty<FormasPagamentoDTO>());

                    // Only the first charging entry is used, here and below, so charging must hold
                    // at least one entry.
                    var formaPagamento = FormaPagamentoEnum.GetEnumDescricao(Pedido.charging.FirstOrDefault().formaPagamento);

                    // Takes the integrator of the form whose id equals the order's payment code,
                    // skipping LivreDeCobranca. If several forms match, the last one wins. If none
                    // match, the field keeps its previous value.
                    foreach (var item in FormasPagamento)
                    {
                        if (item.id == formaPagamento.Codigo && item.id != FormaPagamentoEnum.LivreDeCobranca.Codigo)
                        {
                            _integradorPagamento = IntegradorPagamentoEnum.GetEnum(item.integrador.id);
                        }
                    }

                    // tipoPedido must be numeric text, because int.Parse throws on anything else.
                    var TipoPedido = TipoPedidoEnum.GetEnum(int.Parse(Pedido.tipoPedido));

                    // Credit card is matched against CodigoMelnoza, but PIX is matched against
                    // Descricao. An order with any other payment form opens no screen.
                    if (Pedido.charging.FirstOrDefault().formaPagamento == FormaPagamentoEnum.CartaoCredito.CodigoMelnoza)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            CartaoCreditoViewModel viewModel = new CartaoCreditoViewModel(
                                TipoPedido,
                                formaPagamento,
                                _integradorPagamento,
                                Pedido.PedidoId,
                                Pedido.charging.FirstOrDefault().valorCobranca
                            );

                            // These handlers let this view model react when the payment screen
                            // reports its result.
                            viewModel.OnPagamentoAprovado += OnPagamentoAprovado;
                            viewModel.OnPagamentoNaoAprovado += OnPagamentoNaoAprovado;

                            await NavigationService.PushAsync(viewModel);
                        });
                    }
                    else if (Pedido.charging.FirstOrDefault().formaPagamento == FormaPagamentoEnum.PIX.Descricao)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            PixViewModel viewModel = new PixViewModel(
                                TipoPedido,
                                formaPagamento,
                                Pedido.PedidoId,
                                Pedido.charging.FirstOrDefault().valorCobranca,
                                Pedido.charging.FirstOrDefault().CodPix,
                                Pedido.charging.FirstOrDefault().ImageQr,
                                Pedido.charging.FirstOrDefault().ExpirationDate,
                                Pedido.DataPedido);

                            viewModel.OnPagamentoAprovado += OnPagamentoAprovado;
                            viewModel.OnPagamentoNaoAprovado += OnPagamentoNaoAprovado;

                            await NavigationService.PushAsync(viewModel);
                        });

                    }
                }
                else if (Pedido.Status.Equals(StatusPedidoRecargaEnum.AguardandoAtendimento.Descricao))
                {
                    await this.DisplayAlertAsync("Atenção", "Aguarde o atendimento do pedido. Em caso de dúvidas entre em contato pelo Fale Conosco.");
                }
            }
            catch (AppException ex)
            {
                throw ex;
            }
            finally
            {
                NotBusy();
            }
        }

        /// <summary>
        /// Runs when a payment screen opened from here reports a failed payment, and shows an error
        /// alert without navigating.
        /// </summary>
        private void OnPagamentoNaoAprovado(object sender, EventArgs e)
        {
            this.DisplayErrorAlert("Atenção!", "Não foi possível confirmar o pagamento, verifique os dados e tente novamente.");
        }

        /// <summary>
        /// async void, because it is an event handler. It waits 500 ms, shows the success alert,
        /// and sets the main page to a new MainViewModel's page. The catch also navigates to the
        /// main page, so both paths end there.
        /// </summary>
        private async void OnPagamentoAprovado(object sender, EventArgs e)
        {
            try
            {
                await Task.Delay(500);
                ShowLoading("Confirmando o pagamento do pedido...");
                this.DisplaySuccessAlert("Sucesso!", "O seu pedido foi pago com sucesso.");

                HideLoading();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                });
            }
            catch (Exception ex)
            {
                HideLoading();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                });
            }
        }
    }
}
