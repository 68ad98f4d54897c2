/*
 * Drives the screen that requests a first copy of a card and pays for it. A constructor receives
 * the amount, fee and order context. Inicializar loads the user's payment methods and computes the
 * total. ComprarCommand validates the chosen method, creates or resumes the order, and hands
 * payment to a card or PIX screen. Shared state lives in bindable properties: PedidoId decides
 * whether an order must be created, Operacao decides how the fee combines with Valor, and
 * ControleVisual decides whether a photo step follows. Payment screens report back through
 * OnPagamentoAprovado and OnPagamentoNaoAprovado, which this class subscribes before pushing them.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Forms;
using Autofac;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Pagamento;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
	/// <summary>
	/// Bindable view model whose public property setters raise PropertyChanged only when the new
	/// value differs, so bound views refresh only on real changes.
	/// </summary>
	public class PrimeiraViaCartaoViewModel : NavigationViewModel, INotifyPropertyChanged
	{
        #region Variaveis

        /// <summary>
        /// Resolved from the IoC container in both constructors; SolicitarPedidoAsync uses it to
        /// create the order.
        /// </summary>
        protected IRecargaServices _recargaServices;
        protected IPagamentoServices _pagamentoServices;
        protected ITaxaServices _taxaServices;
        private CartaoDTO _Cartao;
    
        private ObservableCollection<FormasPagamentoDTO> _FormasPagamento;
        private FormasPagamentoDTO _FormaPagamento;
        private string _FormaPagamentoErro;
        private Boolean _HaFormaPagamento;
        private ObservableCollection<DetalheTaxaDTO> _Taxas;
        private Boolean _HaTaxas;
        private double _Valor;
        private string _ValorErro;
        private double _ValorTaxa;
        private double _ValorComTaxa;
        private string _IdPedido;
        private string _Endereco;
        /// <summary>
        /// When 1, a photo step (FotoViewModel) follows an existing order or an approved payment;
        /// other values skip it.
        /// </summary>
        private int _ControleVisual;
        private int _UsuarioId;
        private int _Organizacao;
        /// <summary>
        /// Selects how calcularValor combines ValorTaxa with Valor: 1 subtracts, any other value
        /// adds.
        /// </summary>
        private int _Operacao;
        private string _NomeCartao;
        private int _TipoCartao;
        /// <summary>
        /// Id of an existing order, set by the second constructor or after SolicitarPedidoAsync
        /// creates one; when it is non-null, SolicitarPedidoAsync skips creation and goes straight
        /// to payment.
        /// </summary>
        private string _PedidoId;
        private TipoPedidoEnum _TipoPedido;
        private SolicitarPrimeiraViaDTO _primeiraViaDTO;
        private ICommand _valorCommand;
        private ICommand _comprarCommand;
        private ICommand _voltarCommand;
        #endregion

        #region Propriedades
        public CartaoDTO Cartao
        {
            get => _Cartao;
            set
            {
                // Object.Equals returns early for the same reference, equal values or two nulls,
                // so no redundant notification is raised.
                if (Object.Equals(this._Cartao, value))
                    return;

                _Cartao = value;
                OnPropertyChanged("Cartao");
            }
        }
        public ObservableCollection<FormasPagamentoDTO> FormasPagamento
        {
            get => _FormasPagamento;
            set
            {
                if (Object.Equals(this._FormasPagamento, value))
                    return;

                _FormasPagamento = value;
                OnPropertyChanged("FormasPagamento");
            }
        }
        public FormasPagamentoDTO FormaPagamento
        {
            get => _FormaPagamento;
            set
            {
                if (Object.Equals(this._FormaPagamento, value))
                    return;

                _FormaPagamento = value;
                OnPropertyChanged("FormaPagamento");
            }
        }
        public string FormaPagamentoErro
        {
            get => _FormaPagamentoErro;
            set
            {
                // Ordinal comparison, so strings that differ only by letter case still count as a
                // change.
                if (String.Equals(this._FormaPagamentoErro, value, StringComparison.Ordinal))
                    return;

                _FormaPagamentoErro = value;
                OnPropertyChanged("FormaPagamentoErro");
            }
        }
        public Boolean HaFormaPagamento
        {
            get => _HaFormaPagamento;
            set
            {
                if (this._HaFormaPagamento == value)
                    return;

                _HaFormaPagamento = value;
                OnPropertyChanged("HaFormaPagamento");
            }
        }
        public ObservableCollection<DetalheTaxaDTO> Taxas
        {
            get => _Taxas;
            set
            {
                if (Object.Equals(this._Taxas, value))
                    return;

                _Taxas = value;
                OnPropertyChanged("Taxas");
            }
        }
        public Boolean HaTaxas
        {
            get => _HaTaxas;
            set
            {
                if (this._HaTaxas == value)
                    return;

                _HaTaxas = value;
                OnPropertyChanged("HaTaxas");
            }
        }
        public double Valor
        {
            get => _Valor;
            set
            {
                // Exact double comparison: any different value, however small the difference,
                // raises the notification.
                if (this._Valor == value)
                    return;

                _Valor = value;
                OnPropertyChanged("Valor");
            }
        }
        public string ValorErro
        {
            get => _ValorErro;
            set
            {
                if (String.Equals(this._ValorErro, value, StringComparison.Ordinal))
                    return;

                _ValorErro = value;
                OnPropertyChanged("ValorErro");
            }
        }

        public double ValorTaxa
        {
            get => _ValorTaxa;
            set
            {
                if (this._ValorTaxa == value)
                    return;

                _ValorTaxa = value;
                OnPropertyChanged("ValorTaxa");
            }
        }
        public double ValorComTaxa
        {

            get => _ValorComTaxa;
            set
            {
                if (this._ValorComTaxa == value)
                    return;

                _ValorComTaxa = value;
                OnPropertyChanged("ValorComTaxa");
            }
        }
        public string IdPedido
        {
            get => _IdPedido;
            set
            {
                if (String.Equals(this._IdPedido, value, StringComparison.Ordinal))
                    return;

                _IdPedido = value;
                OnPropertyChanged("IdPedido");
            }
        }
        public string Endereco
        {
            get => _Endereco;
            set
            {
                if (String.Equals(this._Endereco, value, StringComparison.Ordinal))
                    return;

                _Endereco = value;
                OnPropertyChanged("Endereco");
            }
        }
        public int ControleVisual
        {
            get => _ControleVisual;
            set
            {
                if (this._ControleVisual == value)
                    return;

                _ControleVisual = value;
                OnPropertyChanged("ControleVisual");
            }
        }

        public int UsuarioId
        {
            get => _UsuarioId;
            set
            {
                if (this._UsuarioId == value)
                    return;

                _UsuarioId = value;
                OnPropertyChanged("UsuarioId");
            }
        }

        public int Operacao
        {
            get => _Operacao;
            set
            {
                if (this._Operacao == value)
                    return;

                _Operacao = value;
                OnPropertyChanged("Operacao");
            }
        }

        public int Organizacao
        {
            get => _Organizacao;
            set
            {
                if (this._Organizacao == value)
                    return;

                _Organizacao = value;
                OnPropertyChanged("Organizacao");
            }
        }

        public string NomeCartao
        {
            get => _NomeCartao;
            set
            {
                if (String.Equals(this._NomeCartao, value, StringComparison.Ordinal))
                    return;

                _NomeCartao = value;
                OnPropertyChanged("NomeCartao");
            }
        }

        public int TipoCartao
        {
            get => _TipoCartao;
            set
            {
                if (this._TipoCartao == value)
                    return;

                _TipoCartao = value;
                OnPropertyChanged("TipoCartao");
            }
        }

        public string PedidoId
        {
            get => _PedidoId;
            set
            {
                if (String.Equals(this._PedidoId, value, StringComparison.Ordinal))
                    return;

                _PedidoId = value;
                OnPropertyChanged("PedidoId");
            }
        }

        /// <summary>
        /// Private, yet it still raises PropertyChanged like the public properties.
        /// </summary>
        private TipoPedidoEnum TipoPedido
        {
            get => _TipoPedido;
            set
            {
                if (Object.Equals(this._TipoPedido, value))
                    return;

                _TipoPedido = value;
                OnPropertyChanged("TipoPedido");
            }
        }

        private SolicitarPrimeiraViaDTO primeiraViaDTO
        {
            get => _primeiraViaDTO;
            set
            {
                if (Object.Equals(this._primeiraViaDTO, value))
                    return;

                _primeiraViaDTO = value;
                OnPropertyChanged("primeiraViaDTO");
            }
        }

        #endregion

        #region Functions
        /// <summary>
        /// Sets ValorComTaxa from Valor and ValorTaxa. With Valor 20 and ValorTaxa 2.5, operacao 0
        /// gives 22.5, operacao 1 gives 17.5, and any other value such as 2 also gives 22.5.
        /// </summary>
        void calcularValor(int operacao)
        {

            switch (operacao)
            {
                case 0:
                    ValorComTaxa = Valor + ValorTaxa;
                    break;
                case 1:
                    ValorComTaxa = Valor - ValorTaxa;
                    break;
                // Unknown operation codes fall back to adding the fee, the same as 0.
                default:
                    ValorComTaxa = Valor + ValorTaxa;
                    break;
            }
        }

        /// <summary>
        /// Constructor for a new order: it carries organization, card type and holder name for the
        /// creation call and leaves PedidoId null, so ComprarCommand creates the order. tipocartao
        /// must hold integer text; otherwise int.Parse throws FormatException, or
        /// ArgumentNullException on null.
        /// </summary>
        public PrimeiraViaCartaoViewModel(double valor, ObservableCollection<DetalheTaxaDTO> taxas, double valorTaxa, 
                                          bool haTaxas, int controleVisual, int operacaoTaxa, int usuId, 
                                          int orgId, string tipocartao, string nome, TipoPedidoEnum tipo)
        {
            Title = "1° Via de Cartão";

            // Resolves the services on a thread-pool thread and blocks with Wait until they are
            // set, so they exist before the constructor returns.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();

                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();

                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
            }).Wait();
            Valor = valor;
            Taxas = taxas;
            ValorTaxa = valorTaxa;
            HaTaxas = haTaxas;
            Operacao = operacaoTaxa;
            UsuarioId = usuId;
            Organizacao = orgId;
            TipoCartao = int.Parse(tipocartao);
            NomeCartao = nome;
            TipoPedido = tipo;
            ControleVisual = controleVisual;
        }

        /// <summary>
        /// Constructor for resuming an existing order: it receives the order id and pickup address,
        /// so when pedId is non-null SolicitarPedidoAsync pays that order directly. Organizacao,
        /// TipoCartao and NomeCartao keep their defaults.
        /// </summary>
        public PrimeiraViaCartaoViewModel(double valor, ObservableCollection<DetalheTaxaDTO> taxas, double valorTaxa, bool haTaxas, int controleVisual, int operacaoTaxa, int usuId, TipoPedidoEnum tipoPedido, string enderecoRetirada, string pedId)
        {
            Title = "1° Via de Cartão";

            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();

                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();

                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
            }).Wait();
            UsuarioId = usuId;
            TipoPedido = tipoPedido;
            Valor = valor;
            Taxas = taxas;
            ValorTaxa = valorTaxa;
            HaTaxas = haTaxas;
            ControleVisual = controleVisual;
            Operacao = operacaoTaxa;
            Endereco = enderecoRetirada;
            PedidoId = pedId;
        }

        /// <summary>
        /// Prepares the screen by loading payment methods and computing ValorComTaxa, returning at
        /// once if another operation holds the busy flag. Only AppException is handled: the handler
        /// hides the loader, clears the busy flag, then shows the message and pops this page on the
        /// main thread.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                ShowLoading("Carregando...");
                Busy();

                 CarregarFormasPagamento();

                // Within this class only calcularValor sets ValorComTaxa, and processarPagamento
                // sends that value as the amount to pay, so this must run before a purchase.
                calcularValor(Operacao);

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
                    await NavigationService.PopAsync();
                });
            }
        }

        private void CarregarFormasPagamento()
        {
            // Copies the logged-in user's recharge payment methods; a null anywhere in the chain
            // yields an empty collection, so FormasPagamento is not null afterwards.
            FormasPagamento = new ObservableCollection<FormasPagamentoDTO>(GlobalResources.Current.Usuario?.funcionalidade?.recarga?.formasPagamento ?? Enumerable.Empty<FormasPagamentoDTO>());

            // With exactly one method it is preselected, so ValidarFormulario passes without user
            // input; with zero or several methods the user must choose.
            if (FormasPagamento.Count == 1)
            {
                FormaPagamento = FormasPagamento[0];
            }

            // True when at least one method was loaded.
            HaFormaPagamento = FormasPagamento != null && FormasPagamento.Count > 0;
        }

        /// <summary>
        /// Collects every problem into one message and throws DomainValidationException when any
        /// exist, so it either returns true or throws, never false. ExecuteComprarCommand shows the
        /// thrown message in its catch.
        /// </summary>
        private bool ValidarFormulario()
        {
            StringBuilder validationErrorMessage = new StringBuilder();

            if (FormaPagamento == null)
            {
                validationErrorMessage.AppendLine("Selecione a forma de pagamento.");
            }

            if (validationErrorMessage.Length > 0)
            {
                throw new DomainValidationException(validationErrorMessage.ToString());
            }

            return true;
        }

        /// <summary>
        /// The command is created lazily on first access and reused afterwards.
        /// </summary>
        public ICommand ValorCommand => _valorCommand ?? (_valorCommand = new Command(async () => await ExecuteValorCommand()));
        /// <summary>
        /// Returns at once while another operation holds the busy flag; an AppException is shown on
        /// the main thread.
        /// </summary>
        public virtual async Task ExecuteValorCommand()
        {
            if (IsBusy)
            {
                return;
            }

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
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        /// <summary>
        /// Goes back one page with no busy check.
        /// </summary>
        public ICommand VoltarCommand => _voltarCommand ?? (_voltarCommand = new Command(async () => await NavigationService.PopAsync()));

        public ICommand ComprarCommand => _comprarCommand ?? (_comprarCommand = new Command(async () => await ExecuteComprarCommand()));
        /// <summary>
        /// Runs the purchase: it validates, then asks SolicitarPedidoAsync to create or resume the
        /// order and start payment. Any exception, including the validation one, lands in the
        /// catch, which clears the loader and busy flag and shows the message on the main thread.
        /// </summary>
        public virtual async Task ExecuteComprarCommand()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                ShowLoading("Carregando...");
                Busy();

                if (ValidarFormulario())
                {
                    primeiraViaDTO = await SolicitarPedidoAsync();

                    // SolicitarPedidoAsync returns the service response, and a null one is
                    // reported as an order that could not be created.
                    if (primeiraViaDTO == null)
                    {
                        DisplayErrorAlert("Atenção!", "Não foi possível criar o pedido. Tente novamente.");
                    }
                }

                // Cleared here even though payment continues on a pushed page; that page reports
                // back through the event handlers.
                HideLoading();
                NotBusy();
            }
            catch (Exception ex)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        /// <summary>
        /// Creates the order when PedidoId is null, then branches. With an order id it starts
        /// payment. With a 400 whose message says an order already exists, it parses that message
        /// and routes by the order's status. With any other 400 it shows the server message.
        /// Returns the response, which is a fresh empty object when no creation call was made.
        /// </summary>
        async Task<SolicitarPrimeiraViaDTO> SolicitarPedidoAsync()
        {
            try
            {
                PedidoViaCartaoDTO pedidoViaCartaoDTO = new PedidoViaCartaoDTO();

                var response = new SolicitarPrimeiraViaDTO();

                if (PedidoId == null)
                {
                    // The new order is sent with status AguardarPagamento; the logged-in user's id
                    // is parsed with int.Parse and passed alongside the constructor's UsuarioId.
                    response = await _recargaServices.SolicitarPrimeiraVia(
                        GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                        GlobalResources.Current.Praca.RawDescriptografado,
                        UsuarioId,
                        int.Parse(GlobalResources.Current.Usuario.usuarioId),
                        Organizacao,
                        TipoCartao,
                        Valor,
                        ValorTaxa,
                        Operacao,
                        TipoPedido,
                        FormaPagamentoEnum.GetEnum(FormaPagamento.id),
                        StatusPedidoEnum.AguardarPagamento);

                    string endereco = null;

                    // Only a response that carries orders yields an address and a PedidoId; the
                    // first order supplies the id.
                    if (response.pedidos != null)
                    {

                        endereco = endereçoRetirada(response);
                        this.Endereco = endereco;
                        PedidoId = response.pedidos.FirstOrDefault().id.ToString();

                    }

                }

                // Non-null either from the constructor or from the creation just above.
                if (PedidoId != null)
                {
                    processarPagamento(PedidoId);
                }
                else if (response.codigo == 400 && response.mensagem.Contains("existe um pedido"))
                {

                    // The message is split on ':' and read by position: index 2 is the order id, 4
                    // its status and 6 the pickup address, so for pieces a:b:c:d:e:f:g they are c,
                    // e and g. Fewer than seven pieces makes the indexing throw
                    // IndexOutOfRangeException, which reaches ExecuteComprarCommand.
                    string[] mensagem = response.mensagem.Split(':');

                    var pedId = mensagem[2];
                    var statusPedido = mensagem[4];
                    // The trailing " - Item" text is stripped before the address is stored.
                    this.Endereco = mensagem[6].Replace(" - Item", "");

                    // Status strings are compared exactly, so case and spacing must match.
                    if (statusPedido.Equals("Aguardando Atendimento"))
                    {
                        await DisplayAlertAsync("Atenção!", "Dirija - se a ao posto de atendimento para retirar seu cartão. " + mensagem[6] + ", portando seu documento de idenficação.", " OK");

                        // With the photo step enabled, the user either goes to FotoViewModel or
                        // returns to a fresh main page; without it, nothing else happens after the
                        // alert.
                        if (ControleVisual == 1)
                        {

                            if (await DisplayQuestionAsync("Atenção!", "Deseja inserir ou alterar a foto anexada?"))
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await NavigationService.PushAsync(new FotoViewModel(UsuarioId, this.Endereco));
                                });

                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                                });
                            }
                            // ExecuteComprarCommand clears these again when this method returns.
                            NotBusy();
                            HideLoading();
                        }

                    }
                    else if (statusPedido.Equals("Aguardando Pagamento"))
                    {

                        // Then pushes the user's order list page on the main thread.
                        await DisplayAlertAsync("Atenção!", "Já existe um pedido aguardando pagamento.");
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                           await NavigationService.PushAsync(new PedidosUsuarioViewModel());
                        });

                    }
                    else
                    {

                        // Any other status gets the under-review message, and navigation resets to
                        // a new main page.
                        await DisplayAlertAsync("Atenção!", "Já existe um pedido para o usuário em análise.  Em caso de dúvidas entre em contato pelo formulário fale conosco no menu cadastre-se.", "OK");
                        NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));

                    }


                }
                else if (response.codigo == 400)
                {
                    // Generic 400: shows the server message as it is.
                    await DisplayAlertAsync("Atenção!", response.mensagem, " OK");

                }

                return response;
            }
            catch (Exception ex)
            {
                // Rethrows to ExecuteComprarCommand, whose catch shows the message.
                throw ex;
            }
        }

        /// <summary>
        /// Opens the payment screen for the selected method, passing TipoPedido, the order id and
        /// ValorComTaxa. Handlers are attached before the push so the result reaches this view
        /// model. FormaPagamento must be set, which ValidarFormulario ensures on the ComprarCommand
        /// path.
        /// </summary>
        void processarPagamento(string pedidoId)
        {
            var pedId = pedidoId;

            // Credit and debit share the card screen; the method's integrator id is converted with
            // IntegradorPagamentoEnum.GetEnum.
            if (FormaPagamento.id == FormaPagamentoEnum.CartaoCredito.Codigo || FormaPagamento.id == FormaPagamentoEnum.CartaoDebito.Codigo)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CartaoCreditoViewModel cartaoCreditoViewModel = new CartaoCreditoViewModel(TipoPedido, IntegradorPagamentoEnum.GetEnum(FormaPagamento.integrador.id), FormaPagamentoEnum.GetEnum(FormaPagamento.id), pedId, "", ValorComTaxa, true, false, false);
                    cartaoCreditoViewModel.OnPagamentoAprovado += OnPagamentoAprovado;
                    cartaoCreditoViewModel.OnPagamentoNaoAprovado += OnPagamentoNaoAprovado;
                    await NavigationService.PushAsync(cartaoCreditoViewModel, animations: true);
                });
            }
            else if (FormaPagamento.id == FormaPagamentoEnum.PIX.Codigo)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    PixViewModel pixViewModel = new PixViewModel(TipoPedido, FormaPagamentoEnum.GetEnum(FormaPagamento.id), pedId, "", ValorComTaxa, true, false, false);
                    pixViewModel.OnPagamentoAprovado += OnPagamentoAprovado;
                    pixViewModel.OnPagamentoNaoAprovado += OnPagamentoNaoAprovado;
                    await NavigationService.PushAsync(pixViewModel, animations: true);
                });
            }
            else
            {
                // Any other method only shows a not-available message.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", "Pagamento por " + FormaPagamento.descricao + " ainda não está disponível.", "OK");
                });
            }
        }

        /// <summary>
        /// Runs when a payment screen reports approval. After a 500 ms wait, with the photo step
        /// enabled it shows a notice and pushes FotoViewModel; otherwise it shows the pickup
        /// address and resets navigation to a new main page. As an async void handler, it catches
        /// its own exceptions, which only hide the loader.
        /// </summary>
        private async void OnPagamentoAprovado(object sender, EventArgs e)
        {
            try
            {
                await Task.Delay(500);

                ShowLoading("Confirmando o pagamento do pedido...");

                if (ControleVisual == 1)
                {
                    await DisplayAlertAsync("Atenção!", "Para o cartão selecionado é necessário anexar uma foto.", " OK");
                    HideLoading();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        NavigationService.PushAsync(new FotoViewModel(UsuarioId, this.Endereco));
                    });


                }
                else
                {

                    DisplaySuccessAlert("Sucesso", "Dirija-se a ao posto de atendimento para retirar seu cartão. " + this.Endereco + ", portando seu documento de idenficação.");
                    HideLoading();
                    NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                }


            }
            catch (Exception)
            {
                HideLoading();
            }

        }

        /// <summary>
        /// Builds the pickup address text from the first order as street, number, district, city -
        /// state - postal code, for example R, 10, B, C - E - P. Car, order and user ids are copied
        /// into the DTO but are not part of the text. An empty order list makes FirstOrDefault
        /// return null, and the member access then throws NullReferenceException.
        /// </summary>
        public string endereçoRetirada(SolicitarPrimeiraViaDTO response)
        {

            PedidoViaCartaoDTO endereco = new PedidoViaCartaoDTO();

            endereco.rua = response.pedidos.FirstOrDefault().organizacao.entEnd;
            endereco.numero = response.pedidos.FirstOrDefault().numero;
            endereco.bairro = response.pedidos.FirstOrDefault().organizacao.entBairro;
            endereco.cidade = response.pedidos.FirstOrDefault().organizacao.entCidade;
            endereco.estado = response.pedidos.FirstOrDefault().estado;
            endereco.cep = response.pedidos.FirstOrDefault().organizacao.entCEP;
            endereco.carId = response.pedidos.FirstOrDefault().carId;
            endereco.id = response.pedidos.FirstOrDefault().id;
            endereco.usuarioId = response.pedidos.FirstOrDefault().usuarioId;
            string enderecoRetirada = endereco.rua + ", " + endereco.numero.ToString() + ", " + endereco.bairro + ", " + endereco.cidade + " - " + endereco.estado + " - " + endereco.cep;

            return enderecoRetirada;
        }
      



        /// <summary>
        /// Runs when a payment screen reports failure; it only shows an error, leaving this page
        /// and PedidoId unchanged so the user can try again.
        /// </summary>
        private void OnPagamentoNaoAprovado(object sender, EventArgs e)
        {
            DisplayErrorAlert("Atenção!", "Não foi possível confirmar o pagamento, verifique os dados e tente novamente.");
        }

        #endregion
    }
}
