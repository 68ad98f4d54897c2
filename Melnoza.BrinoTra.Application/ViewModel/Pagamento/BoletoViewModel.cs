/*
 * A view model for a screen that generates a boleto payment. It collects the payer's name, CPF and
 * address, validates them, then asks the payment service for a boleto through one of two
 * integrator paths. The constructor resolves the services from the IoC container and stores the
 * order data, which is passed in once and not changed later in this class. Inicializar fills the
 * state and address-type pickers. PagarCommand runs ExecutePagarCommand, which validates the form,
 * calls GerarBoleto and reports the result through OnBoletoGerado or OnBoletoNaoGerado. Both entry
 * points share the IsBusy guard, so neither can start while the other is running.
 */
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Business.Utils;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Melnoza.BrinoTra.Application.Resources;
using Plugin.Clipboard;
using Messier16.Forms.Controls;

namespace Melnoza.BrinoTra.Application.ViewModel.Pagamento
{
    public class BoletoViewModel : NavigationViewModel
    {
        #region Propriedades

        /// <summary>
        /// Resolved in the constructor before any other member runs; GerarBoleto calls it for both
        /// integrator paths.
        /// </summary>
        private IPagamentoServices _pagamentoServices;
        private IRecargaServices _recargaServices;
        private IAdyenService _adyenService;
        /// <summary>
        /// Chosen at construction and compared by Codigo in GerarBoleto to pick the service call;
        /// it also sets IsStone.
        /// </summary>
        private readonly IntegradorPagamentoEnum _integradorPagamento;

        /// <summary>
        /// Each input property has a matching Erro property. ValidarFormulario fills the Erro
        /// property with a message, and the view can bind to it to show the message beside the
        /// field.
        /// </summary>
        private string _nome;
        public string Nome
        {
            get { return _nome; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_nome, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _nome = value;
                OnPropertyChanged(nameof(Nome));
            }
        }

        /// <summary>
        /// An empty or null value means the field passed validation; ValidarFormulario clears it to
        /// string.Empty before each check.
        /// </summary>
        private string _nomeErro;
        public string NomeErro
        {
            get { return _nomeErro; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_nomeErro, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _nomeErro = value;
                OnPropertyChanged(nameof(NomeErro));
            }
        }

        private string _sobrenome;
        public string Sobrenome
        {
            get { return _sobrenome; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_sobrenome, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _sobrenome = value;
                OnPropertyChanged(nameof(Sobrenome));
            }
        }

        private string _sobrenomeErro;
        public string SobrenomeErro
        {
            get { return _sobrenomeErro; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_sobrenomeErro, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _sobrenomeErro = value;
                OnPropertyChanged(nameof(SobrenomeErro));
            }
        }

        /// <summary>
        /// Must be non-blank and pass BRDocumentsUtils.IsCPFValid before a boleto is requested.
        /// </summary>
        private string _cpf;
        public string CPF
        {
            get { return _cpf; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_cpf, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _cpf = value;
                OnPropertyChanged(nameof(CPF));
            }
        }

        private string _cpfErro;
        public string CPFErro
        {
            get { return _cpfErro; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_cpfErro, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _cpfErro = value;
                OnPropertyChanged(nameof(CPFErro));
            }
        }

        private string _rua;
        public string Rua
        {
            get { return _rua; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_rua, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _rua = value;
                OnPropertyChanged(nameof(Rua));
            }
        }

        private string _ruaErro;
        public string RuaErro
        {
            get { return _ruaErro; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_ruaErro, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _ruaErro = value;
                OnPropertyChanged(nameof(RuaErro));
            }
        }

        private string _numero;
        public string Numero
        {
            get { return _numero; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_numero, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _numero = value;
                OnPropertyChanged(nameof(Numero));
            }
        }

        private string _numeroErro;
        public string NumeroErro
        {
            get { return _numeroErro; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_numeroErro, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _numeroErro = value;
                OnPropertyChanged(nameof(NumeroErro));
            }
        }

        private string _cidade;
        public string Cidade
        {
            get { return _cidade; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_cidade, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _cidade = value;
                OnPropertyChanged(nameof(Cidade));
            }
        }

        private string _cidadeErro;
        public string CidadeErro
        {
            get { return _cidadeErro; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_cidadeErro, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _cidadeErro = value;
                OnPropertyChanged(nameof(CidadeErro));
            }
        }

        /// <summary>
        /// Only checked for being non-blank; no format check is made here before it is sent to the
        /// service.
        /// </summary>
        private string _cep;
        public string CEP
        {
            get { return _cep; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_cep, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _cep = value;
                OnPropertyChanged(nameof(CEP));
            }
        }

        private string _cepErro;
        public string CEPErro
        {
            get { return _cepErro; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_cepErro, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _cepErro = value;
                OnPropertyChanged(nameof(CEPErro));
            }
        }

        /// <summary>
        /// Complemento is never validated and is sent only on the Stone path.
        /// </summary>
        private string _complemento;
        public string Complemento
        {
            get { return _complemento; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_complemento, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _complemento = value;
                OnPropertyChanged(nameof(Complemento));
            }
        }

        private string _complementoErro;
        public string ComplementoErro
        {
            get { return _complementoErro; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_complementoErro, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _complementoErro = value;
                OnPropertyChanged(nameof(ComplementoErro));
            }
        }

        /// <summary>
        /// Required only when IsStone is true; the Adyen path does not send it.
        /// </summary>
        private string _bairro;
        public string Bairro
        {
            get { return _bairro; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_bairro, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _bairro = value;
                OnPropertyChanged(nameof(Bairro));
            }
        }

        private string _bairroErro;
        public string BairroErro
        {
            get { return _bairroErro; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_bairroErro, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _bairroErro = value;
                OnPropertyChanged(nameof(BairroErro));
            }
        }

        /// <summary>
        /// Equals on an ObservableCollection compares references, so assigning any new collection
        /// raises PropertyChanged even when its items are the same.
        /// </summary>
        private ObservableCollection<TipoEnderecoEnum> _tiposEnderecos;
        public ObservableCollection<TipoEnderecoEnum> TiposEnderecos
        {
            get { return _tiposEnderecos; }
            set
            {
                if (Equals(_tiposEnderecos, value))
                    return;

                _tiposEnderecos = value;
                OnPropertyChanged(nameof(TiposEnderecos));
            }
        }

        /// <summary>
        /// Checked with "is null" in validation, so an unselected value blocks the Stone path; the
        /// Adyen call does not use it.
        /// </summary>
        private TipoEnderecoEnum _tipoEndereco;
        public TipoEnderecoEnum TipoEndereco
        {
            get { return _tipoEndereco; }
            set
            {
                if (Equals(_tipoEndereco, value))
                    return;

                _tipoEndereco = value;
                OnPropertyChanged(nameof(TipoEndereco));
            }
        }

        private string _tipoEnderecoErro;
        public string TipoEnderecoErro
        {
            get { return _tipoEnderecoErro; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_tipoEnderecoErro, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _tipoEnderecoErro = value;
                OnPropertyChanged(nameof(TipoEnderecoErro));
            }
        }

        /// <summary>
        /// Filled by CarregarEstados during Inicializar; it stays null until then.
        /// </summary>
        private ObservableCollection<UFEnum> _estados;
        public ObservableCollection<UFEnum> Estados
        {
            get { return _estados; }
            set
            {
                if (Equals(_estados, value))
                    return;

                _estados = value;
                OnPropertyChanged(nameof(Estados));
            }
        }

        /// <summary>
        /// Stays null until the user picks a state, which makes ValidarFormulario set EstadoErro on
        /// both paths.
        /// </summary>
        private UFEnum _estado;
        public UFEnum Estado
        {
            get { return _estado; }
            set
            {
                if (Equals(_estado, value))
                    return;

                _estado = value;
                OnPropertyChanged(nameof(Estado));
            }
        }

        private string _estadoErro;
        public string EstadoErro
        {
            get { return _estadoErro; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_estadoErro, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _estadoErro = value;
                OnPropertyChanged(nameof(EstadoErro));
            }
        }

        /// <summary>
        /// The amount sent to the payment service. Exact double equality is enough here, because
        /// the value is only assigned from the constructor argument.
        /// </summary>
        private double _valor;
        public double Valor
        {
            get { return _valor; }
            set
            {
                if (_valor == value)
                    return;

                _valor = value;
                OnPropertyChanged(nameof(Valor));
            }
        }

        /// <summary>
        /// In this class it is used only to build the button text; the service receives Valor, not
        /// this amount.
        /// </summary>
        private double _valorComTaxa;
        public double ValorComTaxa
        {
            get { return _valorComTaxa; }
            set
            {
                if (_valorComTaxa == value)
                    return;

                _valorComTaxa = value;
                OnPropertyChanged(nameof(ValorComTaxa));
            }
        }

        /// <summary>
        /// Set once in the constructor from ValorComTaxa, so later changes to ValorComTaxa do not
        /// update it.
        /// </summary>
        private string _botaoPagarTexto;
        public string BotaoPagarTexto
        {
            get { return _botaoPagarTexto; }
            set
            {
                // Don't fire an event if the text is the same.
                if (string.Equals(_botaoPagarTexto, value, StringComparison.Ordinal))
                    return;

                // Set the text field and fire an event.
                _botaoPagarTexto = value;
                OnPropertyChanged(nameof(BotaoPagarTexto));
            }
        }

        /// <summary>
        /// True only when the integrator's Codigo matches IntegradorPagamentoEnum.Stone. It turns
        /// on the extra Bairro and TipoEndereco checks.
        /// </summary>
        private bool _isStone;
        public bool IsStone
        {
            get { return _isStone; }
            set
            {
                if (_isStone == value)
                    return;

                _isStone = value;
                OnPropertyChanged(nameof(IsStone));
            }
        }

        /// <summary>
        /// The order data below is held in private properties set once in the constructor and read
        /// only by GerarBoleto. Their change notifications carry private names, so no public
        /// property binds to them.
        /// </summary>
        private string _pedidoIdField;
        private string _pedidoId
        {
            get { return _pedidoIdField; }
            set
            {
                if (string.Equals(_pedidoIdField, value, StringComparison.Ordinal))
                    return;

                _pedidoIdField = value;
                OnPropertyChanged(nameof(_pedidoId));
            }
        }

        private string _pedidoIdComplementoField;
        private string _pedidoIdComplemento
        {
            get { return _pedidoIdComplementoField; }
            set
            {
                if (string.Equals(_pedidoIdComplementoField, value, StringComparison.Ordinal))
                    return;

                _pedidoIdComplementoField = value;
                OnPropertyChanged(nameof(_pedidoIdComplemento));
            }
        }

        private int _idBancoField;
        private int _idBanco
        {
            get { return _idBancoField; }
            set
            {
                if (_idBancoField == value)
                    return;

                _idBancoField = value;
                OnPropertyChanged(nameof(_idBanco));
            }
        }

        private string _instrucaoPagamentoField;
        private string _instrucaoPagamento
        {
            get { return _instrucaoPagamentoField; }
            set
            {
                if (string.Equals(_instrucaoPagamentoField, value, StringComparison.Ordinal))
                    return;

                _instrucaoPagamentoField = value;
                OnPropertyChanged(nameof(_instrucaoPagamento));
            }
        }

        private int _qtdeDiasVencimentoField;
        private int _qtdeDiasVencimento
        {
            get { return _qtdeDiasVencimentoField; }
            set
            {
                if (_qtdeDiasVencimentoField == value)
                    return;

                _qtdeDiasVencimentoField = value;
                OnPropertyChanged(nameof(_qtdeDiasVencimento));
            }
        }

        /// <summary>
        /// Raised with the boleto's UrlBoleto when generation succeeds. Raised only if a handler is
        /// attached; without one the command just clears the loading state.
        /// </summary>
        public event EventHandler<string> OnBoletoGerado;
        /// <summary>
        /// Raised after the "could not generate" alert when the service returns null, including
        /// when the integrator matches neither known code.
        /// </summary>
        public event EventHandler OnBoletoNaoGerado;
        #endregion

        /// <summary>
        /// The arguments come from the caller that sets up this screen. Only the integrator, the
        /// amounts and the order data are kept; the payer fields start empty and are filled by the
        /// user.
        /// </summary>
        public BoletoViewModel(IntegradorPagamentoEnum integradorPagamento, string pedidoId, string pedidoIdComplemento, double valor, double valorComTaxa, int idBanco, string instrucaoPagamento, int qtdeDiasVencimento)
        {
            Title = "Boleto";

            // The container resolution runs on a thread-pool thread, and Wait blocks the
            // constructor until every service is set. The later lines, and the methods called
            // after construction, can therefore use the services. Any exception thrown while
            // resolving comes out of Wait wrapped in an AggregateException.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
                _adyenService = IoCContainer.Container.Resolve<IAdyenService>();
            }).Wait();

            _integradorPagamento = integradorPagamento;
            // Comparing by Codigo rather than by the enum instance means any instance carrying the
            // Stone code counts as Stone.
            IsStone = integradorPagamento.Codigo == IntegradorPagamentoEnum.Stone.Codigo;

            _idBanco = idBanco;
            _pedidoId = pedidoId;
            _pedidoIdComplemento = pedidoIdComplemento;
            _instrucaoPagamento = instrucaoPagamento;
            _qtdeDiasVencimento = qtdeDiasVencimento;

            // Assigned through the public setters, so PropertyChanged fires for both amounts
            // before the view binds.
            Valor = valor;
            ValorComTaxa = valorComTaxa;

            // The "C" format uses the current culture's currency; for example, 25.9 under pt-BR
            // gives "GERAR BOLETO R$ 25,90".
            BotaoPagarTexto = "GERAR BOLETO " + ValorComTaxa.ToString("C");
        }

        /// <summary>
        /// Must be awaited before the form is used, because the pickers have no items until it
        /// runs. If IsBusy is already set, it returns at once without loading anything.
        /// </summary>
        public async Task Inicializar()
        {

            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // Both loaders run synchronously between Busy and NotBusy, so the loading overlay
                // covers only this short fill.
                CarregarEstados();
                CarregarTiposEnderecos();

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => { await DisplayAlertAsync("Atenção!", ex.Message, "OK"); await NavigationService.PopAsync(); });
            }
        }

        /// <summary>
        /// Replaces the whole collection with exactly two entries, Comercial then Residencial,
        /// which sets the order shown in the picker.
        /// </summary>
        private void CarregarTiposEnderecos()
        {
            TiposEnderecos = new ObservableCollection<TipoEnderecoEnum>();

            TiposEnderecos.Add(TipoEnderecoEnum.Comercial);
            TiposEnderecos.Add(TipoEnderecoEnum.Residencial);
        }


        /// <summary>
        /// Builds a new collection from whatever UFEnum.ObterEstados returns, so the picker shows
        /// the states in that order.
        /// </summary>
        private void CarregarEstados()
        {
            var estados = UFEnum.ObterEstados();

            Estados = new ObservableCollection<UFEnum>(estados);
        }

        /// <summary>
        /// Checks every field without stopping at the first failure, so all errors appear at once.
        /// Each Erro property is cleared first, so a field fixed since the last attempt loses its
        /// old message. The IsNullOrWhiteSpace test alone would cover the IsNullOrEmpty test beside
        /// it. For example, a Nome of "  " fails, and a CPF of "123" passes the blank test and then
        /// fails IsCPFValid.
        /// </summary>
        private bool ValidarFormulario()
        {
            NomeErro = string.Empty;
            if (string.IsNullOrEmpty(Nome) || string.IsNullOrWhiteSpace(Nome))
                NomeErro = "Preencha o nome";

            SobrenomeErro = string.Empty;
            if (string.IsNullOrEmpty(Sobrenome) || string.IsNullOrWhiteSpace(Sobrenome))
                SobrenomeErro = "Preencha o sobrenome";

            CPFErro = string.Empty;
            if (string.IsNullOrEmpty(CPF) || string.IsNullOrWhiteSpace(CPF))
                CPFErro = "Preencha o CPF";
            else if (!BRDocumentsUtils.IsCPFValid(CPF))
                CPFErro = "CPF inválido";

            RuaErro = string.Empty;
            if (string.IsNullOrEmpty(Rua) || string.IsNullOrWhiteSpace(Rua))
                RuaErro = "Preencha a rua";

            NumeroErro = string.Empty;
            if (string.IsNullOrEmpty(Numero) || string.IsNullOrWhiteSpace(Numero))
                NumeroErro = "Preencha o número";

            CidadeErro = string.Empty;
            if (string.IsNullOrEmpty(Cidade) || string.IsNullOrWhiteSpace(Cidade))
                CidadeErro = "Preencha a cidade";

            CEPErro = string.Empty;
            if (string.IsNullOrEmpty(CEP) || string.IsNullOrWhiteSpace(CEP))
                CEPErro = "Preencha o CEP";

            EstadoErro = string.Empty;
            if (Estado is null)
                EstadoErro = "Preencha o estado";

            // When IsStone is false, BairroErro and TipoEnderecoErro are never set by this method.
            // They stay null unless set elsewhere, and so do not block the result below.
            if (IsStone)
            {
                BairroErro = string.Empty;
                if (string.IsNullOrEmpty(Bairro) || string.IsNullOrWhiteSpace(Bairro))
                    BairroErro = "Preencha o bairro";

                TipoEnderecoErro = string.Empty;
                if (TipoEndereco is null)
                    TipoEnderecoErro = "Preencha o tipo de endereço";
            }

            // Returns true only when every Erro property is null or empty. A message left in any
            // of them, including the Stone-only ones, makes the form invalid.
            return
                string.IsNullOrEmpty(NomeErro) && string.IsNullOrWhiteSpace(NomeErro) &&
                string.IsNullOrEmpty(SobrenomeErro) && string.IsNullOrWhiteSpace(SobrenomeErro) &&
                string.IsNullOrEmpty(CPFErro) && string.IsNullOrWhiteSpace(CPFErro) &&
                string.IsNullOrEmpty(RuaErro) && string.IsNullOrWhiteSpace(RuaErro) &&
                string.IsNullOrEmpty(NumeroErro) && string.IsNullOrWhiteSpace(NumeroErro) &&
                string.IsNullOrEmpty(CidadeErro) && string.IsNullOrWhiteSpace(CidadeErro) &&
                string.IsNullOrEmpty(CEPErro) && string.IsNullOrWhiteSpace(CEPErro) &&
                string.IsNullOrEmpty(EstadoErro) && string.IsNullOrWhiteSpace(EstadoErro) &&
                string.IsNullOrEmpty(TipoEnderecoErro) && string.IsNullOrWhiteSpace(TipoEnderecoErro) &&
                string.IsNullOrEmpty(BairroErro) && string.IsNullOrWhiteSpace(BairroErro);
        }

        private ICommand _pagarCommand;
        /// <summary>
        /// The command is created on first access and reused afterward. The async lambda is awaited
        /// inside Command, and its own IsBusy guard stops repeated taps while a request is in
        /// progress.
        /// </summary>
        public ICommand PagarCommand => _pagarCommand ?? (_pagarCommand = new Command(async () => await ExecutePagarCommand()));

        /// <summary>
        /// Flow: guard on IsBusy, show loading, validate, request the boleto, then raise one of the
        /// two events. Every path that returns or ends without an exception calls HideLoading and
        /// NotBusy exactly once.
        /// </summary>
        public virtual async Task ExecutePagarCommand()
        {

            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // A failed validation stops the flow before any service call; the field messages
                // are already set on the Erro properties.
                if (!ValidarFormulario())
                    throw new DomainValidationException("Alguns campos apresentaram alertas, faça a correção para continuar com a compra.");

                // A null result means no boleto was produced: the service returned none, or the
                // integrator matched neither known code.
                var autorizacaoPagamento = await GerarBoleto();

                // The alert is awaited first, so OnBoletoNaoGerado runs after the user dismisses
                // it. With no handler attached, control falls through to the shared cleanup below.
                if (autorizacaoPagamento is null)
                {
                    await DisplayAlertAsync("Atenção", "Não foi possível gerar o boleto.");

                    if (OnBoletoNaoGerado != null)
                    {
                        OnBoletoNaoGerado(this, EventArgs.Empty);

                        HideLoading();
                        NotBusy();
                        return;
                    }
                }
                else if (OnBoletoGerado != null)
                {
                    // Passes only the boleto URL to the handler; the rest of the
                    // AutorizacaoPagamentoDTO is not exposed by this view model.
                    OnBoletoGerado(this, autorizacaoPagamento.UrlBoleto);

                    HideLoading();
                    NotBusy();
                    return;
                }

                // Reached when the matching event has no handler, so the overlay is still cleared.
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

        /// <summary>
        /// Chooses the service call by the integrator's Codigo and returns its result. If neither
        /// code matches, no call is made and the result stays null. Both calls take the payment
        /// host from the current user's integration settings, the current Praca's
        /// RawDescriptografado value, and the fixed order type TipoPedidoEnum.RecargaCartao.
        /// </summary>
        private async Task<AutorizacaoPagamentoDTO> GerarBoleto()
        {
            AutorizacaoPagamentoDTO pagamento = null;

            // The Adyen call sends name, CPF, street, number, city, CEP and state, but not
            // TipoEndereco, Complemento or Bairro.
            if (_integradorPagamento.Codigo == IntegradorPagamentoEnum.Adyen.Codigo)
                pagamento = await _pagamentoServices.GerarBoletoAdyen(GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host, GlobalResources.Current.Praca.RawDescriptografado, TipoPedidoEnum.RecargaCartao, _pedidoId, _pedidoIdComplemento, Valor, Nome, Sobrenome, CPF, Rua, Numero, Cidade, CEP, Estado, _idBanco, _instrucaoPagamento, _qtdeDiasVencimento);
            else if (_integradorPagamento.Codigo == IntegradorPagamentoEnum.Stone.Codigo)
                pagamento = await _pagamentoServices.GerarBoletoStone(GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host, GlobalResources.Current.Praca.RawDescriptografado, TipoPedidoEnum.RecargaCartao, _pedidoId, _pedidoIdComplemento, Valor, Nome, Sobrenome, CPF, TipoEndereco, Rua, Numero, Complemento, Cidade, CEP, Estado, Bairro, _idBanco, _instrucaoPagamento, _qtdeDiasVencimento);

            return pagamento;
        }
    }
}
