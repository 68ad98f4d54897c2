/*
 * Drives a screen for buying a scheduled-time trip for a vehicle. The constructor receives the
 * trip date, trip, route leg and vacancy count, and resolves its services. Inicializar loads the
 * vehicle brands. Choosing a brand loads its models, and choosing a model sets the passenger
 * limit. ConfirmarCommand validates the form, then builds the vehicle, loads the product, fetches
 * the vehicle and passenger fares, and computes the cart, all stored in properties. ComprarCommand
 * hands those stored values to the summary view model, so it expects a successful confirm to have
 * run first.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Business.Utils;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    public class ComprarHoraMarcadaVeiculoViewModel : NavigationViewModel
    {
        #region Propriedades

        /// <summary>
        /// Resolved from the IoC container in the constructor; the loaders and fare lookups use the
        /// registry service, and only CarregarCarrinhoCompras uses the ticket service.
        /// </summary>
        protected ITicketServices _ticketServices;
        protected ICadastrosOperacionaisService _cadastrosOperacionaisService;

        private DateTime _dataHoraViagem;
        public DateTime DataHoraViagem
        {
            get { return _dataHoraViagem; }
            set
            {
                // Every setter in this region returns early when the value is unchanged, so
                // OnPropertyChanged is raised only on a real change.
                if (System.Collections.Generic.EqualityComparer<System.DateTime>.Default.Equals(_dataHoraViagem, value))
                {
                    return;
                }

                _dataHoraViagem = value;
                OnPropertyChanged();
            }
        }
        
        private LinhaTarifaDTO _trecho;
        public LinhaTarifaDTO Trecho
        {
            get { return _trecho; }
            set
            {
                // object.Equals compares by reference unless the DTO type overrides Equals, so
                // assigning a different but equal-looking instance still raises a notification by
                // default.
                if (object.Equals(_trecho, value))
                {
                    return;
                }

                _trecho = value;
                OnPropertyChanged();
            }
        }

        private int _vagas;
        public int Vagas
        {
            get { return _vagas; }
            set
            {
                if (_vagas == value)
                {
                    return;
                }

                _vagas = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled by CarregarMarcas during Inicializar; Marca is the user's pick from this list and
        /// is required by CarregarModelos and ValidarFormulario.
        /// </summary>
        private ObservableCollection<MarcaVeiculoDTO> _marcas;
        public ObservableCollection<MarcaVeiculoDTO> Marcas
        {
            get { return _marcas; }
            set
            {
                if (object.Equals(_marcas, value))
                {
                    return;
                }

                _marcas = value;
                OnPropertyChanged();
            }
        }

        private MarcaVeiculoDTO _marca;
        public MarcaVeiculoDTO Marca
        {
            get { return _marca; }
            set
            {
                if (object.Equals(_marca, value))
                {
                    return;
                }

                _marca = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaced with a new collection each time MarcaVeiculoCommand loads models for the
        /// current Marca.
        /// </summary>
        private ObservableCollection<ModeloVeiculoDTO> _modelos;
        public ObservableCollection<ModeloVeiculoDTO> Modelos
        {
            get { return _modelos; }
            set
            {
                if (object.Equals(_modelos, value))
                {
                    return;
                }

                _modelos = value;
                OnPropertyChanged();
            }
        }

        private ModeloVeiculoDTO _modelo;
        public ModeloVeiculoDTO Modelo
        {
            get { return _modelo; }
            set
            {
                if (object.Equals(_modelo, value))
                {
                    return;
                }

                _modelo = value;
                OnPropertyChanged();
            }
        }

        private ViagemDTO _viagem;

        public ViagemDTO Viagem
        {
            get { return _viagem; }
            set
            {
                if (object.Equals(_viagem, value))
                {
                    return;
                }

                _viagem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built by CarregarVeiculo during confirm from Placa and Modelo.id, then passed on to the
        /// summary screen.
        /// </summary>
        private VeiculoPlacaDTO _veiculo;
        public VeiculoPlacaDTO Veiculo
        {
            get { return _veiculo; }
            set
            {
                if (object.Equals(_veiculo, value))
                {
                    return;
                }

                _veiculo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the first fare returned for the model's vehicle-group card type; FirstOrDefault
        /// leaves it null when the service returns an empty list.
        /// </summary>
        private TarifaBarcasDTO _tarifaVeiculo;
        public TarifaBarcasDTO TarifaVeiculo
        {
            get { return _tarifaVeiculo; }
            set
            {
                if (object.Equals(_tarifaVeiculo, value))
                {
                    return;
                }

                _tarifaVeiculo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the first fare returned for the scheduled-time passenger card type; null when the
        /// lookup returns no fares.
        /// </summary>
        private TarifaBarcasDTO _tarifaPassageiro;
        public TarifaBarcasDTO TarifaPassageiro
        {
            get { return _tarifaPassageiro; }
            set
            {
                if (object.Equals(_tarifaPassageiro, value))
                {
                    return;
                }

                _tarifaPassageiro = value;
                OnPropertyChanged();
            }
        }

        private ProdutoBarcasDTO _produtoBarcas;
        public ProdutoBarcasDTO ProdutoBarcas
        {
            get { return _produtoBarcas; }
            set
            {
                if (object.Equals(_produtoBarcas, value))
                {
                    return;
                }

                _produtoBarcas = value;
                OnPropertyChanged();
            }
        }

        private string _tituloPassageiros;
        public string TituloPassageiros
        {
            get { return _tituloPassageiros; }
            set
            {
                if (string.Equals(_tituloPassageiros, value, StringComparison.Ordinal))
                {
                    return;
                }

                _tituloPassageiros = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Copied from the selected model's vehicle group. It stays 0 until ModeloVeiculoCommand
        /// runs, so ValidarFormulario rejects any positive Passageiros before then.
        /// </summary>
        private int _limitePassageiros;
        public int LimitePassageiros
        {
            get { return _limitePassageiros; }
            set
            {
                if (_limitePassageiros == value)
                {
                    return;
                }

                _limitePassageiros = value;
                OnPropertyChanged();
            }
        }

        private int _passageiros;
        public int Passageiros
        {
            get { return _passageiros; }
            set
            {
                if (_passageiros == value)
                {
                    return;
                }

                _passageiros = value;
                OnPropertyChanged();
            }
        }

        private string _placa;
        public string Placa
        {
            get { return _placa; }
            set
            {
                if (string.Equals(_placa, value, StringComparison.Ordinal))
                {
                    return;
                }

                _placa = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reset to empty by ValidarFormulario once the brand, model and passenger checks pass.
        /// </summary>
        private string _placaError;
        public string PlacaError
        {
            get { return _placaError; }
            set
            {
                if (string.Equals(_placaError, value, StringComparison.Ordinal))
                {
                    return;
                }

                _placaError = value;
                OnPropertyChanged();
            }
        }

        private CarrinhoCompraBarcasDTO _carrinhoCompra;
        public CarrinhoCompraBarcasDTO CarrinhoCompra
        {
            get { return _carrinhoCompra; }
            set
            {
                if (object.Equals(_carrinhoCompra, value))
                {
                    return;
                }

                _carrinhoCompra = value;
                OnPropertyChanged();
            }
        }

        private string _tituloBotaoConfirmar;
        public string TituloBotaoConfirmar
        {

            get { return _tituloBotaoConfirmar; }
            set
            {
                if (string.Equals(_tituloBotaoConfirmar, value, StringComparison.Ordinal))
                {
                    return;
                }

                _tituloBotaoConfirmar = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Becomes true after the first successful confirm; from then on ConfirmarCommand asks
        /// before recalculating.
        /// </summary>
        private bool _selecaoCompleta;
        public bool SelecaoCompleta
        {

            get { return _selecaoCompleta; }
            set     
            {
                if (_selecaoCompleta == value)
                {
                    return;
                }

                _selecaoCompleta = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to true when a brand is confirmed, before its models finish loading; nothing here
        /// sets it back to false.
        /// </summary>
        private bool _camposVeiculoHabilitados;
        public bool CamposVeiculoHabilitados
        {
            get { return _camposVeiculoHabilitados; }
            set
            {
                if (_camposVeiculoHabilitados == value)
                {
                    return;
                }
                _camposVeiculoHabilitados = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Sets the page state first, then resolves the services; all commands depend on those
        /// services.
        /// </summary>
        public ComprarHoraMarcadaVeiculoViewModel(DateTime dataHoraViagem, ViagemDTO viagem, LinhaTarifaDTO trecho, int vagas)
        {
            Title = "Hora Marcada Veículo";

            DataHoraViagem = dataHoraViagem;
            Viagem = viagem;
            Trecho = trecho;
            Vagas = vagas;
            TituloBotaoConfirmar = "Confirmar";

            // Resolution runs on a thread-pool task and Wait blocks the caller until it finishes,
            // so all three services are set when the constructor returns; any resolve failure
            // surfaces from Wait wrapped in an AggregateException.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _ticketServices = IoCContainer.Container.Resolve<ITicketServices>();
                _cadastrosOperacionaisService = IoCContainer.Container.Resolve<ICadastrosOperacionaisService>();
            }).Wait();
        }

        #region Métodos

        /// <summary>
        /// Returns at once if a previous operation is still busy. Only AppException is handled
        /// here; any other exception reaches the caller after the finally block clears the loading
        /// state.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                await CarregarMarcas();

                HideLoading();
                NotBusy();

                SetHasRecords();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                // The alert and the pop back are posted to the main thread and not awaited, so
                // Inicializar returns before the user dismisses the message.
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await NavigationService.PopAsync();
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        /// <summary>
        /// Rethrows the same exception object, so an AppException from the service still reaches
        /// Inicializar's handler.
        /// </summary>
        private async Task CarregarMarcas()
        {
            try
            {
                var marcas = await _cadastrosOperacionaisService.ObterMarcasVeiculos(GlobalResources.Current.ParametrosCas);
                Marcas = new ObservableCollection<MarcaVeiculoDTO>(marcas);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Fetches the models of the currently selected Marca; callers check that Marca is not null
        /// first.
        /// </summary>
        private async Task CarregarModelos()
        {
            try
            {
                var modelos = await _cadastrosOperacionaisService.ObterModelosVeiculo(GlobalResources.Current.ParametrosCas, Marca);
                Modelos = new ObservableCollection<ModeloVeiculoDTO>(modelos);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Reads Modelo.id, so it needs a selected model; ConfirmarCommand runs ValidarFormulario
        /// first, which guarantees this. Placa is stored as typed, hyphen included.
        /// </summary>
        private void CarregarVeiculo()
        {
            try
            {
                Veiculo = new VeiculoPlacaDTO
                {
                    Veiculo = new VeiculoDTO()
                    {
                        Plate = Placa,
                        ModelId = Modelo.id
                    }
                };
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Looks up the product by the fixed HoraMarcadaVeiculo enum value, independent of any
        /// selection on the screen.
        /// </summary>
        private async Task CarregarProduto()
        {
            try
            {
                ProdutoBarcas = await _cadastrosOperacionaisService.ObterProduto(GlobalResources.Current.ParametrosCas, ProdutoBarcasEnum.HoraMarcadaVeiculo);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Makes two fare lookups for the same line and travel date. The vehicle fare uses the card
        /// type of the model's vehicle group. The passenger fare uses tipoCartaoHoraMarcadaId from
        /// the first ParametrosBarcas entry. Only the first fare of each result is kept.
        /// </summary>
        private async Task CalcularTarifas()
        {
            try
            {
                var tarifasVeiculo = await _cadastrosOperacionaisService.ObterTarifasBarcas(GlobalResources.Current.ParametrosCas, Trecho.line.id, Modelo.grupoVeiculo.tipoCartao.id, DataHoraViagem);
                TarifaVeiculo = tarifasVeiculo.FirstOrDefault();

                var tarifasPassageiro = await _cadastrosOperacionaisService.ObterTarifasBarcas(GlobalResources.Current.ParametrosCas, Trecho.line.id, GlobalResources.Current.ParametrosBarcas.FirstOrDefault().tipoCartaoHoraMarcadaId, DataHoraViagem);
                TarifaPassageiro = tarifasPassageiro.FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Reads ProdutoBarcas and both fares, so it must run after CarregarProduto and
        /// CalcularTarifas; the ticket service does the calculation synchronously.
        /// </summary>
        private void CarregarCarrinhoCompras()
        {
            try
            {
                CarrinhoCompra = _ticketServices.CalcularCarrinhoComprasHoraMarcada(Modelo, Marca, Passageiros, TarifaVeiculo, TarifaPassageiro, ProdutoBarcas);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Throws a DomainValidationException with a user message at the first rule that fails:
        /// brand, model, passenger limit, plate present, plate format. It never returns false, so
        /// callers see failure only as an exception.
        /// </summary>
        private bool ValidarFormulario()
        {
            if (Marca == null)
                throw new DomainValidationException("Selecione a marca do veículo");

            if (Modelo == null)
                throw new DomainValidationException("Selecione o modelo do veículo");

            // Example: a model whose group allows 4 passengers, with Passageiros = 5, fails here
            // with "A quantidade máxima de passageiros é de 4".
            if (Passageiros > LimitePassageiros)
                throw new DomainValidationException(string.Format("A quantidade máxima de passageiros é de {0}", LimitePassageiros));

            PlacaError = string.Empty;
            // A null, empty or whitespace-only plate fails here.
            if (string.IsNullOrEmpty(Placa) || string.IsNullOrWhiteSpace(Placa))
                throw new DomainValidationException("Informe a placa do veículo");

            // Hyphens are removed only for this check; "ABC-1234" is validated as "ABC1234", while
            // Placa keeps its hyphen.
            if (!ValidationUtils.PlacaVeiculoValida(Placa.Replace("-", "")))
                throw new DomainValidationException("Informe uma placa válida");

            return true;
        }

        #endregion
        #region Commands

        ICommand _marcaVeiculoCommand;
        /// <summary>
        /// Each command is created on first access and cached, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand MarcaVeiculoCommand => _marcaVeiculoCommand ?? (_marcaVeiculoCommand = new Command(async () => await ExecuteMarcaVeiculoCommand()));

        public async virtual Task ExecuteMarcaVeiculoCommand()
        {
            if (IsBusy)
                return;

            try
            {
                // A missing brand only shows an alert; the finally block still clears the loading
                // and busy state.
                if(Marca == null)
                {
                    Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção", "Selecione a marca do veículo"));
                    return;
                }

                ShowLoading("Carregando...");
                Busy();

                // Enabled before CarregarModelos, so the vehicle fields stay enabled even if
                // loading the models throws.
                CamposVeiculoHabilitados = true;

                await CarregarModelos();

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        ICommand _modeloVeiculoCommand;
        public ICommand ModeloVeiculoCommand => _modeloVeiculoCommand ?? (_modeloVeiculoCommand = new Command(async () => await ExecuteModeloVeiculoCommand()));

        public async virtual Task ExecuteModeloVeiculoCommand()
        {
            if (IsBusy)
                return;

            try
            {
                // A missing model shows an alert and leaves LimitePassageiros unchanged.
                if (Modelo == null)
                {
                    Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção", "Selecione o modelo do veículo"));
                    return;
                }

                ShowLoading("Carregando...");
                Busy();

                // Example: a model whose group has quantidadePassageiros = 4 sets the limit to 4,
                // which ValidarFormulario later enforces.
                LimitePassageiros = Modelo.grupoVeiculo.quantidadePassageiros;

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        ICommand _placaVeiculoCommand;
        public ICommand PlacaVeiculoCommand => _placaVeiculoCommand ?? (_placaVeiculoCommand = new Command(async () => await ExecutePlacaVeiculoCommand()));

        public async virtual Task ExecutePlacaVeiculoCommand()
        {
            if (IsBusy)
                return;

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
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        ICommand _confirmarCommand;
        public ICommand ConfirmarCommand => _confirmarCommand ?? (_confirmarCommand = new Command(async () => await ExecuteConfirmarCommand()));

        public async virtual Task ExecuteConfirmarCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                if (ValidarFormulario())
                {
                    // On a repeat confirm the user must agree to recalculate; answering no
                    // returns, and the finally block clears the busy state with every earlier
                    // result kept.
                    if (SelecaoCompleta)
                    {
                        if (!await DisplayQuestionAsync("Atenção!", "As informações da compra serão atualizadas, continuar?"))
                            return;
                    }
                    // Order matters: the cart calculation reads the product and both fares loaded
                    // by the two preceding awaits.
                    CarregarVeiculo();
                    await CarregarProduto();
                    await CalcularTarifas();
                    CarregarCarrinhoCompras();

                    // Set only after every step succeeds, so a failed step leaves the flag and
                    // button title as they were.
                    SelecaoCompleta = true;
                    TituloBotaoConfirmar = "Atualizar Informações"; 
                }

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        ICommand _comprarCommand;
        public ICommand ComprarCommand => _comprarCommand ?? (_comprarCommand = new Command(async () => await ExecuteComprarCommand()));

        public async virtual Task ExecuteComprarCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // Navigation is posted to the main thread and not awaited, so busy and loading are
                // cleared before the push finishes. Exceptions raised inside this lambda are not
                // caught by the catch below.
                Device.BeginInvokeOnMainThread(async () => {
                    ResumoHoraMarcadaVeiculoViewModel vm = new ResumoHoraMarcadaVeiculoViewModel();
                    // Passes the values stored by the last successful confirm; if no confirm has
                    // run, Veiculo, the fares and CarrinhoCompra are still unset.
                    vm.ParametrizarCompra(DataHoraViagem, Viagem, Veiculo, Trecho, TarifaVeiculo, TarifaPassageiro, CarrinhoCompra);
                    await NavigationService.PushAsync(vm);
                });

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        #endregion
    }
}
