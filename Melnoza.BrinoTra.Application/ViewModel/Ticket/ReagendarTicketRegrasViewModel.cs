/*
 * A popup view model that holds a ticket order and one of its vehicle order items, and offers two
 * commands. CancelarCommand only closes the popup. ConfirmarCommand builds a
 * TrechosHoraMarcadaViewModel set up for rescheduling with the same order and item, closes the
 * popup, and pushes that view model. The order and item arrive through the constructor and are
 * kept in private properties that raise change notifications. Both commands use the base class
 * IsBusy flag to ignore repeated taps, and run their navigation on the main thread through
 * Device.BeginInvokeOnMainThread.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Login;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
        public class ReagendarTicketRegrasViewModel : BaseLoginViewModel
        {
                /// <summary>
                /// Backing fields for the two private notifying properties below; they are set once
                /// by the constructor and read by ConfirmarCommand.
                /// </summary>
                private PedidoTicketBarcasDTO __pedidoTicket;
                private ItensPedidoTicketVeiculoDTO __itensPedido;

                /// <summary>
                /// object.Equals returns true when both values are null or when the stored value's
                /// Equals says they match, and then no PropertyChanged is raised. Otherwise the
                /// value is stored and a notification named "_pedidoTicket" is sent.
                /// </summary>
                private PedidoTicketBarcasDTO _pedidoTicket
                {
                        get { return __pedidoTicket; }
                        set
                        {
                                if (object.Equals(__pedidoTicket, value))
                                        return;
                                __pedidoTicket = value;
                                OnPropertyChanged("_pedidoTicket");
                        }
                }
                private ItensPedidoTicketVeiculoDTO _itensPedido
                {
                        get { return __itensPedido; }
                        set
                        {
                                if (object.Equals(__itensPedido, value))
                                        return;
                                __itensPedido = value;
                                OnPropertyChanged("_itensPedido");
                        }
                }

                /// <summary>
                /// The Task.Run that assigns NavigationService is started but not awaited, so the
                /// assignment runs on a thread pool thread and the constructor goes on without
                /// waiting for it.
                /// </summary>
                public ReagendarTicketRegrasViewModel(PedidoTicketBarcasDTO pedido, ItensPedidoTicketVeiculoDTO itensPedido)
                {
                        Task.Run(() => {
                                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                        });

                        _pedidoTicket = pedido;
                        _itensPedido = itensPedido;
                }

                #region Cancelar Command

                private ICommand _cancelarCommand;
                /// <summary>
                /// The Command is created on first access and cached in _cancelarCommand, so every
                /// later read returns the same instance.
                /// </summary>
                public ICommand CancelarCommand => _cancelarCommand ?? (_cancelarCommand = new Command(async () => await ExecuteCancelarCommand()));

                public virtual async Task ExecuteCancelarCommand()
                {
                        // If an earlier run is still marked busy, the method returns at once
                        // without any navigation.
                        if (IsBusy)
                                return;

                        try {
                                ShowLoading("Carregando...");
                                Busy();

                                // The pop is only queued on the main thread and this method does
                                // not await the lambda. NotBusy and HideLoading below therefore
                                // run right after queuing, and an AppException from PopPopupAsync
                                // is caught inside the lambda, not by the outer catch.
                                Device.BeginInvokeOnMainThread(async () => {
                                        try {
                                                await NavigationService.PopPopupAsync();
                                        } catch (AppException ex) {
                                                await base.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                                        }
                                });

                                NotBusy();
                                HideLoading();
                        } catch (AppException ex) {
                                await base.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                        } finally {
                                NotBusy();
                        }
                }

                #endregion

                #region Confirmar Command

                private ICommand _confirmarCommand;
                public ICommand ConfirmarCommand => _confirmarCommand ?? (_confirmarCommand = new Command(async () => await ExecuteConfirmarCommand()));

                public virtual async Task ExecuteConfirmarCommand()
                {
                        if (IsBusy)
                                return;

                        try {
                                ShowLoading("Carregando...");
                                Busy();

                                Device.BeginInvokeOnMainThread(async () => {
                                        try {

                                                // The next view model is built and configured before
                                                // any navigation, using the order's two hora marcada
                                                // flags plus the order and item held here.
                                                var vm = new TrechosHoraMarcadaViewModel();
                                                vm.ParametrizarReagendamento(_pedidoTicket.IsHoraMarcadaVeiculo, _pedidoTicket.IsHoraMarcadaPedestre, _pedidoTicket, _itensPedido);

                                                // The popup is removed first and the new page is
                                                // pushed afterwards, all inside the same queued
                                                // lambda.
                                                await NavigationService.PopPopupAsync();
                                                await NavigationService.PushAsync(vm);
                                        } catch (AppException ex) {
                                                // Loading is hidden here too, because by the time
                                                // this queued lambda fails the outer method may
                                                // already have finished.
                                                HideLoading();
                                                await base.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                                        }
                                });
                        
                                NotBusy();
                                HideLoading();
                        } catch (AppException ex) {
                                HideLoading();
                                await base.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                        } finally {
                                // On the success path these calls repeat HideLoading and NotBusy
                                // above. On the AppException path they are the ones that clear the
                                // loading indicator and the busy flag.
                                HideLoading();
                                NotBusy();
                        }
                }

                #endregion

        }
}
