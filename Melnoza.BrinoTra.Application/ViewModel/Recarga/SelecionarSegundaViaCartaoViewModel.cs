/*
 * Lists the logged-in user's cards for a second-copy card request, lets the user filter them, and
 * either opens a payment screen or submits the request directly. The constructors resolve the
 * services on a background task and store the request data (amount, fees, operation). Inicializar
 * then loads every card into CartoesBruto, copies them into the bound Cartoes collection through
 * an empty filter, and computes ValorComTaxa. FiltroCommand re-filters from CartoesBruto, and
 * SelecionarCommand asks for confirmation and then either navigates to SegundaViaCartaoViewModel
 * or calls SolicitarSegundaVia and routes on the response code. The command paths check IsBusy
 * first, so a call made while another is in progress returns immediately.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Xamarin.Forms;
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.IoC;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    public class SelecionarSegundaViaCartaoViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        #region [ Attributes ]
        // Config
        protected IRecargaServices _recargaServices;
        protected IPagamentoServices _pagamentoServices;
        protected ITaxaServices _taxaServices;
        protected ICartaoServices _cartaoServices;
        private IUsuarioServices _usuarioServices;
        protected IKeyboardHelper _keyboardHelper;

        // Click
        private ICommand _filtroCommand;
        private ICommand _selecionarCommand;

        // Data
        private IEnumerable<CartaoDTO> _cartoesBruto;
        private IDevice _dispositivo;
        private ObservableCollection<CartaoDTO> _cartoes;
        private CartaoDTO _cartao;
        private ObservableCollection<FormasPagamentoDTO> _formasPagamento;
        private FormasPagamentoDTO _formaPagamento;
        private String _formaPagamentoErro;
        private bool _haFormaPagamento;
        private ObservableCollection<DetalheTaxaDTO> _taxas;
        private bool _haTaxas;
        private double _valor;
        private String _valorErro;
        private double _valorComTaxa;
        /// <summary>
        /// Card description taken from the constructor's nome argument; it is only passed on to
        /// SegundaViaCartaoViewModel.
        /// </summary>
        private String Descricao;
        private String _idPedido;
        /// <summary>
        /// Holds the constructor's id argument. The direct request path parses it with Int32.Parse,
        /// so it must be a decimal integer string there.
        /// </summary>
        private String IdRestricao;
        private String _endereco;
        private double _valorTaxa;
        /// <summary>
        /// Picks the sign of the fee in calcularValor: 1 subtracts ValorTaxa from Valor, and 0 or
        /// any other value adds it.
        /// </summary>
        private int _operacao;
        private SalvarPedidoDTO _pedido;
        #endregion

        #region [ Properties ]
        private IEnumerable<CartaoDTO> CartoesBruto
        {
            get => _cartoesBruto;
            set
            {
                if (Equals(_cartoesBruto, value)) return;
                _cartoesBruto = value;
                OnPropertyChanged();
            }
        }
        private IDevice _device
        {
            get => _dispositivo;
            set
            {
                if (Equals(_dispositivo, value)) return;
                _dispositivo = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<CartaoDTO> Cartoes
        {
            get => _cartoes;
            set
            {
                if (Equals(_cartoes, value)) return;
                _cartoes = value;
                OnPropertyChanged();
            }
        }
        public CartaoDTO Cartao
        {
            get => _cartao;
            set
            {
                if (Equals(_cartao, value)) return;
                _cartao = value;
                OnPropertyChanged();
            }
        }
        public ObservableCollection<FormasPagamentoDTO> FormasPagamento
        {
            get => _formasPagamento;
            set
            {
                if (Equals(_formasPagamento, value)) return;
                _formasPagamento = value;
                OnPropertyChanged();
            }
        }
        public FormasPagamentoDTO FormaPagamento
        {
            get => _formaPagamento;
            set
            {
                if (Equals(_formaPagamento, value)) return;
                _formaPagamento = value;
                OnPropertyChanged();
            }
        }
        public String FormaPagamentoErro
        {
            get => _formaPagamentoErro;
            set
            {
                if (String.Equals(_formaPagamentoErro, value, StringComparison.Ordinal)) return;
                _formaPagamentoErro = value;
                OnPropertyChanged();
            }
        }
        public bool HaFormaPagamento
        {
            get => _haFormaPagamento;
            set
            {
                if (_haFormaPagamento == value) return;
                _haFormaPagamento = value;
                OnPropertyChanged();
            }
        }
        public ObservableCollection<DetalheTaxaDTO> Taxas
        {
            get => _taxas;
            set
            {
                if (Equals(_taxas, value)) return;
                _taxas = value;
                OnPropertyChanged();
            }
        }
        public bool HaTaxas
        {
            get => _haTaxas;
            set
            {
                if (_haTaxas == value) return;
                _haTaxas = value;
                OnPropertyChanged();
            }
        }
        public double Valor
        {
            get => _valor;
            set
            {
                if (_valor == value) return;
                _valor = value;
                OnPropertyChanged();
            }
        }
        public String ValorErro
        {
            get => _valorErro;
            set
            {
                if (String.Equals(_valorErro, value, StringComparison.Ordinal)) return;
                _valorErro = value;
                OnPropertyChanged();
            }
        }
        public double ValorComTaxa
        {
            get => _valorComTaxa;
            set
            {
                if (_valorComTaxa == value) return;
                _valorComTaxa = value;
                OnPropertyChanged();
            }
        }

        public String IdPedido
        {

            get => _idPedido;
            set
            {
                if (String.Equals(_idPedido, value, StringComparison.Ordinal)) return;
                _idPedido = value;
                OnPropertyChanged();
            }
        }
        public String Endereco
        {

            get => _endereco;
            set
            {
                if (String.Equals(_endereco, value, StringComparison.Ordinal)) return;
                _endereco = value;
                OnPropertyChanged();
            }
        }
        public double ValorTaxa
        {
            get => _valorTaxa;
            set
            {
                if (_valorTaxa == value) return;
                _valorTaxa = value;
                OnPropertyChanged();
            }
        }
        public int Operacao
        {
            get => _operacao;
            set
            {
                if (_operacao == value) return;
                _operacao = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Last filter text applied by ExecuteFiltroCommand; it is empty until the user filters.
        /// </summary>
        private string _textoFiltro = String.Empty;
        private string TextoFiltro
        {
            get => _textoFiltro;
            set
            {
                if (String.Equals(_textoFiltro, value, StringComparison.Ordinal)) return;
                _textoFiltro = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region [ Constructor ]
        /// <summary>
        /// Service fields are assigned inside Task.Run, and the constructor returns without waiting
        /// for that task to finish.
        /// </summary>
        public SelecionarSegundaViaCartaoViewModel()
        {
            Title = "2° Via de Cartão";

            Task.Run(() =>
            {
                //Services
                NavigationService = IoCContainer.Container.Resolve<Infra.Application.Navigation.INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
                _taxaServices = IoCContainer.Container.Resolve<ITaxaServices>();
                _cartaoServices = IoCContainer.Container.Resolve<ICartaoServices>();
            });
        }

        /// <summary>
        /// Resolves the same services as the parameterless constructor, then stores the request
        /// data. The same id is stored as both IdRestricao and IdPedido. Operacao is set here, so
        /// Inicializar can compute ValorComTaxa from it.
        /// </summary>
        public SelecionarSegundaViaCartaoViewModel(String id, String nome, double valor, ObservableCollection<DetalheTaxaDTO> taxas, double valorTaxa, bool haTaxas, int operacao)
        {
            Title = "2° Via de Cartão";

            Task.Run(() =>
            {
                //Services
                NavigationService = IoCContainer.Container.Resolve<Infra.Application.Navigation.INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
                _taxaServices = IoCContainer.Container.Resolve<ITaxaServices>();
                _cartaoServices = IoCContainer.Container.Resolve<ICartaoServices>();
            });

            Descricao = nome;
            IdRestricao = id;
            Valor = valor;
            Taxas = taxas;
            ValorTaxa = valorTaxa;
            HaTaxas = haTaxas;
            IdPedido = id;
            Operacao = operacao;
        }
        #endregion

        #region [ Commands ]

        /// <summary>
        /// Order matters here: ConsultarCartoes must fill CartoesBruto before FiltrarCartoes reads
        /// it, and calcularValor needs Valor, ValorTaxa and Operacao to be set already. Only
        /// AppException is caught; its message is shown and the page is popped, so the user leaves
        /// the screen when loading fails.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                await ConsultarCartoes();
                await FiltrarCartoes(String.Empty);
                calcularValor(Operacao);
                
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
        /// <summary>
        /// Queries all cards for the user's CPF, using the recharge host, allowed card types and
        /// priority area from the current user's recharge settings. Any exception reaches the
        /// caller.
        /// </summary>
        private async Task ConsultarCartoes()
        {
            try
            {
                CartoesBruto = await _cartaoServices.ConsultarTodosCartoesCpf(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, GlobalResources.Current.Usuario.usuarioId, GlobalResources.Current.Usuario.funcionalidade.recarga.tiposPermitidos, GlobalResources.Current.Usuario.funcionalidade.recarga.areaPrioritatia, GlobalResources.Current.DadosUsuario.cpf);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Runs on a background task and replaces Cartoes with a new collection instead of changing
        /// the old one, so bindings see a single property change. Matching is a case-insensitive
        /// substring test, done with ToLower, on the serial number, card type description, name and
        /// balance. The balance is compared as text in the current culture's currency format ("C"),
        /// so the filter must match that text, including the symbol and separators. With an empty
        /// filter every non-null field matches, but a card whose four searched fields are all null
        /// is still dropped.
        /// </summary>
        private async Task FiltrarCartoes(String filtro)
        {
            await Task.Run(() =>
            {
                var cartoesFiltrados = CartoesBruto.Where(p =>
                   (p.NumeroSerieCartao != null && p.NumeroSerieCartao.ToLower().Contains(filtro.ToLower()))
                || (p.AreaPermiteRecarga?.TipoCartaoDesc != null && p.AreaPermiteRecarga.TipoCartaoDesc.ToLower().Contains(filtro.ToLower()))
                || (p.Nome != null && p.Nome.ToLower().Contains(filtro.ToLower()))
                || (p.AreaPermiteRecarga?.Saldo != null && p.AreaPermiteRecarga.Saldo.ToString("C").ToLower().Contains(filtro.ToLower())));

                Cartoes = new ObservableCollection<CartaoDTO>(cartoesFiltrados);
            });
        }

        #endregion

        #region [ Click ]
        /// <summary>
        /// The command is created on first access and then reused. Its parameter is the filter
        /// text, which can be null.
        /// </summary>
        public ICommand FiltroCommand
        {
            get
            {
                return _filtroCommand ?? (_filtroCommand = new Command(async (obj) =>
                {
                    await ExecuteFiltroCommand(obj);
                }));
            }
        }
        /// <summary>
        /// SetHasRecords is called while busy so that HasRecords stays true and the empty state is
        /// not shown during filtering. After NotBusy it is called again, so it reflects the real
        /// Cartoes count. A null parameter becomes an empty string, so FiltrarCartoes never calls
        /// ToLower on null.
        /// </summary>
        public virtual async Task ExecuteFiltroCommand(object obj)
        {
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();
                TextoFiltro = obj?.ToString() ?? String.Empty;
                await FiltrarCartoes(TextoFiltro);

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // The null-conditional call means nothing happens when no keyboard helper has
                    // been set.
                    _keyboardHelper?.HideKeyboard();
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

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        /// <summary>
        /// Worked example: with Valor 20 and ValorTaxa 3, operacao 1 gives 17, while operacao 0 or
        /// any other value gives 23. A result of 0 or less matters later, because
        /// ExecuteSelecionarCommand then skips the payment screen unless HaTaxas is true.
        /// </summary>
        private void calcularValor(int operacao)
        {
            switch (operacao)
            {
                case 0:
                    ValorComTaxa = (Valor + ValorTaxa);
                    break;
                case 1:
                    ValorComTaxa = (Valor - ValorTaxa);
                    break;
                default:
                    ValorComTaxa = (Valor + ValorTaxa);
                    break;
            }

        }

        /// <summary>
        /// Waits 500 ms, shows a loading message, then shows the pickup notice with Endereco added
        /// to the text. The main page is then replaced by a new MainViewModel page, which resets
        /// navigation. Any exception only hides the loading indicator.
        /// </summary>
        private async void OnPagamentoAprovado(object sender, EventArgs e)
        {
            try
            {
                await Task.Delay(500);

                ShowLoading("Confirmando o pagamento do pedido...");

                await DisplayAlertAsync("Sucesso", "Dirija-se a ao posto de atendimento para retirar seu cartão. " + Endereco + ", portando seu documento de idenficação.", "OK");
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                });
            }
            catch (Exception)
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Shows a fixed error message and leaves navigation unchanged.
        /// </summary>
        private void OnPagamentoNaoAprovado(object sender, EventArgs e)
        {
            DisplayErrorAlert("Atenção!", "Não foi possível confirmar o pagamento, verifique os dados e tente novamente.");
        }

        /// <summary>
        /// While busy this always reports true, so the empty-list state is not shown during a load.
        /// Otherwise it is true only when Cartoes exists and has at least one card.
        /// </summary>
        protected override void SetHasRecords()
        {
            if (IsBusy)
            {
                HasRecords = true; return;
            }
            HasRecords = Cartoes != null && Cartoes.Count > 0;
        }
        #endregion
        /// <summary>
        /// Created on first access and then reused. It runs ExecuteSelecionarCommand with no
        /// parameter, acting on whatever card the Cartao property holds at that moment.
        /// </summary>
        public ICommand SelecionarCommand
        {
            get
            {
                return _selecionarCommand ?? (_selecionarCommand = new Command(async () =>
                {
                    await ExecuteSelecionarCommand();
                }));
            }
        }
        /// <summary>
        /// Busy is set before the confirmation dialog, so further taps are ignored while it is
        /// open. If the user declines, control falls through to NotBusy below.
        /// </summary>
        public virtual async Task ExecuteSelecionarCommand()
        {

            if (IsBusy) return;

            try
            {
                Busy();
                Boolean continuar = await DisplayQuestionAsync("Atenção!", "Após a criaçao do pedido, aguarde o atendimendo pelo backoffice. Deseja Continuar?");
                if (continuar)
                {
                    // A positive amount or any fees requires payment, so the data and the selected
                    // card go to SegundaViaCartaoViewModel. Example: Valor 10 and ValorTaxa 10
                    // with Operacao 1 give ValorComTaxa 0; with HaTaxas false, the request is then
                    // submitted directly in the else branch.
                    if (ValorComTaxa > 0 || HaTaxas)
                    {


                        ShowLoading("Carregando...");




                        HideLoading();
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await NavigationService.PushAsync(new SegundaViaCartaoViewModel(Valor, Taxas, ValorTaxa, HaTaxas, Cartao, IdRestricao, Descricao, Operacao));
                        });

                    }
                    else
                    {
                        ShowLoading("Carregando...");





                        HideLoading();
                        // The request sends both the card's own UsuarioId and the logged-in user's
                        // id, plus the orgId returned by ConsultarUsuPeloUss. Both ids must parse
                        // as integers.
                        int usuarioID = Int32.Parse(Cartao.UsuarioId);
                        var usuarioUss = await _usuarioServices.ConsultarUsuPeloUss(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, Int32.Parse(GlobalResources.Current.Usuario.usuarioId));

                        var pedidoSegundaVia = await _recargaServices.SolicitarSegundaVia(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, usuarioID, Int32.Parse(GlobalResources.Current.Usuario.usuarioId), usuarioUss.orgId, Cartao.CartaoId, Int32.Parse(IdRestricao), Valor, ValorTaxa, Operacao, 0, GlobalResources.Current.DadosUsuario.cpf);

                        // The response code decides what happens next. A 400 whose message
                        // contains "existe um pedido" shows a fixed pending-order notice; any
                        // other 400 shows the server message. Both cases then push the card menu.
                        // A 500 shows the message and stays on this page. Any other code counts as
                        // success and switches the detail page to InicioViewModel.
                        if (pedidoSegundaVia.codigo == 400 && pedidoSegundaVia.mensagem.Contains("existe um pedido"))
                        {
                            String[] msg = pedidoSegundaVia.mensagem.Split(':');
                            String tipo = msg[2];
                            String oss = msg[4];

                            await DisplayAlertAsync("Atenção!", "Já existe um pedido para o usuário aguardando o atendimento.  Em caso de dúvidas entre em contato pelo formulário fale conosco no menu cadastre-se.", "OK");

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await NavigationService.PushAsync(new Application.ViewModel.Inicio.MenuCartaoViewModel());
                            });

                        }
                        else if (pedidoSegundaVia.codigo == 400)
                        {
                            await DisplayAlertAsync("Atenção!", pedidoSegundaVia.mensagem, "OK");

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await NavigationService.PushAsync(new Application.ViewModel.Inicio.MenuCartaoViewModel());
                            });
                        }
                        else if (pedidoSegundaVia.codigo == 500)
                        {
                            await DisplayAlertAsync("Atenção!", pedidoSegundaVia.mensagem, "OK");
                        }
                        else
                        {
                            await DisplayAlertAsync("Sucesso", "Dirija - se a ao posto de atendimento para retirar seu cartão portando seu documento de idenficação. Em caso de dúvidas entre em contato pelo Fale Conosco.");
                            Device.BeginInvokeOnMainThread(() => { NavigationService.SwitchDetailPage(new Application.ViewModel.Inicio.InicioViewModel()); });
                        }
                        NotBusy();
                        HideLoading();
                    }
                }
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
            }
        }
    }
}
