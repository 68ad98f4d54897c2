/*
 * Backs a ticket statement screen. It loads a user's ticket items from ITicketServices, using the
 * Barcas or Onibus call depending on the flag given to the constructor, and keeps that unfiltered
 * copy in ExtratoBruto. FiltrarExtrato builds the bound Extrato collection from the copy by
 * matching free text across several displayed fields and an optional status, so a load must finish
 * before any filter runs. Inicializar, the refresh command and the two filter commands follow this
 * load-then-filter path. Each toggles busy or refreshing state, recomputes HasRecords afterwards
 * and shows AppException messages as alerts on the main thread.
 */
#region

using Autofac;

using Melnoza.BrinoTra.Application.Converter;

using Melnoza.BrinoTra.Application.IoC;

using Melnoza.BrinoTra.Application.Resources;

using Melnoza.BrinoTra.Infra.Application.Navigation;

using Melnoza.BrinoTra.Infra.Business.Entities;

using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;

using Melnoza.BrinoTra.Infra.Library.ExtendedException;

using Melnoza.BrinoTra.Infra.Navigation.ViewModel;

using Melnoza.BrinoTra.Infra.Platform.Services;

using Melnoza.BrinoTra.Infra.Platform.Tools;



using System;

using System.Collections.Generic;

using System.Collections.ObjectModel;

using System.ComponentModel;

using System.Linq;

using System.Threading.Tasks;

using System.Windows.Input;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;

#endregion



namespace Melnoza.BrinoTra.Application.ViewModel.Ticket

{

    public class ExtratoTicketsViewModel : NavigationViewModel, INotifyPropertyChanged

    {

        protected ITicketServices _ticketServices;

        protected IKeyboardHelper _keyboardHelper;

        /// <summary>
        /// Unfiltered items from the last successful load; every filter pass reads from here, so
        /// refiltering never calls the service again.
        /// </summary>
        private IEnumerable<ItemExtratoTicketDTO> _extratoBruto;

        /// <summary>
        /// The filtered subset that the view binds to; it is replaced with a new collection on each
        /// filter pass rather than edited in place.
        /// </summary>
        private ObservableCollection<ItemExtratoTicketDTO> _extrato;

        private ItemExtratoTicketDTO _itemExtrato;

        private ObservableCollection<StatusExtratoTicketEnum> _listaStatusFiltro;

        private StatusExtratoTicketEnum _statusFiltro;

        private string _filtro;

        private bool _searchBarIOS10OrMinorVisible;

        private bool _isBarcas;



        private IEnumerable<ItemExtratoTicketDTO> ExtratoBruto

		{

			get => _extratoBruto;

			set

			{

				// Each setter returns early on an equal value, so re-assigning the same instance
				// raises no PropertyChanged.
				if (Equals(_extratoBruto, value))

				{

					return;

				}



				_extratoBruto = value;

				OnPropertyChanged();

			}

		}



        public ObservableCollection<ItemExtratoTicketDTO> Extrato
		{

            get => _extrato;

			set

			{

				if (Equals(_extrato, value))

				{

					return;

				}



				_extrato = value;

				OnPropertyChanged();

			}

		}



		public ItemExtratoTicketDTO ItemExtrato

		{

			get => _itemExtrato;

			set

			{

				if (Equals(_itemExtrato, value))

				{

					return;

				}



				_itemExtrato = value;

				OnPropertyChanged();

			}

		}



		public ObservableCollection<StatusExtratoTicketEnum> ListaStatusFiltro
		{

			get => _listaStatusFiltro;

			set

			{

				if (Equals(_listaStatusFiltro, value))

				{

					return;

				}



				_listaStatusFiltro = value;

				OnPropertyChanged();

			}

		}



		public StatusExtratoTicketEnum StatusFiltro
		{

			get => _statusFiltro;

			set

			{

				if (Equals(_statusFiltro, value))

				{

					return;

				}



				_statusFiltro = value;

				OnPropertyChanged();

			}

		}



		public string Filtro

		{

			get => _filtro;

			set

			{

				// Ordinal comparison means a change only in letter case still counts as new text
				// and notifies.
				if (string.Equals(_filtro, value, StringComparison.Ordinal))

				{

					return;

				}



				_filtro = value;

				OnPropertyChanged();

			}

		}



		public bool SearchBarIOS10OrMinorVisible
		{

			get => _searchBarIOS10OrMinorVisible;

			set

			{

				if (_searchBarIOS10OrMinorVisible == value)

				{

					return;

				}



				_searchBarIOS10OrMinorVisible = value;

				OnPropertyChanged();

			}

		}



		public bool IsBarcas
		{

			get => _isBarcas;

			set

			{

				if (_isBarcas == value)

				{

					return;

				}



				_isBarcas = value;

				OnPropertyChanged();

			}

		}



        public ExtratoTicketsViewModel(bool barcas)

		{

			Title = "Extrato de Tickets";

			IsBarcas = barcas;



			// Resolves the dependencies on a pool thread and blocks until it finishes, so
			// NavigationService and both services are set before the constructor returns.
			Task.Run(() =>

				{

					NavigationService = IoCContainer.Container.Resolve<INavigationService>();

					_ticketServices = IoCContainer.Container.Resolve<ITicketServices>();

					_keyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();

				}).Wait();



			SearchBarIOS10OrMinorVisible = PlatformTools.CheckiOSSystemVersion(10, 3);

		}



        protected override void SetHasRecords()

		{

			// While a load or filter is running this reports records as present, whatever Extrato
			// holds; the callers run it again after NotBusy to get the real answer.
			if (IsBusy)

			{

				HasRecords = true;

				return;

			}



			// A null Extrato (nothing filtered yet) and an empty one both give false.
			HasRecords = Extrato != null && Extrato.Count > 0;

		}



        public async Task Inicializar()
        {

            // Skips a second call while a load is running, so overlapping calls cannot interleave
            // their busy and loading state.
            if (IsBusy)
            {
                return;
            }

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // Passing false also makes the loader show and hide its own indicator, nested
                // inside the one shown here.
                await CarregarExtratoTickets(false);
                // An empty filter keeps every item, because every string contains the empty
                // string; only the selected status can then narrow the list.
                await FiltrarExtrato(string.Empty);

                HideLoading();
                NotBusy();

                SetHasRecords();
            }
            catch (AppException e)
            {
                HideLoading();
                NotBusy();

                // The alert and the page pop are queued on the main thread, and the pop waits
                // until the user dismisses the alert.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", e.Message, "OK");
                    await NavigationService.PopAsync();
                });
            }
            catch (Exception)
            {
                // Other exceptions still clear the loading and busy state before propagating, so
                // the screen is not left locked.
                HideLoading();
                NotBusy();
                throw;
            }
        }



        private async Task CarregarExtratoTickets(bool isRefreshing)
		{

			try

			{

				// When refreshing, the pull-to-refresh indicator is already showing, so the
				// loading overlay is skipped.
				if (!isRefreshing)

				{

					ShowLoading("Carregando...");

				}

                IEnumerable<ItemExtratoTicketDTO> extrato = null;

                if (IsBarcas)
                {
                    // The Barcas call also needs the card type id from the first ParametrosBarcas
                    // entry.
                    extrato = await _ticketServices.ExtratoTicketsBarcas(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host, GlobalResources.Current.Praca.RawDescriptografado, GlobalResources.Current.Usuario.usuarioId, GlobalResources.Current.ParametrosBarcas.FirstOrDefault().tipoCartaoHoraMarcadaId);
                }
                else
                {
                    extrato = await _ticketServices.ExtratoTicketsOnibus(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host, GlobalResources.Current.Praca.RawDescriptografado, GlobalResources.Current.Usuario.usuarioId);
                }
                // Copies the result into a new list, so later filtering works on a snapshot; a
                // null result makes the List constructor throw.
                ExtratoBruto = new List<ItemExtratoTicketDTO>(extrato);



                if (!isRefreshing)

				{

					HideLoading();

				}

			}

			catch(Exception ex)

			{

				if (!isRefreshing)

				{

					HideLoading();

				}



				throw ex;

			}

		}



		public async Task CarregarListaStatusFiltro()
		{
			try
			{
				var lista = new List<StatusExtratoTicketEnum>();

				lista.Add(StatusExtratoTicketEnum.Todos);

				lista.Add(StatusExtratoTicketEnum.SOLD);

				lista.Add(StatusExtratoTicketEnum.USED);

				lista.Add(StatusExtratoTicketEnum.EXPIRED);

				lista.Add(StatusExtratoTicketEnum.REPAYED);

				ListaStatusFiltro = new ObservableCollection<StatusExtratoTicketEnum>(lista);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}



		private async Task FiltrarExtrato(string filtro)

		{

			try

			{

                await Task.Run(() =>

				{

                    var converterCodigo = new LinhaExtratoTicketCodigoConverter();

                    var converterStatus = new StatusExtratoTicketDescricaoConverter();

                    // The match is case-insensitive and keeps an item if the text appears in any
                    // field: converted line code, sale date as dd/MM/yyyy, converted status
                    // description, value formatted as currency in the current culture, or card
                    // type description. The constant label also counts, so a filter such as "vend"
                    // keeps every item.
                    var lista = ExtratoBruto.Where(

                        e =>

                            converterCodigo.Convert(e, null, null, null).ToString().ToLower().Contains(filtro.ToLower()) ||

                            "Vendido em:".ToLower().Contains(filtro.ToLower()) ||

                            e.saleDate.ToString("dd/MM/yyyy").ToLower().Contains(filtro.ToLower()) ||

                            converterStatus.Convert(e, null, null, null).ToString().ToLower().Contains(filtro.ToLower()) ||

                            e.value.ToString("C").ToLower().Contains(filtro.ToLower()) ||

                            e.cardType.cardTypeDescription.ToLower().Contains(filtro.ToLower())

                    );



                    if (StatusFiltro != null && StatusFiltro.Codigo != StatusExtratoTicketEnum.Todos.Codigo)

					{

						lista = lista?.Where(e => e.status != null && e.status == StatusFiltro.Descricao);

					}



					// The Where query is lazy; it is evaluated here, still on the pool thread,
					// when the collection is built.
					Extrato = new ObservableCollection<ItemExtratoTicketDTO>(lista);

				});

			}

			catch (Exception ex)

			{

				throw ex;

			}

		}



        private ICommand _detalheCommand;

        /// <summary>
        /// Each command is created on first access and cached, so the view always binds to the same
        /// instance.
        /// </summary>
        public ICommand DetalheCommand => _detalheCommand ?? (_detalheCommand = new Command(async () => await ExecuteDetalheCommand()));

        /// <summary>
        /// Does nothing here; subclasses can override it to open an item's details.
        /// </summary>
        public virtual async Task ExecuteDetalheCommand() { }



        private ICommand _refreshCommand;

        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new Command(async () => await ExecuteRefreshCommand()));



        /// <summary>
        /// Unlike the other commands this has no IsBusy guard and uses the refreshing state instead
        /// of the loading overlay.
        /// </summary>
        public virtual async Task ExecuteRefreshCommand()

        {

            try

            {

                Refreshing();

                await CarregarExtratoTickets(true);
                // Reapplies the text currently held in Filtro after reloading, treating null as an
                // empty filter.
                await FiltrarExtrato(Filtro ?? string.Empty);

                NotRefreshing();



                SetHasRecords();

            }

            catch (AppException e)

            {

                // Only AppException is handled here; the refresh state is still cleared and
                // HasRecords recomputed before the alert.
                NotRefreshing();

                SetHasRecords();



                Device.BeginInvokeOnMainThread(async () =>

                {

                    await DisplayAlertAsync("Atenção!", e.Message, "OK");

                });

            }

        }



        private ICommand _filtroCommand;

        public ICommand FiltroCommand => _filtroCommand ?? (_filtroCommand = new Command(async (obj) => await ExecuteFiltroCommand(obj)));



        public virtual async Task ExecuteFiltroCommand(object obj)

        {

            if (IsBusy)

            {

                return;

            }



            try

            {

                ShowLoading("Carregando...");

                Busy();



                #region Lógica interna do Comando, abaixo podemos colocar código para validações, chamadas externas e coisas do tipo.



				// The command parameter carries the search text; null becomes an empty filter,
				// which keeps all items.
				var filtro = obj?.ToString() ?? string.Empty;

                await FiltrarExtrato(filtro);



                // The keyboard is hidden on the main thread once filtering has finished.
                Device.BeginInvokeOnMainThread(() => {

					_keyboardHelper.HideKeyboard();

				});



				#endregion



				HideLoading();

                NotBusy();



                SetHasRecords();

            }

            catch (AppException e)

            {

                HideLoading();

                NotBusy();



                SetHasRecords();



                Device.BeginInvokeOnMainThread(async () =>

                {

                    await DisplayAlertAsync("Atenção!", e.Message, "OK");

                });

            }

        }



		private ICommand _filtroStatusCommand;

		public ICommand FiltroStatusCommand => _filtroStatusCommand ?? (_filtroStatusCommand = new Command(async () => await ExecuteFiltroStatusCommand()));



		public virtual async Task ExecuteFiltroStatusCommand()

		{

			if (IsBusy)

			{

				return;

			}



			try

			{

				ShowLoading("Carregando...");

				Busy();



				#region Lógica interna do Comando, abaixo podemos colocar código para validações, chamadas externas e coisas do tipo.



				// Refilters with empty text, so only the newly selected StatusFiltro narrows the
				// list; typed search text is not applied.
				await FiltrarExtrato(string.Empty);



				#endregion



				HideLoading();

				NotBusy();



				SetHasRecords();

			}

			catch (AppException e)

			{

				HideLoading();

				NotBusy();



				SetHasRecords();



				Device.BeginInvokeOnMainThread(async () =>

				{

					await DisplayAlertAsync("Atenção!", e.Message, "OK");

				});

			}

		}

	}

}
