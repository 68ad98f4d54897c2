/*
 * Models a payment screen that requests a card block order and then routes the user to pay for it.
 * A constructor stores the amounts, fees and card data it is given, and resolves its services on a
 * background task. Inicializar loads the user's payment methods and computes the total.
 * ComprarCommand validates the form and calls SolicitarPedido, which sends the request and turns
 * the service's answer into an alert, a navigation step or a new order id. A new order id goes to
 * processarPagamento, which opens a card or PIX payment screen and listens for its approval
 * events. SolicitarPedido and ExecuteComprarCommand share _alertaExibido so that only one alert is
 * shown per purchase attempt.
 */
using Autofac;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Pagamento;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    /// <summary>
    /// Every bindable property raises change notification only when the new value differs from the
    /// stored one. Reference types are compared with Equals or string.Equals, and numbers with ==.
    /// </summary>
    public class PagarBloqueioCartaoViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        protected IRecargaServices _recargaServices;
        protected IPagamentoServices _pagamentoServices;
        private IKeyboardHelper _keyboardHelper;
        protected ITaxaServices _taxaServices;

		/// <summary>
		/// Holds the result of the last SolicitarPedido call, which is null whenever no new order
		/// was created.
		/// </summary>
		private SalvarPedidoDTO _pedido;
		/// <summary>
		/// SolicitarPedido sets this to true whenever it has already shown an alert, so that
		/// ExecuteComprarCommand does not add its generic failure alert. It is reset to false at
		/// the start of each request.
		/// </summary>
		private bool _alertaExibido;

		ObservableCollection<FormasPagamentoDTO> _formaPagamento { get; set; }
        public ObservableCollection<FormasPagamentoDTO> FormasPagamento 
        {
            get { return _formaPagamento; }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning a new collection with the same items still raises notification.
                if (Equals(_formaPagamento, value))
                    return;
                _formaPagamento = value;
                OnPropertyChanged("FormasPagamento");
            }
        }

        /// <summary>
        /// Selected payment method. CarregarFormasPagamento sets it automatically when there is
        /// exactly one option, and ValidarFormulario rejects a null value.
        /// </summary>
        FormasPagamentoDTO _formaPagamentoSelecionada { get; set; }
        public FormasPagamentoDTO FormaPagamento
        {
            get { return _formaPagamentoSelecionada; }
            set
            {
                if (Equals(_formaPagamentoSelecionada, value))
                    return;
                _formaPagamentoSelecionada = value;
                OnPropertyChanged(nameof(FormaPagamento));
            }
        }

        string _displayFormaPagamentoErro;
        public string FormaPagamentoErro
        {
            get { return _displayFormaPagamentoErro; }
            set
            {
                if (string.Equals(_displayFormaPagamentoErro, value))
                    return;
                _displayFormaPagamentoErro = value;
                OnPropertyChanged("FormaPagamentoErro");
            }
        }


        bool _haFormaPagamento;

        public bool HaFormaPagamento
        {
            get { return _haFormaPagamento; }
            set
            {
                if (_haFormaPagamento == value)
                    return;
                _haFormaPagamento = value;
                OnPropertyChanged("HaFormaPagamento");
            }
        }

		CartaoDTO _cartao;
		public CartaoDTO Cartao
		{
			get { return _cartao; }
			set
			{
				if (Equals (_cartao, value))
					return;
				_cartao = value;
				OnPropertyChanged (nameof (Cartao));
			}
		}

        private ObservableCollection<DetalheTaxaDTO> _taxas;
        public ObservableCollection<DetalheTaxaDTO> Taxas
        {
            get { return _taxas; }
            set
            {
                if (Equals(_taxas, value))
                    return;
                _taxas = value;
                OnPropertyChanged(nameof(Taxas));
            }
        }

        bool _haTaxas;
        public bool HaTaxas
        {
            get { return _haTaxas; }
            set
            {
                if (_haTaxas == value)
                    return;
                _haTaxas = value;
                OnPropertyChanged("HaTaxas");
            }
        }

        double _valor { get; set; }
        public double Valor
        {
            get { return _valor; }
            set
            {
                if (_valor == value)
                    return;
                _valor = value;
                OnPropertyChanged("Valor");
            }
        }

        private string _valorErro;
        public string ValorErro
        {
            get { return _valorErro; }
            set
            {
                if (string.Equals(_valorErro, value))
                    return;
                _valorErro = value;
                OnPropertyChanged(nameof(ValorErro));
            }
        }

        double _valorTaxa { get; set; }
        public double ValorTaxa
        {
            get { return _valorTaxa; }
            set
            {
                if (_valorTaxa == value)
                    return;
                _valorTaxa = value;
                OnPropertyChanged("ValorTaxa");
            }
        }

        /// <summary>
        /// Derived by calcularValor from Valor, ValorTaxa and OperacaoTaxa. This is the amount
        /// handed to the payment screens.
        /// </summary>
        double _valorComTaxa { get; set; }
        public double ValorComTaxa
        {
            get { return _valorComTaxa; }
            set
            {
                if (_valorComTaxa == value)
                    return;
                _valorComTaxa = value;
                OnPropertyChanged("ValorComTaxa");
            }
        }

        private string _idPedido;
        public string IdPedido
        {
            get { return _idPedido; }
            set
            {
                if (string.Equals(_idPedido, value))
                    return;
                _idPedido = value;
                OnPropertyChanged(nameof(IdPedido));

            }
        }

        /// <summary>
        /// Sent with the block request. The second constructor fills it by parsing a string.
        /// </summary>
        private int _idRestricao;
        public int IdRestricao
        {
            get { return _idRestricao; }
            set
            {
                if (_idRestricao == value)
                    return;
                _idRestricao = value;
                OnPropertyChanged("IdRestricao");
            }
        }
        /// <summary>
        /// Private and not bound to the view. It carries the restriction text received as Restricao
        /// and is passed to SolicitarBloqueioCartao.
        /// </summary>
        private string _descricao;
        private string Descricao
        {
            get { return _descricao; }
            set
            {
                if (string.Equals(_descricao, value))
                    return;
                _descricao = value;
                OnPropertyChanged(nameof(Descricao));
            }
        }

        /// <summary>
        /// Selects how the fee combines with Valor in calcularValor. It is also sent with the block
        /// request.
        /// </summary>
        private int _operacaoTaxa;
        private int OperacaoTaxa
        {
            get { return _operacaoTaxa; }
            set
            {
                if (_operacaoTaxa == value)
                    return;
                _operacaoTaxa = value;
                OnPropertyChanged("OperacaoTaxa");
            }
        }

        /// <summary>
        /// Used when an order id is already known. It leaves Cartao, IdRestricao, Descricao and
        /// OperacaoTaxa at their defaults, and OperacaoTaxa 0 means the fee is added.
        /// </summary>
        public PagarBloqueioCartaoViewModel(double valor, ObservableCollection<DetalheTaxaDTO> taxas, double valorTaxa, bool haTaxas, string pedidoID)
        {
            Title = "Bloquear Cartão";

			// The task is not awaited, so the constructor returns before NavigationService and the
			// service fields are assigned.
			Task.Run (() =>
			{
				NavigationService = Application.IoC.IoCContainer.Container.Resolve<Infra.Application.Navigation.INavigationService>();
				_recargaServices = Application.IoC.IoCContainer.Container.Resolve<IRecargaServices>();
				_pagamentoServices = Application.IoC.IoCContainer.Container.Resolve<IPagamentoServices>();
				_keyboardHelper = Application.IoC.IoCContainer.Container.Resolve<IKeyboardHelper>();
				_taxaServices = Application.IoC.IoCContainer.Container.Resolve<ITaxaServices>();
			});

            Valor = valor;
            Taxas = taxas;
            ValorTaxa = valorTaxa;
            HaTaxas = haTaxas;
            IdPedido = pedidoID;
        }

        public PagarBloqueioCartaoViewModel(double valor, ObservableCollection<DetalheTaxaDTO> taxas, double valorTaxa, bool haTaxas, CartaoDTO cartaoDTO, string idRestricao, string Restricao, int operacao)
        {
            Title = "Bloquear Cartão";

			Task.Run (() =>
			{
				NavigationService = Application.IoC.IoCContainer.Container.Resolve<Infra.Application.Navigation.INavigationService>();
				_recargaServices = Application.IoC.IoCContainer.Container.Resolve<IRecargaServices>();
				_pagamentoServices = Application.IoC.IoCContainer.Container.Resolve<IPagamentoServices>();
				_keyboardHelper = Application.IoC.IoCContainer.Container.Resolve<IKeyboardHelper>();
				_taxaServices = Application.IoC.IoCContainer.Container.Resolve<ITaxaServices>();
			});

            Valor = valor;
            Taxas = taxas;
            ValorTaxa = valorTaxa;
            HaTaxas = haTaxas;
            Cartao = cartaoDTO;
            OperacaoTaxa = operacao;
            Descricao = Restricao;
            // Int32.Parse throws if idRestricao is null or not an integer, so construction fails
            // before the screen exists. For example, "12" gives 12.
            IdRestricao = System.Int32.Parse(idRestricao);
        }


        /// <summary>
        /// Returns at once while busy. Otherwise it loads the payment methods and computes
        /// ValorComTaxa. An AppException clears the busy state, shows its message and pops this
        /// page. Other exceptions propagate to the caller.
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

                // Must run after the constructor has set Valor, ValorTaxa and OperacaoTaxa,
                // because it reads all three.
                calcularValor(OperacaoTaxa);

                HideLoading();
                NotBusy();

                SetHasRecords();

            }
            catch (AppException e)
			{
                HideLoading();
                NotBusy();
                SetHasRecords();
                // The alert and the pop are queued on the UI thread. The pop is awaited after the
                // alert, so the page closes only once the user dismisses the message.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", e.Message, "OK");
					await NavigationService.PopAsync();
				});
            }
        }

        /// <summary>
        /// For example, with Valor 20 and ValorTaxa 3, operacao 0 gives 23, 1 gives 17, and any
        /// other value such as 5 falls to the default and gives 23.
        /// </summary>
        private void calcularValor (int operacao)
        {
            switch(operacao)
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

        private void CarregarFormasPagamento()
        {
			// The null-conditional chain yields null if any level is missing, and that case
			// becomes an empty collection.
			var formas = GlobalResources.Current.Usuario?.funcionalidade?.recarga?.formasPagamento;
			FormasPagamento = formas != null ? new ObservableCollection<FormasPagamentoDTO>(formas) : new ObservableCollection<FormasPagamentoDTO>();

            if (FormasPagamento.Count == 1)
            {
                FormaPagamento = FormasPagamento[0];
            }

            // FormasPagamento is never null at this point, so the result depends only on whether
            // the list has items.
            HaFormaPagamento = FormasPagamento != null && FormasPagamento.Count > 0;
        }

        /// <summary>
        /// Gathers every message into one string and throws DomainValidationException when any
        /// exist. It never returns false, so callers only ever see true or an exception.
        /// </summary>
        private bool ValidarFormulario()
        {
            StringBuilder sb = new StringBuilder();

            if (FormaPagamento == null)
            {
                sb.AppendLine("Selecione a forma de pagamento.");
            }

            if (sb.Length > 0)
            {
                throw new DomainValidationException(sb.ToString());
            }

            return true;
        }

        ICommand _comprarCommand;
        /// <summary>
        /// Created on first access and cached, so the view always binds to the same command
        /// instance.
        /// </summary>
        public ICommand ComprarCommand =>
            _comprarCommand ?? (_comprarCommand = new Command(async () => await ExecuteComprarCommand()));

        /// <summary>
        /// Virtual entry point for the purchase. It skips the call while busy, validates, requests
        /// the order, and shows a generic error only when no order came back and no alert was
        /// already shown.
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
                    _pedido = await SolicitarPedido();
                    
					// A null result with _alertaExibido still false is the fall-through at the end
					// of SolicitarPedido, where the service gave neither a known error nor an
					// order id.
					if (_pedido == null && !_alertaExibido)
					{
						DisplayErrorAlert ("Atenção!", "Não foi possível criar o pedido. Tente novamente.");							
					}


                }

                // Runs right after SolicitarPedido returns. The payment screen navigation is only
                // queued by then, so busy state clears before that screen appears.
                HideLoading();
                NotBusy();
            }
            catch (AppException e)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", e.Message, "OK");
                });
            }
        }

        /// <summary>
        /// Parses the card owner's id and the logged-in user's id, then sends the block request
        /// with amounts, fee operation and payment method id. A recognised error shows an alert and
        /// returns null. A positive order id starts payment and returns a success DTO.
        /// </summary>
        private async Task<SalvarPedidoDTO> SolicitarPedido()
        {
            try
            {
                _alertaExibido = false;
                // int.Parse throws if UsuarioId is not numeric. The exception reaches
                // ExecuteComprarCommand, which catches only AppException.
                int UsuarioId = int.Parse(Cartao.UsuarioId);

                SolicitarBloqueioCartaoDTO resultado = await _recargaServices.SolicitarBloqueioCartao(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, UsuarioId, int.Parse(GlobalResources.Current.Usuario.usuarioId), Cartao.CartaoId, IdRestricao, Descricao, Valor, ValorTaxa, OperacaoTaxa, FormaPagamento.id);

                // An existing order is reported as a colon-separated message in which index 2 is
                // the protocol and index 4 the status. For example, "a:b:123:c:Aguardando
                // Pagamento" gives protocol "123" and status "Aguardando Pagamento". A message
                // with fewer than five parts throws IndexOutOfRangeException.
                if (resultado.codigo == 400 && resultado.mensagem.Contains("existe um pedido"))
                {
                    _alertaExibido = true;
                    String[] msg = resultado.mensagem.Split(':');
                    String protocolo = msg[2];
                    String statusPedido = msg[4];
                    // When there is something to charge, the status decides the route: "Aguardando
                    // Pagamento" opens the user's order list, and every other status returns to
                    // the main page. When nothing is charged, the user always returns to the main
                    // page.
                    if ((Valor > 0) || HaTaxas)
                    {
                        if(statusPedido.Equals("Aguardando Atendimento"))
                        {
                            //exibir janela que ja existe um pedido feito com o número do protocolo
                            await DisplayAlertAsync("Atenção!", "Já existe um pedido de bloqueio de cartão em análise. Em caso de dúvidas entre em contato pelo formulário fale conosco no menu cadastre-se. N° pedido " + protocolo);
                            // SetMainPage replaces the navigation root, so this screen cannot be
                            // reached with Back afterwards.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                            });
                        } else if(statusPedido.Equals("Aguardando Pagamento"))
                        {
                            //exibir janela que ja existe um pedido aguardando pagamento
                            await DisplayAlertAsync("Atenção!", "Já existe um pedido aguardando pagamento.");
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // Pushes the order list on top of the current stack, unlike the
                                // other branches, which reset the root.
                                await NavigationService.PushAsync(new PedidosUsuarioViewModel());
                            });
                        }
                        else
                        {
                            //exibir janela que ja existe um pedido feito com o número do protocolo
                            await DisplayAlertAsync("Atenção!", "Já existe um pedido de bloqueio de cartão em análise. Em caso de dúvidas entre em contato pelo formulário fale conosco no menu cadastre-se. N° pedido " + protocolo);
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                            });
                        }
                    } else
                    {
                        //exibir janela que ja existe um pedido feito com o número do protocolo
                        await DisplayAlertAsync("Atenção!", "Já existe um pedido de bloqueio de cartão em análise. Em caso de dúvidas entre em contato pelo formulário fale conosco no menu cadastre-se. N° pedido " + protocolo, "OK");
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));

                        });
                    }
                    
                }
                else if (resultado.codigo == 500)
                {
                    // Shows the server's message as-is. The method then returns null with the flag
                    // set, so the caller adds nothing.
                    _alertaExibido = true;
                    await DisplayAlertAsync("Atenção!", resultado.mensagem, "OK");

                }
                else if (Convert.ToUInt64(resultado.pedidoId) > 0)
                {
                    IdPedido = resultado.pedidoId;
                    // Only queues navigation to the payment screen and returns at once, so the
                    // success DTO is produced before any payment happens.
                    processarPagamento(IdPedido);
                    return new SalvarPedidoDTO()
                    {
                        Mensagem = "Pedido realizado com sucesso",
                        PedidoId = IdPedido
                    };
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void processarPagamento (string pedidoId)

        {
            var pedId = pedidoId;
            // Credit and debit share the card screen, which also receives the payment integrator
            // id. PIX uses its own screen. Any other method only shows an "unavailable" alert,
            // with the order already created.
            if (FormaPagamento.id == FormaPagamentoEnum.CartaoCredito.Codigo || FormaPagamento.id == FormaPagamentoEnum.CartaoDebito.Codigo)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    var cartaoViewModel = new CartaoCreditoViewModel (TipoPedidoEnum.BloquearViaCartao, IntegradorPagamentoEnum.GetEnum (FormaPagamento.integrador.id), FormaPagamentoEnum.GetEnum (FormaPagamento.id), pedId, "", ValorComTaxa, true, false, false);
                    // Handlers are attached before the push so that results raised by the payment
                    // screen come back to this view model.
                    cartaoViewModel.OnPagamentoAprovado += OnPagamentoAprovado;
                    cartaoViewModel.OnPagamentoNaoAprovado += OnPagamentoNaoAprovado;
                    await NavigationService.PushAsync(cartaoViewModel);
                });
            }
            else if (FormaPagamento.id == FormaPagamentoEnum.PIX.Codigo)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    var pixViewmodel = new PixViewModel (TipoPedidoEnum.BloquearViaCartao, FormaPagamentoEnum.GetEnum (FormaPagamento.id), pedId, "", ValorComTaxa, true, false, false);
                    pixViewmodel.OnPagamentoAprovado += OnPagamentoAprovado;
                    pixViewmodel.OnPagamentoNaoAprovado += OnPagamentoNaoAprovado;
                    await NavigationService.PushAsync(pixViewmodel);
                });
            }
            else {
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlertAsync("Atenção!", "Pagamento por " + FormaPagamento.descricao + " ainda não está disponível.", "OK");
                });

            }
        }

        /// <summary>
        /// Shows the success message with the stored IdPedido, then makes the main page the new
        /// root. Nothing awaits this async void handler, so exceptions are caught here and written
        /// to the console.
        /// </summary>
        private async void OnPagamentoAprovado(object sender, EventArgs e)
        {
            try
            {
                await Task.Delay (500);

                ShowLoading("Confirmando o pagamento do pedido...");
                DisplaySuccessAlert ("Sucesso!", "Pagamento concluído. A sua solicitação está em processamento. Em caso de dúvidas entre em contato pelo formulário fale conosco no menu cadastre-se. N° pedido: " + IdPedido);
				HideLoading ();


                Device.BeginInvokeOnMainThread(async () => {
                    NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                });

            }
            catch (Exception ex)
            {
                Console.WriteLine (ex);
                HideLoading ();
            }
        }

        /// <summary>
        /// Shows an error and does not navigate, so the user stays where the payment screen left
        /// them.
        /// </summary>
        private void OnPagamentoNaoAprovado(object sender, EventArgs e)
        {
            DisplayErrorAlert ("Atenção!", "Não foi possível confirmar o pagamento, verifique os dados e tente novamente.");

        }
    }
}
