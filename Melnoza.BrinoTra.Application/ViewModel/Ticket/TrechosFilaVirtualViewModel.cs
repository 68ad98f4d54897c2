/*
 * Lets the user pick a travel date and one of two fixed routes for a virtual queue, shows a
 * departure time and passes the date, time and route to the virtual-queue purchase screen.
 * Inicializar fills Trechos from a fixed list. Buscar checks the date and the route index and then
 * fills Tickets with one time, an hour from now. Comprar joins DataViagem's date with the first
 * entry of Tickets into a DateTime, so it needs Buscar to have run first; until then Tickets is
 * null.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using System.Windows.Input;
using Melnoza.BrinoTra.Application.Services;
using Melnoza.BrinoTra.Application.Resources;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    public class TrechosFilaVirtualViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        public DateTime DataViagem
        {
            get => _dataViagem;
            set
            {
                if (EqualityComparer<DateTime>.Default.Equals(_dataViagem, value)) return;
                _dataViagem = value;
                OnPropertyChanged("DataViagem");
            }
        }

        public ObservableCollection<string> Trechos
        {
            get => _trechos;
            set
            {
                if (object.Equals(_trechos, value)) return;
                _trechos = value;
                OnPropertyChanged("Trechos");
            }
        }

        public int TrechoIndex
        {
            get => _trechoIndex;
            set
            {
                if (_trechoIndex == value) return;
                _trechoIndex = value;
                OnPropertyChanged("TrechoIndex");
            }
        }

        public ObservableCollection<string> Tickets
        {
            get => _tickets;
            set
            {
                if (object.Equals(_tickets, value)) return;
                _tickets = value;
                OnPropertyChanged("Tickets");
            }
        }

        public string Ticket
        {
            get => _ticket;
            set
            {
                if (string.Equals(_ticket, value, StringComparison.Ordinal)) return;
                _ticket = value;
                OnPropertyChanged("Ticket");
            }
        }

        public TrechosFilaVirtualViewModel()
        {
            this.Title = "Fila Virtual";
            // The task is not waited on, so NavigationService is assigned after the constructor
            // may already have returned.
            Task.Run(() => {
                this.NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            });
            // DateTime.Now includes the time of day, but Buscar compares against today's date at
            // midnight, so this default passes validation.
            DataViagem = DateTime.Now;
            // -1 means no route is selected; Buscar rejects any index below zero.
            TrechoIndex = -1;
        }

        public async Task Inicializar()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();

                await CarregarTrechos();

                this.HideLoading();
                this.NotBusy();
                this.SetHasRecords();
            }
            catch (AppException ex)
            {
                this.HideLoading();
                this.NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");

                });
            }
        }

        /// <summary>
        /// The method is marked async but contains no await, so it runs synchronously and the
        /// returned task is already complete.
        /// </summary>
        private async Task CarregarTrechos()
        {
            List<string> trechos = new List<string>();
            trechos.Add("Bom Despacho / São Joaquim");
            trechos.Add("São Joaquim / Bom Despacho");            
            Trechos = new ObservableCollection<string>(trechos);
        }

        private async Task CarregarTickets()
        {
            List<string> tickets = new List<string>();
            // Formatted as hours and minutes only: at 14:20 the list holds "15:20", and at 23:30
            // it holds "00:30" while DataViagem keeps its own date.
            tickets.Add(DateTime.Now.AddHours(1).ToString("HH:mm"));
            Tickets = new ObservableCollection<string>(tickets);
        }

        #region Buscar
        public ICommand BuscarCommand => _buscarCommand ?? (_buscarCommand = new Command(
            async () => await ExecuteBuscarCommand()));

        public virtual async Task ExecuteBuscarCommand()
        {
            if (this.IsBusy) return;

            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();

                // Because the comparison uses midnight today, any time today passes and only
                // earlier dates fail. The date is checked before the route, so when both are
                // invalid only the date message is raised.
                if (DataViagem < DateTime.Now.Date)
                {
                    throw new DomainValidationException("Selecione a Data da Viagem");
                }
                if (TrechoIndex < 0)
                {
                    throw new DomainValidationException("Selecione o Trecho");
                }

                // Tickets is filled only after both checks pass, so a failed search leaves any
                // earlier list in place.
                await CarregarTickets();
                this.HideLoading();
                this.NotBusy();

            }
            catch (AppException ex)
            {
                this.HideLoading();
                this.NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });                
            }
        }
        #endregion
        #region Comprar
        public ICommand ComprarCommand => _comprarCommand ?? (_comprarCommand = new Command(
            async () => await ExecuteComprarCommand()));

        public virtual async Task ExecuteComprarCommand()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();

                // ToString and ParseExact both use the current culture for the '/' separator, so
                // the text round-trips. For example, a formatted date plus " 15:20" plus ":00"
                // becomes "dd/MM/yyyy 15:20:00" with the real date in place of the pattern.
                DateTime dataViagem = DateTime.ParseExact(DataViagem.ToString("dd/MM/yyyy") + " " + Tickets.FirstOrDefault() + ":00", "dd/MM/yyyy HH:mm:ss", CultureInfo.CurrentCulture);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The route string is read by index here, and that index is checked only by
                    // Buscar.
                    await NavigationService.PushAsync(new ComprarFilaVirtualViewModel(dataViagem, Trechos[TrechoIndex]));
                });
                this.HideLoading();
                this.NotBusy();
            }
            catch (AppException ex)
            {
                this.HideLoading();
                this.NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }
        #endregion

        #region Variaveis
        private DateTime _dataViagem;
        private ObservableCollection<string> _trechos;
        /// <summary>
        /// Holds -1 until a route is chosen, matching the constructor's default.
        /// </summary>
        private int _trechoIndex;
        private ObservableCollection<string> _tickets;
        private string _ticket;
        private ICommand _buscarCommand;
        private ICommand _comprarCommand;
        #endregion
    }
}
