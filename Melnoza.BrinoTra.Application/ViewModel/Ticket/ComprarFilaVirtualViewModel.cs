/*
 * Drives a vehicle purchase screen for a virtual queue: it holds the trip date, route text, chosen
 * brand, model, passenger count and plate as bindable properties, then builds a priced cart and
 * hands it to a summary page. The expected order is Inicializar to fill the brand and model pick
 * lists, then ExecuteConfirmarCommand to validate the choices and build CarrinhoCompra, then
 * ExecuteComprarCommand to navigate onward with that cart. Inicializar and both commands share the
 * base class IsBusy flag, so a call made while another is running returns at once. SelecaoCompleta
 * and the button caption record that a cart has been built, so later confirmations ask before
 * rebuilding it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    /// <summary>
    /// Every setter below returns early when the new value equals the stored one, so
    /// PropertyChanged is raised only on a real change; strings compare by value, while the
    /// ObservableCollection properties compare by reference, so assigning a new collection always
    /// notifies even with the same items.
    /// </summary>
    public class ComprarFilaVirtualViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        private DateTime _dataHoraViagem;
        public DateTime DataHoraViagem
        {
            get
            {
                return this._dataHoraViagem;
            }
            set
            {
                if (this._dataHoraViagem == value)
                    return;

                this._dataHoraViagem = value;
                this.OnPropertyChanged(nameof(this.DataHoraViagem));
            }
        }

        private string _trecho;
        public string Trecho
        {
            get
            {
                return this._trecho;
            }
            set
            {
                if (this._trecho == value)
                    return;

                this._trecho = value;
                this.OnPropertyChanged(nameof(this.Trecho));
            }
        }

        /// <summary>
        /// Filled by CarregarMarcas with a fixed list; the view binds its picker to this and writes
        /// the choice into Marca.
        /// </summary>
        private ObservableCollection<string> _marcas;
        public ObservableCollection<string> Marcas
        {
            get
            {
                return this._marcas;
            }
            set
            {
                if (this._marcas == value)
                    return;

                this._marcas = value;
                this.OnPropertyChanged(nameof(this.Marcas));
            }
        }

        private string _marca;
        public string Marca
        {
            get
            {
                return this._marca;
            }
            set
            {
                if (this._marca == value)
                    return;

                this._marca = value;
                this.OnPropertyChanged(nameof(this.Marca));
            }
        }

        private ObservableCollection<string> _modelos;
        public ObservableCollection<string> Modelos
        {
            get
            {
                return this._modelos;
            }
            set
            {
                if (this._modelos == value)
                    return;

                this._modelos = value;
                this.OnPropertyChanged(nameof(this.Modelos));
            }
        }

        private string _modelo;
        public string Modelo
        {
            get
            {
                return this._modelo;
            }
            set
            {
                if (this._modelo == value)
                    return;

                this._modelo = value;
                this.OnPropertyChanged(nameof(this.Modelo));
            }
        }

        private int _passageiros;
        public int Passageiros
        {
            get
            {
                return this._passageiros;
            }
            set
            {
                if (this._passageiros == value)
                    return;

                this._passageiros = value;
                this.OnPropertyChanged(nameof(this.Passageiros));
            }
        }

        private string _placa;
        public string Placa
        {
            get
            {
                return this._placa;
            }
            set
            {
                if (this._placa == value)
                    return;

                this._placa = value;
                this.OnPropertyChanged(nameof(this.Placa));
            }
        }

        /// <summary>
        /// Replaced as a whole by PreencherCarrinhoCompra on each confirmation and passed unchanged
        /// to the summary view model by ExecuteComprarCommand.
        /// </summary>
        private CarrinhoCompraBarcasDTO _carrinhoCompra;
        public CarrinhoCompraBarcasDTO CarrinhoCompra
        {
            get
            {
                return this._carrinhoCompra;
            }
            set
            {
                if (this._carrinhoCompra == value)
                    return;

                this._carrinhoCompra = value;
                this.OnPropertyChanged(nameof(this.CarrinhoCompra));
            }
        }

        private string _tituloBotaoConfirmar;
        public string TituloBotaoConfirmar
        {
            get
            {
                return this._tituloBotaoConfirmar;
            }
            set
            {
                if (this._tituloBotaoConfirmar == value)
                    return;

                this._tituloBotaoConfirmar = value;
                this.OnPropertyChanged(nameof(this.TituloBotaoConfirmar));
            }
        }

        /// <summary>
        /// Becomes true after the first successful confirmation and stays true, which switches
        /// later confirmations to ask the user before the cart is rebuilt.
        /// </summary>
        private bool _selecaoCompleta;
        public bool SelecaoCompleta
        {
            get
            {
                return this._selecaoCompleta;
            }
            set
            {
                if (this._selecaoCompleta == value)
                    return;

                this._selecaoCompleta = value;
                this.OnPropertyChanged(nameof(this.SelecaoCompleta));
            }
        }

        /// <summary>
        /// Sets the initial state; the trip date and route come from the caller and are only
        /// carried through to the summary page.
        /// </summary>
        public ComprarFilaVirtualViewModel(DateTime dataHoraViagem, string trecho)
        {
            // Valores iniciais
            Title = "Fila Virtual";
            this.DataHoraViagem = dataHoraViagem;
            this.Trecho = trecho;
            this.TituloBotaoConfirmar = "Confirmar";

            // Método Resolve: Resolve um serviço a partir do container do Autofac para a propriedade NavigationService
            Task.Run(() => NavigationService = IoCContainer.Container.Resolve<INavigationService>());
        }

        /// <summary>
        /// Loads the pick lists under the busy flag; any AppException is shown as an alert, and the
        /// finally block clears the loading indicator and busy state on every path.
        /// </summary>
        public async Task Inicializar()
        {
            if (this.IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // Called again in the finally block, after the lists have been assigned.
                SetHasRecords();

                await this.CarregarMarcas();

                await this.CarregarModelos();
            }
            catch (AppException e)
            {
                HideLoading();
                await DisplayAlertAsync("Atenção!", e.Message, "OK");
            }
            finally
            {
                HideLoading();
                NotBusy();
                SetHasRecords();
            }
        }

        /// <summary>
        /// Returns a fixed list of six brands; no await runs inside, so the method completes
        /// synchronously and the returned task is already finished.
        /// </summary>
        private async Task CarregarMarcas()
        {
            List<string> marcas = new List<string>();
            marcas.Add("Fiat");
            marcas.Add("Volkswagen");
            marcas.Add("Ford");
            marcas.Add("Honda");
            marcas.Add("Chevrolet");
            marcas.Add("Renault");

            this.Marcas = new ObservableCollection<string>(marcas);
        }

        /// <summary>
        /// Same pattern as CarregarMarcas with six fixed model names; the list does not depend on
        /// the selected Marca.
        /// </summary>
        private async Task CarregarModelos()
        {
            List<string> modelos = new List<string>();
            modelos.Add("Uno");
            modelos.Add("Palio");
            modelos.Add("Doblô");
            modelos.Add("Fiorino");
            modelos.Add("Elba");
            modelos.Add("Premio");

            this.Modelos = new ObservableCollection<string>(modelos);
        }

        private ICommand _confirmarCommand;

        /// <summary>
        /// The command is created on first access and cached in the field, so every binding gets
        /// the same instance.
        /// </summary>
        public ICommand ConfirmarCommand =>
            _confirmarCommand ??
            (_confirmarCommand = new Command(async () => await ExecuteConfirmarCommand())); // Expressões Lambdas

        /// <summary>
        /// Validates the form, optionally asks before overwriting an earlier cart, then rebuilds
        /// the cart and marks the selection complete.
        /// </summary>
        public virtual async Task ExecuteConfirmarCommand()
        {
            if (this.IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // Null, empty and whitespace-only values are all rejected; each throw leaves the
                // method before the cart is touched, so CarrinhoCompra keeps its previous value.
                if (String.IsNullOrEmpty(this.Marca) || String.IsNullOrWhiteSpace(this.Marca))
                    throw new DomainValidationException("Selecione a marca do veículo.");

                if (String.IsNullOrEmpty(this.Modelo) || String.IsNullOrWhiteSpace(this.Modelo))
                    throw new DomainValidationException("Selecione o modelo do veículo.");

                // Zero or negative counts are rejected, so the passenger line in the cart always
                // has a quantity of at least one.
                if (this.Passageiros <= 0)
                    throw new DomainValidationException("Selecione a quantidade de passageiros.");

                if (String.IsNullOrEmpty(this.Placa) || String.IsNullOrWhiteSpace(this.Placa))
                    throw new DomainValidationException("Informe a placa.");

                // Only asked once a cart already exists; on the first confirmation the cart is
                // built without a prompt.
                if (this.SelecaoCompleta)
                {
                    var resposta = await DisplayQuestionAsync("Atenção!", "As informações da compra serão atualizadas, continuar?");

                    // Returning here still runs the finally block, so the loading indicator is
                    // hidden and the busy flag cleared even when the user declines.
                    if (!resposta)
                        return;
                }

                await this.PreencherCarrinhoCompra();

                // Set only after the cart was built, so a validation failure never switches the
                // screen into the update state.
                this.SelecaoCompleta = true;
                this.TituloBotaoConfirmar = "Atualizar Informações";
            }
            catch (AppException e)
            {
                HideLoading();
                await DisplayAlertAsync("Atenção!", e.Message, "OK");
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        private ICommand _comprarCommand;

        /// <summary>
        /// Método Command: Handles the sell command.
        /// </summary>
        public ICommand ComprarCommand =>
            _comprarCommand ??
            (_comprarCommand = new Command(async () => await ExecuteComprarCommand())); // Expressões Lambdas

        /// <summary>
        /// Pushes the summary page with the current selections and the cart built by the last
        /// confirmation; no validation or rebuild happens here.
        /// </summary>
        public virtual async Task ExecuteComprarCommand()
        {
            if (this.IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                await this.NavigationService.PushAsync(new ResumoFilaVirtualViewModel(DataHoraViagem, Trecho, Marca, Modelo, CarrinhoCompra));
            }
            catch (AppException e)
            {
                HideLoading();
                await DisplayAlertAsync("Atenção!", e.Message, "OK");
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        /// <summary>
        /// Builds a new cart with three lines and its total; it completes synchronously and returns
        /// an already finished task so callers can await it.
        /// </summary>
        private Task PreencherCarrinhoCompra()
        {
            CarrinhoCompra = new CarrinhoCompraBarcasDTO();
            CarrinhoCompra.Itens = new List<ItemCarrinhoCompraBarcasDTO>();

            ItemCarrinhoCompraBarcasDTO itemVeiculo = new ItemCarrinhoCompraBarcasDTO(TipoItemCarrinhoBarcaEnum.VeiculoFilaVirtual);
            itemVeiculo.Descricao = Modelo + " - " + Marca;
            itemVeiculo.Quantidade = 1;
            // The vehicle line has a fixed price of 58.00 and the driver line is free.
            itemVeiculo.Valor = 58.00;

            ItemCarrinhoCompraBarcasDTO itemMotorista = new ItemCarrinhoCompraBarcasDTO(TipoItemCarrinhoBarcaEnum.Motorista);
            itemMotorista.Descricao = "Motorista";
            itemMotorista.Quantidade = 1;
            itemMotorista.Valor = 0.00;

            ItemCarrinhoCompraBarcasDTO itemPassageiro = new ItemCarrinhoCompraBarcasDTO(TipoItemCarrinhoBarcaEnum.Passageiro);
            itemPassageiro.Descricao = "Passageiro";
            itemPassageiro.Quantidade = Passageiros;
            // Passengers are priced at 10 each, so the line value is the full amount for all of
            // them: for 3 passengers Quantidade is 3 and Valor is 30.
            itemPassageiro.Valor = (Passageiros * 10);

            CarrinhoCompra.Itens.Add(itemVeiculo);
            CarrinhoCompra.Itens.Add(itemMotorista);
            CarrinhoCompra.Itens.Add(itemPassageiro);

            // The total adds the three line values: with 3 passengers it is 58 + 0 + 30 = 88.
            CarrinhoCompra.ValorCompra = CarrinhoCompra.Itens.Sum(i => i.Valor);

            return Task.FromResult(0);
        }
    }
}
