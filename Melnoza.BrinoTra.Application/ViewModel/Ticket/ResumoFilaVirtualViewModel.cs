/*
 * A summary view model for a virtual queue purchase ("Fila Virtual"). It displays the trip date
 * and time, the route and the cart passed to the constructor, and a terms-of-use flag the view can
 * bind to. VoltarCommand pops the current page. FinalizarCommand shows an alert when the terms
 * have not been accepted. Inicializar and both commands share the base IsBusy flag, call
 * ShowLoading and Busy before their work, and call HideLoading and NotBusy in finally. An
 * AppException is shown as an alert with its message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using System.Windows.Input;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Forms;


namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
        public class ResumoFilaVirtualViewModel : NavigationViewModel
        {

                #region
                private DateTime _dataHoraViagem;
                public DateTime DataHoraViagem
                {
                        get { return _dataHoraViagem; }
                        set
                        {
                                // DateTime equality compares ticks and ignores Kind, so a value
                                // that differs only in Kind raises no notification.
                                if (EqualityComparer<DateTime>.Default.Equals(_dataHoraViagem, value))
                                        return;
                                _dataHoraViagem = value;
                                OnPropertyChanged("DataHoraViagem");
                        }
                }

                private string _trecho;
                public string Trecho
                {
                        get { return _trecho; }
                        set
                        {
                                if (string.Equals(_trecho, value, StringComparison.Ordinal))
                                        return;
                                _trecho = value;
                                OnPropertyChanged("Trecho");
                        }
                }

                /// <summary>
                /// Holds the same cart instance the caller passed in. Changes the caller makes to
                /// that object afterwards are visible here, but they raise no "CarrinhoCompra"
                /// notification.
                /// </summary>
                private CarrinhoCompraBarcasDTO _carrinhoCompra;
                public CarrinhoCompraBarcasDTO CarrinhoCompra
                {
                        get { return _carrinhoCompra; }
                        set
                        {
                                if (object.Equals(_carrinhoCompra, value))
                                        return;
                                _carrinhoCompra = value;
                                OnPropertyChanged("CarrinhoCompra");
                        }
                }

                /// <summary>
                /// Starts as false. ExecuteFinalizarCommand reads this flag to decide whether to
                /// show the terms-of-use alert.
                /// </summary>
                private bool _termosUso;
                public bool TermosUso
                {
                        get { return _termosUso; }
                        set
                        {
                                if (_termosUso == value)
                                        return;
                                _termosUso = value;
                                OnPropertyChanged("TermosUso");
                        }

                }


            #endregion

                /// <summary>
                /// The three values are assigned through their setters, so each one raises its
                /// notification. The Task.Run that assigns NavigationService is not awaited, so the
                /// constructor returns without waiting for it.
                /// </summary>
                public ResumoFilaVirtualViewModel(DateTime dataHoraViagem, string trecho, string marca,
                        string modelo,
                        CarrinhoCompraBarcasDTO carrinhoCompra)
                {
                        Title = "Fila Virtual";

                        DataHoraViagem = dataHoraViagem;
                        Trecho = trecho;
                        CarrinhoCompra = carrinhoCompra;

                        Task.Run(() => {
                                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                        });
                }

                /// <summary>
                /// SetHasRecords runs in the try block and again in finally, so it still runs after
                /// a caught AppException. Loading is always hidden and the busy flag always cleared
                /// on exit.
                /// </summary>
                public async Task Inicializar()
                {
                        if (IsBusy)
                                return;

                        try {
                                ShowLoading("Carregando...");
                                Busy();

                                SetHasRecords();

                        } catch (AppException ex) {
                                HideLoading();
                                await base.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                        } finally {
                                HideLoading();
                                NotBusy();
                                SetHasRecords();
                        }
                }


                #region Voltar Command

                private ICommand _voltarCommand;
                public ICommand VoltarCommand => _voltarCommand ?? (_voltarCommand = new Command(async () => await ExecuteVoltarCommand()));

                public virtual async Task ExecuteVoltarCommand()
                {
                        if (IsBusy)
                                return;

                        try {
                                ShowLoading("Carregando...");
                                Busy();
                        
                                // PopAsync is awaited inside the try block, so an AppException it
                                // throws reaches the catch below and is shown as an alert.
                                await NavigationService.PopAsync();

                        } catch (AppException ex) {
                                HideLoading();
                                await base.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                        } finally {
                                HideLoading();
                                NotBusy();
                        }
                }

                #endregion

                #region Finalizar Command

                private ICommand _finalizarCommand;
                public ICommand FinalizarCommand => _finalizarCommand ?? (_finalizarCommand = new Command(async () => await ExecuteFinalizarCommand()));

                public virtual async Task ExecuteFinalizarCommand()
                {
                        if (IsBusy)
                                return;

                        try {
                                ShowLoading("Carregando...");
                                Busy();

                                // When TermosUso is false, the one-argument DisplayAlertAsync
                                // overload shows the message. When it is true, this method does
                                // nothing more than show and hide loading.
                                if (!TermosUso) {
                                        await base.DisplayAlertAsync("Você precisa aceitar os Termos de Uso para finalizar a compra.");
                                }

                        } catch (AppException ex) {
                                HideLoading();
                                await base.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                        } finally {
                                HideLoading();
                                NotBusy();
                        }
                }

                #endregion

        }
}
