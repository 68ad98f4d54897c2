/*
 * Drives a timed-slot purchase for pedestrians: it keeps the trip date, route fare object and seat
 * count given at construction, lets the user choose how many pedestrians, and computes purchase,
 * fee and total values. ExecuteConfirmarCommand validates the count and computes those values,
 * after which SelecaoCompleta and the button caption mark the selection as done so a later
 * confirmation asks first. ExecuteComprarCommand recomputes the same values and pushes a summary
 * view model with them. Inicializar and both commands share the base class IsBusy flag, so
 * overlapping calls return without doing anything.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    /// <summary>
    /// Setters return early when the value is unchanged, so PropertyChanged is raised only on a
    /// real change.
    /// </summary>
    public class ComprarHoraMarcadaPedestreViewModel : NavigationViewModel, INotifyPropertyChanged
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

        private LinhaTarifaDTO _trecho;
        public LinhaTarifaDTO Trecho
        {
            get
            {
                return this._trecho;
            }
            set
            {
                // The static Equals is used here because the value is an object: it handles a null
                // on either side and otherwise calls the DTO's own Equals.
                if (Equals(this._trecho, value))
                    return;

                this._trecho = value;
                this.OnPropertyChanged(nameof(this.Trecho));
            }
        }

        /// <summary>
        /// Set once by the constructor from the caller's value.
        /// </summary>
        private int _vagas;
        public int Vagas
        {
            get
            {
                return this._vagas;
            }
            set
            {
                if (this._vagas == value)
                    return;

                this._vagas = value;
                this.OnPropertyChanged(nameof(this.Vagas));
            }
        }

        private int _pedestres;
        public int Pedestres
        {
            get
            {
                return this._pedestres;
            }
            set
            {
                if (this._pedestres == value)
                    return;

                this._pedestres = value;
                this.OnPropertyChanged(nameof(this.Pedestres));
            }
        }

        private double _valor;
        public double Valor
        {
            get
            {
                return this._valor;
            }
            set
            {
                if (this._valor == value)
                    return;

                this._valor = value;
                this.OnPropertyChanged(nameof(this.Valor));
            }
        }

        /// <summary>
        /// ValorCompra, ValorTaxa and ValorTotal are written only by PreencherCarrinhoCompra and
        /// are passed to the summary page in that order.
        /// </summary>
        private double _valorCompra;
        public double ValorCompra
        {
            get
            {
                return this._valorCompra;
            }
            set
            {
                if (this._valorCompra == value)
                    return;

                this._valorCompra = value;
                this.OnPropertyChanged(nameof(this.ValorCompra));
            }
        }

        private double _valorTaxa;
        public double ValorTaxa
        {
            get
            {
                return this._valorTaxa;
            }
            set
            {
                if (this._valorTaxa == value)
                    return;

                this._valorTaxa = value;
                this.OnPropertyChanged(nameof(this.ValorTaxa));
            }
        }

        private double _valorTotal;
        public double ValorTotal
        {
            get
            {
                return this._valorTotal;
            }
            set
            {
                if (this._valorTotal == value)
                    return;

                this._valorTotal = value;
                this.OnPropertyChanged(nameof(this.ValorTotal));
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
        /// Turns true after the first successful confirmation and stays true, so later
        /// confirmations prompt before recomputing.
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
        /// Stores the caller's date, route and seat count and sets the screen title and the initial
        /// button caption.
        /// </summary>
        public ComprarHoraMarcadaPedestreViewModel(DateTime dataHoraViagem, LinhaTarifaDTO trecho, int vagas)
        {
            // Valores iniciais
            Title = "Hora Marcada Pedestre";
            this.DataHoraViagem = dataHoraViagem;
            this.Trecho = trecho;
            this.Vagas = vagas;
            this.TituloBotaoConfirmar = "Confirmar";

            // Método Resolve: Resolve um serviço a partir do container do Autofac para a propriedade NavigationService
            Task.Run(() => NavigationService = IoCContainer.Container.Resolve<INavigationService>());
        }

        /// <summary>
        /// Loads nothing beyond refreshing the record state, under the busy flag; the finally block
        /// hides the loading indicator and clears busy on every path.
        /// </summary>
        public async Task Inicializar()
        {
            if (this.IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                SetHasRecords();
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

        private ICommand _confirmarCommand;

        public ICommand ConfirmarCommand =>
            _confirmarCommand ??
            (_confirmarCommand = new Command(async () => await ExecuteConfirmarCommand())); // Expressões Lambdas

        /// <summary>
        /// Validates the pedestrian count, asks before recomputing an earlier result, then fills
        /// the values and switches the button caption.
        /// </summary>
        public virtual async Task ExecuteConfirmarCommand()
        {
            if (this.IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // A zero or negative count is rejected before any value is changed, so the
                // previous totals remain.
                if (Pedestres <= 0)
                    throw new DomainValidationException("Selecione a quantidade de pedestres.");

                if (this.SelecaoCompleta)
                {
                    var resposta = await DisplayQuestionAsync("Atenção!", "As informações da compra serão atualizadas, continuar?");

                    // Returning here still runs the finally block, which hides the loading
                    // indicator and clears the busy flag.
                    if (!resposta)
                        return;
                }

                await this.PreencherCarrinhoCompra();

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

        public virtual async Task ExecuteComprarCommand()
        {
            if (this.IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // The values are recomputed from the current Pedestres before navigating, without
                // the count check that confirmation applies.
                await this.PreencherCarrinhoCompra();

                // The summary receives plain values rather than a cart object, in the order date,
                // route, count, purchase, fee, total.
                await this.NavigationService.PushAsync(new ResumoHoraMarcadaPedestreViewModel(DataHoraViagem, Trecho, Pedestres, ValorCompra, ValorTaxa, ValorTotal));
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
        /// Computes the three values synchronously and returns an already finished task so callers
        /// can await it uniformly.
        /// </summary>
        private Task PreencherCarrinhoCompra()
        {
            // The product is an integer multiplication converted to double: 4 pedestrians give 40.
            ValorCompra = Pedestres * 10;
            // The fee is 30% of the purchase value and the total adds it: for 40 the fee is 12 and
            // the total 52, up to double rounding.
            ValorTaxa = ValorCompra * 0.3;
            ValorTotal = ValorCompra + ValorTaxa;

            return Task.FromResult(0);
        }
    }
}
