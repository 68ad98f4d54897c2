/*
 * A summary view model for a scheduled-time pedestrian purchase ("Hora Marcada Pedestre"). It
 * receives the trip date and time, the route as a LinhaTarifaDTO, the pedestrian count and three
 * amounts, and keeps each in a property that raises a change notification. Unlike the virtual
 * queue summary, it resolves the navigation service synchronously in the constructor, so
 * NavigationService is set before any command can run. VoltarCommand pops the page.
 * FinalizarCommand checks TermosUso and shows an alert when it is false. All of them share the
 * base IsBusy flag, with loading hidden and the busy flag cleared in finally.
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
        public class ResumoHoraMarcadaPedestreViewModel : NavigationViewModel
        {

                #region DataHoraViagem

                private DateTime _dataHoraViagem;
                public DateTime DataHoraViagem
                {
                        get { return _dataHoraViagem; }
                        set
                        {
                                if (EqualityComparer<DateTime>.Default.Equals(_dataHoraViagem, value))
                                        return;
                                _dataHoraViagem = value;
                                OnPropertyChanged("DataHoraViagem");
                        }
                }

                #endregion

                #region Trecho

                private LinhaTarifaDTO _trecho;
                public LinhaTarifaDTO Trecho
                {
                        get { return _trecho; }
                        set
                        {
                                // object.Equals first checks for the same reference or two nulls,
                                // and otherwise calls the stored value's Equals. No notification
                                // is raised when these say the values match.
                                if (object.Equals(_trecho, value))
                                        return;
                                _trecho = value;
                                OnPropertyChanged("Trecho");
                        }
                }

                #endregion

                #region Pedestres

                private int _pedestres;
                public int Pedestres
                {
                        get { return _pedestres; }
                        set
                        {
                                // Plain integer comparison: setting the same count again raises no
                                // notification.
                                if (_pedestres == value)
                                        return;
                                _pedestres = value;
                                OnPropertyChanged("Pedestres");
                        }
                }

                #endregion

                #region ValorCompra

                private double _valorCompra;
                public double ValorCompra
                {
                        get { return _valorCompra; }
                        set
                        {
                                // Doubles are compared with ==, so NaN never equals itself.
                                // Assigning NaN therefore raises "ValorCompra" every time, even
                                // when the stored value is already NaN.
                                if (_valorCompra == value)
                                        return;
                                _valorCompra = value;
                                OnPropertyChanged("ValorCompra");
                        }
                }

                #endregion

                #region ValorTaxa

                private double _valorTaxa;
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

                #endregion

                #region Valortotal

                private double _valortotal;

                /// <summary>
                /// The notification name is "Valortotal" with a lowercase t, matching this property
                /// name exactly, so bindings must use that exact spelling.
                /// </summary>
                public double Valortotal
                {
                        get { return _valortotal; }
                        set
                        {
                                if (_valortotal == value)
                                        return;
                                _valortotal = value;
                                OnPropertyChanged("Valortotal");
                        }
                }


                #endregion

                #region TermosUso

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
                /// The amounts are stored exactly as passed. Nothing here derives or recomputes
                /// Valortotal from valorCompra and valorTaxa.
                /// </summary>
                public ResumoHoraMarcadaPedestreViewModel(DateTime dataHoraViagem, LinhaTarifaDTO trecho,
                        int pedestres, double valorCompra, double valorTaxa, double valortotal)
                {
                        Title = "Hora Marcada Pedestre";

                        DataHoraViagem = dataHoraViagem;
                        Trecho = trecho;
                        Pedestres = pedestres;
                        ValorCompra = valorCompra;
                        ValorTaxa = valorTaxa;
                        Valortotal = valortotal;

                        // The service is resolved directly on the constructing thread, so any
                        // failure from Resolve is thrown out of the constructor.
                        NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                }

                /// <summary>
                /// If an earlier run is still busy, the method returns at once. SetHasRecords runs
                /// in try and again in finally, and HideLoading and NotBusy always run on exit.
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

                /// <summary>
                /// A second tap is ignored while a run is busy. On any path through the method, the
                /// finally block hides loading and clears the busy flag.
                /// </summary>
                public virtual async Task ExecuteVoltarCommand()
                {
                        if (IsBusy)
                                return;

                        try {
                                ShowLoading("Carregando...");
                                Busy();

                                // Awaited inside try, so an AppException from PopAsync is caught
                                // below and its message shown in an alert.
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

                                // Without accepted terms, the user gets the one-argument alert.
                                // With TermosUso true, the method only shows and hides loading.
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
