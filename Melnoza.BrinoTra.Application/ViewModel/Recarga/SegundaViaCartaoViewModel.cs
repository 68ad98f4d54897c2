/*
 * A view model for the screen that requests a second copy of a card. One of three constructors
 * stores the amount, the fee, an operation code and either an order id and address or a card and
 * restriction id. Inicializar then loads the payment options from the signed-in user and computes
 * the total. ComprarCommand checks that a payment option is chosen and asks the recharge service
 * for the second copy. Depending on the response it either warns about an existing order and
 * navigates away, or opens the card or PIX payment view with the total and subscribes to its
 * approval events. On approval it shows the pickup address and resets the main page.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Pagamento;
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    public class SegundaViaCartaoViewModel : NavigationViewModel
    {
        /// <summary>
        /// These services are resolved from the IoC container in each constructor, and they are
        /// protected so subclasses can use them. _recargaServices sends the second-copy request and
        /// _pagamentoServices serves ObterPagamentoRede.
        /// </summary>
        protected IRecargaServices _recargaServices;
        protected IPagamentoServices _pagamentoServices;
        protected ITaxaServices _taxaServices;
        protected ICartaoServices _cartaoServices;
        /// <summary>
        /// ExecuteFiltroCommand uses this on the UI thread to hide the keyboard after a filter
        /// runs.
        /// </summary>
        protected IKeyboardHelper _keyboardHelper;
        private IUsuarioServices _usuarioServices;

        /// <summary>
        /// Holds the device service resolved in the constructors, which MinimizeApp delegates to.
        /// </summary>
        private IDevice _dispositivo;
        /// <summary>
        /// The setter raises a change notification only when the reference changes, like every
        /// setter in this class.
        /// </summary>
        private IDevice _device
        {
            get { return _dispositivo; }
            set
            {
                if (Equals(_dispositivo, value)) return;
                _dispositivo = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<CartaoDTO> _cartoes;

        /// <summary>
        /// This is the filtered list shown to the user. FiltrarCartoes rebuilds it from
        /// CartoesBruto, and SetHasRecords reads its count when not busy.
        /// </summary>
        public ObservableCollection<CartaoDTO> Cartoes
        {
            get { return _cartoes; }
            set
            {
                if (Equals(_cartoes, value)) return;
                _cartoes = value;
                OnPropertyChanged();
            }
        }

        private CartaoDTO _cartao;
        /// <summary>
        /// The card whose CartaoId is sent in the second-copy request. Only the third constructor
        /// sets it.
        /// </summary>
        public CartaoDTO Cartao
        {
            get { return _cartao; }
            set
            {
                if (Equals(_cartao, value)) return;
                _cartao = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<FormasPagamentoDTO> _formasPagamento;

        /// <summary>
        /// CarregarFormasPagamento fills this from the signed-in user's recharge settings.
        /// </summary>
        public ObservableCollection<FormasPagamentoDTO> FormasPagamento
        {
            get { return _formasPagamento; }
            set
            {
                if (Equals(_formasPagamento, value)) return;
                _formasPagamento = value;
                OnPropertyChanged();
            }
        }

        private IEnumerable<CartaoDTO> _cartoesBruto;
        private FormasPagamentoDTO _formaPagamento;
        private string _formaPagamentoErro;
        private bool _haFormaPagamento;
        private ObservableCollection<DetalheTaxaDTO> _taxas;
        private bool _haTaxas;
        private double _valor;
        private string _valorErro;
        private double _valorComTaxa;
        private string _idPedido;
        private string _endereco;
        private double _valorTaxa;
        private int _operacao;

        /// <summary>
        /// The unfiltered card list that FiltrarCartoes searches. Each filter starts from this
        /// list, so earlier filters do not narrow later ones.
        /// </summary>
        private IEnumerable<CartaoDTO> CartoesBruto
        {
            get { return _cartoesBruto; }
            set
            {
                if (Equals(_cartoesBruto, value)) return;
                _cartoesBruto = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The selected payment option. Its id decides which payment view SolicitarPedido opens,
        /// and it is chosen automatically when exactly one option exists.
        /// </summary>
        public FormasPagamentoDTO FormaPagamento
        {
            get { return _formaPagamento; }
            set
            {
                if (Equals(_formaPagamento, value)) return;
                _formaPagamento = value;
                OnPropertyChanged();
            }
        }

        public string FormaPagamentoErro
        {
            get { return _formaPagamentoErro; }
            set
            {
                if (string.Equals(_formaPagamentoErro, value, StringComparison.Ordinal)) return;
                _formaPagamentoErro = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when at least one payment option was loaded.
        /// </summary>
        public bool HaFormaPagamento
        {
            get { return _haFormaPagamento; }
            set
            {
                if (_haFormaPagamento == value) return;
                _haFormaPagamento = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<DetalheTaxaDTO> Taxas
        {
            get { return _taxas; }
            set
            {
                if (Equals(_taxas, value)) return;
                _taxas = value;
                OnPropertyChanged();
            }
        }

        public bool HaTaxas
        {
            get { return _haTaxas; }
            set
            {
                if (_haTaxas == value) return;
                _haTaxas = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The base amount of the request. SolicitarPedido also uses it to decide whether an
        /// existing order counts as paid.
        /// </summary>
        public double Valor
        {
            get { return _valor; }
            set
            {
                if (_valor == value) return;
                _valor = value;
                OnPropertyChanged();
            }
        }

        public string ValorErro
        {
            get { return _valorErro; }
            set
            {
                if (string.Equals(_valorErro, value, StringComparison.Ordinal)) return;
                _valorErro = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Derived by calcularValor from Valor, ValorTaxa and Operacao. It is the amount handed to
        /// the payment view models.
        /// </summary>
        public double ValorComTaxa
        {
            get { return _valorComTaxa; }
            set
            {
                if (_valorComTaxa == value) return;
                _valorComTaxa = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as the constructor's id, when one is given, and is replaced by the order id
        /// returned by the server before payment begins.
        /// </summary>
        public string IdPedido
        {
            get { return _idPedido; }
            set
            {
                if (string.Equals(_idPedido, value, StringComparison.Ordinal)) return;
                _idPedido = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The pickup address shown after an approved payment. It comes from the first constructor
        /// or is rebuilt from the first order in the server response.
        /// </summary>
        public string Endereco
        {
            get { return _endereco; }
            set
            {
                if (string.Equals(_endereco, value, StringComparison.Ordinal)) return;
                _endereco = value;
                OnPropertyChanged();
            }
        }

        public double ValorTaxa
        {
            get { return _valorTaxa; }
            set
            {
                if (_valorTaxa == value) return;
                _valorTaxa = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Chooses addition or subtraction in calcularValor and is sent unchanged in the request.
        /// </summary>
        public int Operacao
        {
            get { return _operacao; }
            set
            {
                if (_operacao == value) return;
                _operacao = value;
                OnPropertyChanged();
            }
        }

        private string _textoFiltro = string.Empty;
        private string Descricao;
        /// <summary>
        /// Must hold an integer string, because SolicitarPedido passes it through int.Parse.
        /// </summary>
        private string IdRestricao;
        /// <summary>
        /// Holds the result of the last SolicitarPedido call. It is null when no order was created.
        /// </summary>
        private SalvarPedidoDTO _pedido;
        /// <summary>
        /// Set by SolicitarPedido whenever it has already shown its own alert, so that
        /// ExecuteComprarCommand does not add the generic failure alert on top.
        /// </summary>
        private bool _alertaExibido;

        /// <summary>
        /// The last text passed to ExecuteFiltroCommand.
        /// </summary>
        private string TextoFiltro
        {
            get { return _textoFiltro; }
            set
            {
                if (string.Equals(_textoFiltro, value, StringComparison.Ordinal)) return;
                _textoFiltro = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Construtor da 2º Via
        /// </summary>
        public SegundaViaCartaoViewModel(string id, double valor, ObservableCollection<DetalheTaxaDTO> taxas, double valorTaxa, bool haTaxas, string end, int op)
        {
            // This constructor receives the order id and address directly, but leaves Cartao and
            // IdRestricao unset.
            Title = "2° Via de Cartão";
            // Services are resolved on a thread-pool task, and Wait blocks until all are assigned,
            // so they are ready before any property is set. A resolution failure surfaces from
            // Wait wrapped in an AggregateException.
            Task.Run(() => {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
                _taxaServices = IoCContainer.Container.Resolve<ITaxaServices>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
                _device = IoCContainer.Container.Resolve<IDevice>();
            }).Wait();

            //Recebe os dados da 2º Via
            Valor = valor;
            Taxas = taxas;
            ValorTaxa = valorTaxa;
            HaTaxas = haTaxas;
            Endereco = end;
            IdPedido = id;
            Operacao = op;
        }

        /// <summary>
        /// Construtor da 2º Via
        /// </summary>
        public SegundaViaCartaoViewModel(string id, string nome, double valor, ObservableCollection<DetalheTaxaDTO> taxas, double valorTaxa, bool haTaxas, int operacao)
        {
            // This constructor uses id both as IdRestricao and as IdPedido, and stores nome as
            // Descricao. Cartao stays unset.
            Title = "2° Via de Cartão";
            Task.Run(() => {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
                _taxaServices = IoCContainer.Container.Resolve<ITaxaServices>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
                _device = IoCContainer.Container.Resolve<IDevice>();
            }).Wait();

            //Recebe os dados da 2º Via
            Descricao = nome;
            IdRestricao = id;
            Valor = valor;
            Taxas = taxas;
            ValorTaxa = valorTaxa;
            HaTaxas = haTaxas;
            IdPedido = id;
            Operacao = operacao;

        }

        /// <summary>
        /// Construtor da 2º Via
        /// </summary>
        public SegundaViaCartaoViewModel(double valor, ObservableCollection<DetalheTaxaDTO> taxas, double valorTaxa, bool haTaxas, CartaoDTO cartaoDTO, string idRestricao, string Restricao, int operacao)
        {
            // This constructor supplies both the card and the restriction id that SolicitarPedido
            // needs. IdPedido and Endereco stay null until the server responds.
            Title = "2° Via de Cartão";
            Task.Run(() => {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
                _taxaServices = IoCContainer.Container.Resolve<ITaxaServices>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
                _device = IoCContainer.Container.Resolve<IDevice>();
            }).Wait();

            //Recebe os dados da 2º Via
            Valor = valor;
            Taxas = taxas;
            ValorTaxa = valorTaxa;
            HaTaxas = haTaxas;
            Cartao = cartaoDTO;
            Operacao = operacao;
            Descricao = Restricao;
            IdRestricao = idRestricao;
        }

        /// <summary>
        /// Função Inicializar
        /// </summary>
        /// <returns></returns>
        public async Task Inicializar()
        {
            // The IsBusy guard drops repeated calls while a load is running. The same guard
            // appears in every command.
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");
                Busy();


                // The options are loaded before the total is computed, and both steps run
                // synchronously inside the busy window.
                CarregarFormasPagamento();
                calcularValor(Operacao);


                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();

                // When an AppException occurs, the alert and the pop both run on the main thread,
                // and the pop waits for the alert to close.
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await NavigationService.PopAsync();
                });
            }
        }


        /// <summary>
        /// Método FiltrarCartoes
        /// </summary>
        /// <param name="filtro">Texto usado para filtrar os cartões</param>
        /// <returns></returns>
        private async Task FiltrarCartoes(string filtro)
        {
            // Runs on a background task and keeps cards where the filter appears,
            // case-insensitively, in the serial number, card type description, name, or balance
            // formatted as currency in the current culture. For example, "12" matches serial
            // "A123". An empty filter keeps every card with at least one of those fields set,
            // because Contains("") is true.
            await Task.Run(() => {
                var dados = CartoesBruto.Where(p =>
                {
                    if ((p.NumeroSerieCartao != null && p.NumeroSerieCartao.ToLower().Contains(filtro.ToLower())) ||
                    (p.AreaPermiteRecarga?.TipoCartaoDesc != null && p.AreaPermiteRecarga.TipoCartaoDesc.ToLower().Contains(filtro.ToLower())) ||
                    (p.Nome != null && p.Nome.ToLower().Contains(filtro.ToLower())) ||
                    (p.AreaPermiteRecarga?.Saldo != null && p.AreaPermiteRecarga.Saldo.ToString("C").ToLower().Contains(filtro.ToLower()))
                    ) return true;

                    return false;
                });
                // The collection is replaced rather than changed in place, so bindings get one
                // PropertyChanged. That notification is raised from the background task.
                Cartoes = new ObservableCollection<CartaoDTO>(dados);
            });
        }

        /// <summary>
        /// Operation 0, and any unlisted value, adds the fee, while 1 subtracts it. With Valor 20
        /// and ValorTaxa 5: operation 0 gives 25, 1 gives 15, and 7 gives 25.
        /// </summary>
        private void calcularValor(int operacao)
        {

            switch (operacao)
            {
                case 0:
                    ValorComTaxa = Valor + ValorTaxa;
                    break;
                case 1:
                    ValorComTaxa = Valor - ValorTaxa;
                    break;
                default:
                    ValorComTaxa = Valor + ValorTaxa;
                    break;
            }
        }

        /// <summary>
        /// Método CarregarFormasPagamento.
        /// </summary>
        private void CarregarFormasPagamento()
        {
            // Each null-conditional step falls back to an empty sequence, so FormasPagamento is
            // never null after this line, even with no user loaded.
            FormasPagamento = new ObservableCollection<FormasPagamentoDTO>(GlobalResources.Current.Usuario?.funcionalidade?.recarga?.formasPagamento ?? Enumerable.Empty<FormasPagamentoDTO>());

            // With two or more options the user must pick one. With none, FormaPagamento keeps its
            // earlier value, which is null unless set elsewhere.
            if (FormasPagamento.Count == 1)
                FormaPagamento = FormasPagamento[0];

            HaFormaPagamento = FormasPagamento != null && FormasPagamento.Count > 0;
        }

        /// <summary>
        /// Método ValidarFormulario.
        /// </summary>
        /// <returns></returns>
        private bool ValidarFormulario()
        {
            // Missing fields are collected into one message and thrown as a
            // DomainValidationException. The method either returns true or throws, so the caller
            // never sees false.
            StringBuilder message = new StringBuilder();

            if (FormaPagamento == null)
                message.AppendLine("Selecione a forma de pagamento.");

            if (message.Length > 0)
                throw new DomainValidationException(message.ToString());

            return true;
        }

        private async Task<AutorizacaoPagamentoDTO> ObterPagamentoRede(string pedidoId)
        {
            try
            {
                // Asks the payment service for the order's payment authorisation, using the
                // integration host and the decrypted value from the current Praca.
                return await _pagamentoServices.RedeObterPagamento(GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host,
                                                                  GlobalResources.Current.Praca.RawDescriptografado,
                                                                  pedidoId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region ValorCommand

        private ICommand _valorCommand;
        /// <summary>
        /// The command is created on first access and cached, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand ValorCommand => _valorCommand ??
                                       (_valorCommand =
                                           new Command(async () => await ExecuteValorCommand()));

        public virtual async Task ExecuteValorCommand()
        {
            if (IsBusy) return;
            try
            {
                ShowLoading("Carregando...");
                Busy();


                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        #endregion

        #region ComprarCommand

        private ICommand _comprarCommand;
        public ICommand ComprarCommand => _comprarCommand ??
                                       (_comprarCommand =
                                           new Command(async () => await ExecuteComprarCommand()));

        /// <summary>
        /// The order of calls is: validate the payment option, request the order, then show a
        /// generic error only if nothing was created and no specific alert has been shown yet.
        /// </summary>
        public virtual async Task ExecuteComprarCommand()
        {
            if (IsBusy) return;
            try
            {
                ShowLoading("Carregando...");
                Busy();

                if (ValidarFormulario())
                {
                    _pedido = await SolicitarPedido();

                    // A null result with _alertaExibido false means the response was neither a 400
                    // nor a positive order id.
                    if (_pedido == null && !_alertaExibido)
                    {
                        DisplayErrorAlert("Atenção!", "Não foi possível criar o pedido. Tente novamente.");
                    }
                }

                HideLoading();
                NotBusy();

            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }


        private async Task<SalvarPedidoDTO> SolicitarPedido()
        {
            try
            {
                // The flag is reset on every attempt, so an alert from a previous try does not
                // hide this one's failure.
                _alertaExibido = false;
                // Looks up the user by the parsed usuarioId to get the usuId and orgId that the
                // request needs.
                var usuario = await _usuarioServices.ConsultarUsuPeloUss(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, int.Parse(GlobalResources.Current.Usuario.usuarioId));
                // Sends the card, restriction, amount, fee, operation, payment option and CPF. The
                // fee and amount are sent as they are, not as ValorComTaxa.
                var response = await _recargaServices.SolicitarSegundaVia(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado,
                   usuario.usuId, int.Parse(GlobalResources.Current.Usuario.usuarioId), usuario.orgId,
                    Cartao.CartaoId, int.Parse(IdRestricao), Valor, ValorTaxa, Operacao, FormaPagamento.id, GlobalResources.Current.DadosUsuario.cpf);

                var pedidoViaCartaoDTO = new PedidoViaCartaoDTO();
                // Copies the address from the first returned order. For example, rua "Rua A",
                // numero "10", bairro "Centro", cidade "X", estado "UF", cep "00000" gives "Rua A,
                // 10, Centro, X - UF - 00000".
                if(response.pedidos != null)
                {
                    pedidoViaCartaoDTO.rua = response.pedidos.FirstOrDefault().rua;
                    pedidoViaCartaoDTO.numero = response.pedidos.FirstOrDefault().numero;
                    pedidoViaCartaoDTO.bairro = response.pedidos.FirstOrDefault().bairro;
                    pedidoViaCartaoDTO.cidade = response.pedidos.FirstOrDefault().cidade;
                    pedidoViaCartaoDTO.estado = response.pedidos.FirstOrDefault().estado;
                    pedidoViaCartaoDTO.cep = response.pedidos.FirstOrDefault().cep;
                    pedidoViaCartaoDTO.carId = response.pedidos.FirstOrDefault().carId;
                    pedidoViaCartaoDTO.id = response.pedidos.FirstOrDefault().id;
                    pedidoViaCartaoDTO.usuarioId = response.pedidos.FirstOrDefault().usuarioId;
                    Endereco = pedidoViaCartaoDTO.rua + ", " + pedidoViaCartaoDTO.numero + ", " + pedidoViaCartaoDTO.bairro + ", " + pedidoViaCartaoDTO.cidade + " - " + pedidoViaCartaoDTO.estado + " - " + pedidoViaCartaoDTO.cep;
                }
                

                // An existing order is reported as code 400 with a colon-separated message. The
                // third part is the order id, the fifth the status and the seventh the pickup
                // location. For example, "a:b:123:c:Aguardando Pagamento" gives pedidoId "123" and
                // the pending-payment branch.
                if (response.codigo == 400 && response.mensagem.Contains("existe um pedido"))
                {
                    _alertaExibido = true;
                    var stringSplit = response.mensagem.Split(':');
                    var pedidoId = stringSplit[2];
                    var status = stringSplit[4];

                    // When there is an amount or a fee, the status chooses the message and
                    // destination. A free request always gets the pickup alert. Status strings are
                    // compared exactly, so any extra space falls to the else branch.
                    if (Valor > 0 || HaTaxas)
                    {
                        if (status.Equals("Aguardando Atendimento"))
                        {
                            await DisplayAlertAsync("Atenção!", "Já existe um pedido para o usuário, retire-o em:" + stringSplit[6] + ", portando seu documento de idenficação.", " OK");
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // Replacing the main page with a new MainViewModel drops the
                                // current navigation stack.
                                NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));

                            });
                        }
                        else if (status.Equals("Aguardando Pagamento"))
                        {
                            await DisplayAlertAsync("Atenção!", "Já existe um pedido aguardando pagamento.");
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // Pending payment sends the user to the list of their orders
                                // instead of the home page.
                                await NavigationService.PushAsync(new PedidosUsuarioViewModel());
                            });
                        }
                        else
                        {
                            await DisplayAlertAsync("Atenção!", "Já existe um pedido de cartão em análise. Em caso de dúvidas entre em contato pelo formulário fale conosco no menu cadastre-se. N° pedido " + pedidoId, "OK");
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));

                            });
                        }
                    }
                    else
                    {
                        await DisplayAlertAsync("Atenção!", "Já existe um pedido para o usuário, retire-o em:" + stringSplit[6] + ", portando seu documento de idenficação.", " OK");
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                        });
                    }
                }
                else if (response.codigo == 400)
                {
                    _alertaExibido = true;
                    // Any other 400 response shows the server's message as it is, and the method
                    // then returns null.
                    await DisplayAlertAsync("Atenção!", response.mensagem, "OK");
                }
                else if (Convert.ToUInt64(response.pedidos?.FirstOrDefault()?.id) > 0)
                {
                    // The server's order id replaces IdPedido and is passed to the payment view.
                    IdPedido = response.pedidos.FirstOrDefault().id.ToString();

                    // Credit and debit cards use CartaoCreditoViewModel with the option's
                    // integrator, PIX uses PixViewModel, and any other option only gets an
                    // unavailable message.
                    if (FormaPagamento.id == FormaPagamentoEnum.CartaoCredito.Codigo ||
                        FormaPagamento.id == FormaPagamentoEnum.CartaoDebito.Codigo)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var cartaoCreditoViewModel = new CartaoCreditoViewModel(
                                TipoPedidoEnum.SegundaViaCartao,
                                IntegradorPagamentoEnum.GetEnum(FormaPagamento.integrador.id),
                                FormaPagamentoEnum.GetEnum(FormaPagamento.id), IdPedido, "", ValorComTaxa, true, false, false);

                            // Both handlers are attached before the push, so the payment view's
                            // result comes back to this view model.
                            cartaoCreditoViewModel.OnPagamentoAprovado += OnPagamentoAprovado;
                            cartaoCreditoViewModel.OnPagamentoNaoAprovado += OnPagamentoNaoAprovado;

                            await NavigationService.PushAsync(cartaoCreditoViewModel);
                        });
                    }
                    else if (FormaPagamento.id == FormaPagamentoEnum.PIX.Codigo)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var pixViewModel = new PixViewModel(
                                TipoPedidoEnum.SegundaViaCartao,
                                FormaPagamentoEnum.GetEnum(FormaPagamento.id), IdPedido, "", ValorComTaxa, true, false, false);

                            pixViewModel.OnPagamentoAprovado += OnPagamentoAprovado;
                            pixViewModel.OnPagamentoNaoAprovado += OnPagamentoNaoAprovado;

                            await NavigationService.PushAsync(pixViewModel);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlertAsync("Atenção!", "Pagamento por " + FormaPagamento.descricao + " ainda não está disponível.", "OK");
                        });
                    }

                    // This is returned whichever payment branch ran, including the unavailable
                    // one, so ExecuteComprarCommand shows no generic error for a created order.
                    return new SalvarPedidoDTO() { Mensagem = "Pedido realizado com sucesso", PedidoId = IdPedido };
                }

                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// An async void event handler. It waits 500 ms, shows the pickup address from Endereco,
        /// and resets the main page. Any exception only hides the loading indicator.
        /// </summary>
        private async void OnPagamentoAprovado(object sender, EventArgs e)
        {
            try
            {
                await Task.Delay(500);

                ShowLoading("Confirmando o pagamento do pedido...");

                await DisplayAlertAsync("Sucesso", "Dirija-se a ao posto de atendimento para retirar seu cartão. " + Endereco + ", portando seu documento de idenficação."
                   , "OK");
                HideLoading();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                });
            }
            catch (Exception)
            {
                HideLoading();
            }

        }

        private void OnPagamentoNaoAprovado(object sender, EventArgs e)
        {
            // The user stays on the current screen and can try the purchase again.
            DisplayErrorAlert("Atenção!", "Não foi possível confirmar o pagamento, verifique os dados e tente novamente.");
        }


        #endregion

        public void MinimizeApp()
        {
            // Delegates to the device service resolved in the constructor.
            _device.MinimizeApp();
        }


        #region FiltroCommand

        private ICommand _filtroCommand;
        /// <summary>
        /// Unlike the other commands, this one passes the binding parameter through as the filter
        /// text.
        /// </summary>
        public ICommand FiltroCommand => _filtroCommand ??
                                       (_filtroCommand =
                                           new Command(async (object obj) => await ExecuteFiltroCommand(obj)));

        public virtual async Task ExecuteFiltroCommand(object obj)
        {
            if (IsBusy) return;
            try
            {
                ShowLoading("Carregando...");
                Busy();
                // While IsBusy is set, SetHasRecords forces HasRecords to true, so the empty state
                // is not shown during filtering. The call after NotBusy recomputes it from
                // Cartoes.
                SetHasRecords();

                // Gives null when the command has no parameter.
                TextoFiltro = obj?.ToString();

                await FiltrarCartoes(TextoFiltro);

                Device.BeginInvokeOnMainThread(() =>
                {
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

                Device.BeginInvokeOnMainThread(async () =>
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }
        #endregion

        /// <summary>
        /// While busy, this always reports records. Otherwise it reports true only for a non-null,
        /// non-empty Cartoes.
        /// </summary>
        protected override void SetHasRecords()
        {
            if (IsBusy)
            {
                HasRecords = true;
            }
            else
            {
                HasRecords = Cartoes != null && Cartoes.Count > 0;
            }
        }
    }

}
