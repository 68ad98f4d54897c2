/*
 * Holds the state of the rescheduling summary screen: the travel date and time, the route text,
 * the cart and a terms-of-use flag. Each property raises PropertyChanged only when the new value
 * differs from the old one. The constructor sets these from its arguments and starts resolving the
 * navigation service in the background. Inicializar, the back command and the finish command all
 * use the same pattern. Each returns at once while IsBusy is set, shows a loader and marks busy.
 * In finally each hides the loader and clears busy, so an AppException ends as an alert and the
 * screen is not left locked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    public class ResumoReagendarTicketViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        public DateTime DataHoraViagem
        {
            get => _dataHoraViagem;
            set
            {
                // The default DateTime comparer compares ticks only and ignores Kind, so assigning
                // the same instant again raises no notification.
                if (EqualityComparer<DateTime>.Default.Equals(_dataHoraViagem, value)) return;
                _dataHoraViagem = value;
                OnPropertyChanged("DataHoraViagem");
            }
        }

        public string Trecho
        {
            get => _trecho;
            set
            {
                // The comparison is ordinal, so a value that differs only in letter case still
                // notifies; null replacing null counts as equal.
                if (string.Equals(_trecho, value, StringComparison.Ordinal)) return;
                _trecho = value;
                OnPropertyChanged("Trecho");
            }
        }

        public CarrinhoCompraBarcasDTO CarrinhoCompra
        {
            get => _carrinhoCompra;
            set
            {
                // object.Equals treats two nulls as equal and otherwise uses the DTO's own Equals,
                // which decides whether a new cart triggers the notification.
                if (object.Equals(_carrinhoCompra, value)) return;
                _carrinhoCompra = value;
                OnPropertyChanged("CarrinhoCompra");
            }
        }

        public bool TermosUso
        {
            get => _termosUso;
            set
            {
                if (_termosUso == value) return;
                _termosUso = value;
                OnPropertyChanged("TermosUso");
            }
        }

        public ResumoReagendarTicketViewModel(DateTime dataHoraViagem, string trecho, CarrinhoCompraBarcasDTO carrinhoCompra)
        {
            this.Title = "Reagendar Ticket";
            DataHoraViagem = dataHoraViagem;
            Trecho = trecho;
            CarrinhoCompra = carrinhoCompra;
            // The task is neither awaited nor waited on, so the constructor can return before
            // NavigationService is assigned; the back command needs the resolve to have finished.
            Task.Run(() => this.NavigationService = IoCContainer.Container.Resolve<INavigationService>());
        }

        public async Task Inicializar()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();

                // SetHasRecords runs here while still busy, and again in finally after NotBusy, so
                // the last call sees the final busy state.
                this.SetHasRecords();
            }
            catch (AppException err)
            {
                this.HideLoading();
                await this.DisplayAlertAsync("Atenção!", err.Message, "OK");
            }
            finally
            {
                this.HideLoading();
                this.NotBusy();
                this.SetHasRecords();
            }
        }

        #region Voltar

        /// <summary>
        /// The command is created on first read and cached in _voltarCommand, so every binding gets
        /// the same instance.
        /// </summary>
        public ICommand VoltarCommand => _voltarCommand ?? (_voltarCommand = new Command(
            async () => await ExecuteVoltarCommand()));

        public virtual async Task ExecuteVoltarCommand()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();

                // Only AppException is caught below; any other exception from PopAsync leaves the
                // method, and finally still clears the loader and the busy flag.
                await base.NavigationService.PopAsync();


            }
            catch (AppException err)
            {
                this.HideLoading();
                await this.DisplayAlertAsync("Atenção!", err.Message, "OK");
            }
            finally
            {
                this.HideLoading();
                this.NotBusy();
            }
        }
        #endregion

        #region Finalizar

        public ICommand FinalizarCommand => _finalizarCommand ?? (_finalizarCommand = new Command(
            async () => await ExecuteFinalizarCommand()));

        public virtual async Task ExecuteFinalizarCommand()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();


                // When the terms are not accepted, only this message is shown, and finally then
                // clears busy so the user can tick the box and try again.
                if (!this.TermosUso)
                    await this.DisplayAlertAsync("Você precisa aceitar os Termos de Uso para finalizar a compra.");


                
            }
            catch (AppException err)
            {
                this.HideLoading();
                await this.DisplayAlertAsync("Atenção!", err.Message, "OK");
            }
            finally
            {
                this.HideLoading();
                this.NotBusy();
            }
        }
        #endregion

        private ICommand _voltarCommand;
        private ICommand _finalizarCommand;
        private DateTime _dataHoraViagem;
        private string _trecho;
        private CarrinhoCompraBarcasDTO _carrinhoCompra;
        private bool _termosUso;
    }
}
