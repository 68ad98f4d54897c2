/*
 * A view model for rescheduling a ticket on a given route (trecho). It holds the travel date,
 * route, a list of trips, a selected trip and a shopping cart, and exposes search and purchase
 * commands. The constructor blocks until the navigation and ticket services are resolved from the
 * IoC container, then sets the travel date to the current time. BuscarCommand rejects a date
 * earlier than today and then awaits CarregarTickets. ComprarCommand takes the bound ViagemDTO,
 * joins its date and time into one DateTime, fills CarrinhoCompra with fixed items, and pushes a
 * ResumoReagendarTicketViewModel with that DateTime, the route and the cart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Forms;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
        public class ReagendarTicketViewModel : NavigationViewModel
        {
                /// <summary>
                /// Resolved from the IoC container inside the constructor's blocking task.
                /// </summary>
                protected ITicketServices _ticketServices;

                #region Data da Viagem

                private DateTime _dataViagem;
                public DateTime DataViagem
                {
                        get { return _dataViagem; }
                        set
                        {
                                // EqualityComparer<DateTime>.Default compares ticks only and
                                // ignores DateTime.Kind. Two values for the same instant that
                                // differ only in Kind therefore count as equal, and no
                                // notification is raised.
                                if (EqualityComparer<DateTime>.Default.Equals(_dataViagem, value))
                                        return;
                                _dataViagem = value;
                                OnPropertyChanged("DataViagem");
                        }
                }

                #endregion


                #region Trecho

                private string _trecho;
                public string Trecho
                {
                        get { return _trecho; }
                        set
                        {
                                // The comparison is ordinal, so it is case-sensitive and does not
                                // depend on culture. Two nulls count as equal and raise no
                                // notification.
                                if (string.Equals(_trecho, value, StringComparison.Ordinal))
                                        return;
                                _trecho = value;
                                OnPropertyChanged("Trecho");
                        }
                }

                #endregion

                #region Viagens

                private ObservableCollection<ViagemDTO> _viagens;
                public ObservableCollection<ViagemDTO> Viagens
                {
                        get { return _viagens; }
                        set
                        {
                                // Only replacing the collection instance raises "Viagens". Adding
                                // to or removing from the same ObservableCollection is reported
                                // through its own CollectionChanged event.
                                if (object.Equals(_viagens, value))
                                        return;
                                _viagens = value;
                                OnPropertyChanged("Viagens");
                        }
                }

                #endregion

                #region Viagem

                private ViagemDTO _viagem;
                public ViagemDTO Viagem
                {
                        get { return _viagem; }
                        set
                        {
                                if (object.Equals(_viagem, value))
                                        return;
                                _viagem = value;
                                OnPropertyChanged("Viagem");
                        }
                }

                #endregion


                #region Carrinho de Compras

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

                #endregion


                public ReagendarTicketViewModel(string trecho)
                {
                        Title = "Reagendar Ticket";
                        Trecho = trecho;
                        // Wait() blocks the calling thread until both services are resolved, so
                        // they are set before the constructor continues. An exception from Resolve
                        // comes out of Wait wrapped in an AggregateException.
                        Task.Run(() => {
                                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                                _ticketServices =
                                        IoCContainer.Container.Resolve<Melnoza.BrinoTra.Infra.Business.Interfaces.Domain.ITicketServices
                                        >();
                        }).Wait();

                        // DataViagem keeps the current time of day. ExecuteBuscarCommand compares
                        // it against DateTime.Now.Date, so today's value always passes that check.
                        DataViagem = DateTime.Now;

                }

                /// <summary>
                /// HideLoading, NotBusy and SetHasRecords are called in the try block and again in
                /// finally. On success they run twice, and after a caught AppException they still
                /// run once.
                /// </summary>
                public async Task Inicializar()
                {
                        if (IsBusy)
                                return;

                        try {
                                ShowLoading("Carregando...");
                                Busy();

                                HideLoading();
                                NotBusy();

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


                private async Task CarregarTickets()
                {
                        var listaFalsa = new List<ViagemDTO>();
                }


                #region Buscar Command

                private ICommand _buscarCommand;
                public ICommand BuscarCommand
                {
                        get {
                                // The Command is created on first access and cached, so bindings
                                // always get the same instance.
                                return _buscarCommand ?? (_buscarCommand = new Command(async () => await ExecuteBuscarCommand()));
                        }
                }

                public virtual async Task ExecuteBuscarCommand()
                {
                        if (IsBusy)
                                return;

                        try {
                                ShowLoading("Carregando...");
                                Busy();

                                // The comparison is against midnight today. Yesterday at 23:59 is
                                // earlier and throws the validation exception. Today at 00:00 or
                                // any later time passes and goes on to CarregarTickets.
                                if (DataViagem < DateTime.Now.Date) {
                                        throw new
                                                DomainValidationException("Selecione a Data da Viagem");
                                }
                        
                                await CarregarTickets();

                        } catch (AppException ex) {
                                HideLoading();
                                await base.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                        } finally {
                                HideLoading();
                                NotBusy();
                        }
                }

                #endregion


                #region Comprar Command

                private ICommand _comprarCommand;
                public ICommand ComprarCommand
                {
                        get {
                                // Command<object> passes the binding's CommandParameter through
                                // unchanged to ExecuteComprarCommand.
                                return _comprarCommand ?? (_comprarCommand = new Command<object>(async (obj) => await
                                        ExecuteComprarCommand
                                        (obj)));
                        }
                }

                public virtual async Task ExecuteComprarCommand(object parameter)
                {
                        if (IsBusy)
                                return;

                        try {
                                ShowLoading("Carregando...");
                                Busy();
                                var viagem = parameter as ViagemDTO;

                                // The trip's data and hora strings are joined with a single space
                                // and parsed with Convert.ToDateTime, which uses the current
                                // culture. A date string followed by "14:30" gives that day at
                                // 14:30. If parsing fails, a FormatException is thrown; the
                                // AppException catch does not handle it, but finally still runs.
                                DateTime dataHoraViagem =
                                        Convert.ToDateTime(viagem.data+" "+viagem.hora);

                                // The cart must be filled before the push, because the next view
                                // model receives the CarrinhoCompra instance as it stands at that
                                // moment.
                                await PreencherCarrinhoCompra();

                                await base.NavigationService.PushAsync(new ResumoReagendarTicketViewModel(dataHoraViagem,
                                        Trecho,
                                        CarrinhoCompra));
                        } catch (AppException ex) {
                                HideLoading();
                                await base.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                        } finally {
                                HideLoading();
                                NotBusy();
                        }
                }

                /// <summary>
                /// Replaces CarrinhoCompra with a new cart holding three items: one vehicle at
                /// 58.00, one driver at 0.00, and passengers with quantity 2 and Valor 10.00. The
                /// totals are set directly: ValorCompra 68.00, ValorTaxa 6.80 (10% of 68.00), and
                /// ValorTotal 74.80 (68.00 + 6.80).
                /// </summary>
                private Task PreencherCarrinhoCompra()
                {
                        // Assigning CarrinhoCompra raises its notification. Setting Itens and
                        // adding items afterwards changes the same object without raising any
                        // further notification from this view model.
                        CarrinhoCompra = new CarrinhoCompraBarcasDTO();
                        CarrinhoCompra.Itens = new List<ItemCarrinhoCompraBarcasDTO>();

                        var item01 = new
                                ItemCarrinhoCompraBarcasDTO(Infra.Business.Entities.Enums.TipoItemCarrinhoBarcaEnum.Veiculo);
                        item01.Descricao = "Amarok - Volkswagen";
                        item01.Quantidade = 1;
                        item01.Valor = 58.00;

                        var item02 = new
                                ItemCarrinhoCompraBarcasDTO(Infra.Business.Entities.Enums.TipoItemCarrinhoBarcaEnum.Motorista);
                        item02.Descricao = "Motorista";
                        item02.Quantidade = 1;
                        item02.Valor = 0.00;

                        var item03 = new
                                ItemCarrinhoCompraBarcasDTO(Infra.Business.Entities.Enums.TipoItemCarrinhoBarcaEnum.Passageiro);
                        item03.Descricao = "Passageiro";
                        item03.Quantidade = 2;
                        item03.Valor = 10.00;

                        CarrinhoCompra.Itens.Add(item01);
                        CarrinhoCompra.Itens.Add(item02);
                        CarrinhoCompra.Itens.Add(item03);
                        CarrinhoCompra.ValorCompra = 68.00;
                        CarrinhoCompra.ValorTaxa = 6.80;
                        CarrinhoCompra.ValorTotal = 74.80;

                        // Returns an already completed Task, so callers can await the method even
                        // though all its work runs synchronously.
                        return Task.FromResult(0);

                }


                #endregion


        }
}
