/*
 * Shows the signed-in user's recharge orders and lets them filter the list or open payment for an
 * order still awaiting it. Orders are fetched once into PedidosBruto, and FiltrarPedidos builds
 * the bound Pedidos list from it by text and by StatusFiltro. Inicializar and the refresh command
 * reload the orders, while the text and status commands only filter again. Most entry points
 * return early while IsBusy is set. For an order awaiting payment, the detail command pushes a
 * card or PIX payment screen and listens for its approval events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.Converter;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Pagamento;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Melnoza.BrinoTra.Infra.Platform.Tools;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
	/// <summary>
	/// Keeps two order lists: the unfiltered service result and the filtered collection the view
	/// binds to. Each filter replaces Pedidos with a new collection instead of changing the old
	/// one.
	/// </summary>
	public class PedidosUsuarioViewModel : NavigationViewModel, INotifyPropertyChanged
	{
		protected IRecargaServices _recargaServices;
		protected IPagamentoServices _pagamentoServices;
		protected IKeyboardHelper _keyboardHelper;

		private IDevice device;
		private IEnumerable<PedidoDTO> _pedidosBruto;
		private ObservableCollection<PedidoDTO> _pedidos;
		private PedidoDTO _pedido;
		private ObservableCollection<StatusPedidoRecargaEnum> _listaStatusFiltro;
		private StatusPedidoRecargaEnum _statusFiltro;
		private string _filtro;
		private FormasPagamentoDTO _formaPagamento;
		private ObservableCollection<FormasPagamentoDTO> _formasPagamento;
		private bool _searchBarIOS10OrMinorVisible;
		private IntegradorPagamentoEnum integradorPagamento;

		/// <summary>
		/// Set once in the constructor and used only by MinimizeApp.
		/// </summary>
		private IDevice _device
		{
			get => device;
			set
			{
				if (Equals(device, value)) return;
				device = value;
				OnPropertyChanged(nameof(_device));
			}
		}

		/// <summary>
		/// Unfiltered orders from the last CarregarPedidos call. FiltrarPedidos calls Where on it
		/// directly, so a load must complete before any filter runs.
		/// </summary>
		private IEnumerable<PedidoDTO> PedidosBruto
		{
			get => _pedidosBruto;
			set
			{
				if (Equals(_pedidosBruto, value)) return;
				_pedidosBruto = value;
				OnPropertyChanged(nameof(PedidosBruto));
			}
		}

		public ObservableCollection<PedidoDTO> Pedidos
		{
			get => _pedidos;
			set
			{
				if (Equals(_pedidos, value)) return;
				_pedidos = value;
				OnPropertyChanged(nameof(Pedidos));
			}
		}
		
		/// <summary>
		/// The order the user selected. ExecuteDetalheCommand reads its Status and charging without
		/// a null check, so it must be set before DetalheCommand runs.
		/// </summary>
		public PedidoDTO Pedido
		{
			get => _pedido;
			set
			{
				if (Equals(_pedido, value)) return;
				_pedido = value;
				OnPropertyChanged(nameof(Pedido));
			}
		}

		public ObservableCollection<StatusPedidoRecargaEnum> ListaStatusFiltro
		{
			get => _listaStatusFiltro;
			set
			{
				if (Equals(_listaStatusFiltro, value)) return;
				_listaStatusFiltro = value;
				OnPropertyChanged(nameof(ListaStatusFiltro));
			}
		}

		public StatusPedidoRecargaEnum StatusFiltro
		{
			get => _statusFiltro;
			set
			{
				if (Equals(_statusFiltro, value)) return;
				_statusFiltro = value;
				OnPropertyChanged(nameof(StatusFiltro));
			}
		}

		/// <summary>
		/// Compared ordinally, so a change in letter case alone still raises a change notification.
		/// </summary>
		public string Filtro
		{
			get => _filtro;
			set
			{
				if (string.Equals(_filtro, value, StringComparison.Ordinal)) return;
				_filtro = value;
				OnPropertyChanged(nameof(Filtro));
			}
		}

		public FormasPagamentoDTO FormaPagamento
		{
			get => _formaPagamento;
			set
			{
				if (Equals(_formaPagamento, value)) return;
				_formaPagamento = value;
				OnPropertyChanged(nameof(FormaPagamento));
			}
		}

		public ObservableCollection<FormasPagamentoDTO> FormasPagamento
		{
			get => _formasPagamento;
			set
			{
				if (Equals(_formasPagamento, value)) return;
				_formasPagamento = value;
				OnPropertyChanged(nameof(FormasPagamento));
			}
		}

		/// <summary>
		/// Computed once in the constructor from PlatformTools.CheckiOSSystemVersion(10, 3).
		/// </summary>
		public bool SearchBarIOS10OrMinorVisible
		{
			get => _searchBarIOS10OrMinorVisible;
			set
			{
				if (_searchBarIOS10OrMinorVisible == value) return;
				_searchBarIOS10OrMinorVisible = value;
				OnPropertyChanged(nameof(SearchBarIOS10OrMinorVisible));
			}
		}
		
		/// <summary>
		/// Chosen in ExecuteDetalheCommand from the matching payment form and passed to the card
		/// payment screen. If no form matches, it keeps its earlier value.
		/// </summary>
		private IntegradorPagamentoEnum _integradorPagamento
		{
			get => integradorPagamento;
			set
			{
				if (Equals(integradorPagamento, value)) return;
				integradorPagamento = value;
				OnPropertyChanged(nameof(_integradorPagamento));
			}
		}

		/// <summary>
		/// Services are resolved on a pool thread, and Wait() blocks until they are assigned, so
		/// they are ready when the constructor returns. A resolution failure surfaces as an
		/// AggregateException from Wait().
		/// </summary>
		public PedidosUsuarioViewModel()
		{
			Title = "Pedidos do Usuário";

			Task.Run(() =>
			{
				NavigationService = IoCContainer.Container.Resolve<INavigationService>();
				_recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
				_keyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();
				_device = IoCContainer.Container.Resolve<IDevice>();
			}).Wait();
			
			SearchBarIOS10OrMinorVisible = PlatformTools.CheckiOSSystemVersion(10, 3);
		}
		
		public void MinimizeApp()
		{
			_device.MinimizeApp();
		}

		/// <summary>
		/// HasRecords stays true while busy. Otherwise it is true only when Pedidos is non-null
		/// with at least one item, so 0 orders gives false.
		/// </summary>
		protected override void SetHasRecords()
		{
			if (IsBusy) HasRecords = true;
			else HasRecords = Pedidos != null && Pedidos.Count > 0;
		}

		/// <summary>
		/// The order of steps matters: orders are loaded first, then the status choices, then a
		/// filter with empty text copies every order into Pedidos. CarregarPedidos gets true so it
		/// does not show a second loading indicator. On any failure the alert is shown and the page
		/// is popped.
		/// </summary>
		public async Task Inicializar()
		{
			if (IsBusy) { return; }

			try
			{
				ShowLoading("Carregando...");
				Busy();
				SetHasRecords();

				await CarregarPedidos(true);
				await CarregarListaStatusFiltro();
				await FiltrarPedidos(string.Empty);

				HideLoading();
				NotBusy();
				SetHasRecords();
			}
			catch (Exception ex)
			{
				HideLoading();
				NotBusy();
				SetHasRecords();

				Device.BeginInvokeOnMainThread(async () =>
				{
					await DisplayAlertAsync("Atenção!", ex.Message, "OK");
					await NavigationService.PopAsync();
				});
			}
		}

		public async Task CarregarListaStatusFiltro()
		{
			try
			{
				List<StatusPedidoRecargaEnum> lista = new List<StatusPedidoRecargaEnum>();
				lista.Add(StatusPedidoRecargaEnum.Todos);
				lista.Add(StatusPedidoRecargaEnum.AguardandoPagamento);
				lista.Add(StatusPedidoRecargaEnum.AguardandoAtendimento);
				lista.Add(StatusPedidoRecargaEnum.Atendido);
				lista.Add(StatusPedidoRecargaEnum.Efetivado);
				ListaStatusFiltro = new ObservableCollection<StatusPedidoRecargaEnum>(lista);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		
		/// <summary>
		/// With isRefreshing set to true, the method neither shows nor hides a loading indicator,
		/// and the caller owns that. With false, the finally block hides the indicator it showed,
		/// even if the call fails.
		/// </summary>
		private async Task CarregarPedidos(bool isRefreshing)
		{
			try
			{
				if (!isRefreshing)
				{
					ShowLoading("Carregando...");
				}

				// Requests the four listed statuses for the current user. The host comes from the
				// user's recharge settings, and the place value comes from the decrypted global
				// resources.
				PedidosBruto =
					await _recargaServices.ListarTodosPedidos(
						GlobalResources.Current.Usuario.funcionalidade.recarga.host,
						GlobalResources.Current.Praca.RawDescriptografado, GlobalResources.Current.Usuario.usuarioId,
						null, new StatusPedidoRecargaEnum[]
							{
								StatusPedidoRecargaEnum.AguardandoAtendimento,
								StatusPedidoRecargaEnum.Atendido,
								StatusPedidoRecargaEnum.AguardandoPagamento,
								StatusPedidoRecargaEnum.Efetivado
							});
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (!isRefreshing)
				{
					HideLoading();
				}
			}
		}
		
		/// <summary>
		/// An order matches when the lower-cased filter appears in its converted date, its value
		/// formatted as currency, or its status description. Contains("") is always true, so an
		/// empty filter keeps every order. filtro must not be null, because it is lower-cased
		/// without a check. All callers pass a non-null string.
		/// </summary>
		private async Task FiltrarPedidos(string filtro)
		{
			try
			{
				await Task.Run(() =>
				{
					DataPedidoRecargaConverter dataPedidoConverter = new DataPedidoRecargaConverter();
					StatusPedidoRecargaDescricaoConverter statusPedidoRecargaDescricaoConverter = new StatusPedidoRecargaDescricaoConverter();
					
					var list = PedidosBruto
														 .Where(p =>
														 dataPedidoConverter.Convert(p.DataPedido, null, null, null).ToString().ToLower().Contains(filtro.ToLower()) ||
														 p.Valor.ToString("C").ToLower().Contains(filtro.ToLower()) ||
														 statusPedidoRecargaDescricaoConverter.Convert(p, null, null, null).ToString().ToLower().Contains(filtro.ToLower()));

					if (StatusFiltro != null)
					{
						if (StatusFiltro.Codigo != StatusPedidoRecargaEnum.Todos.Codigo)
						{
							list = list?.Where(p => p.Status != null && p.Status.Equals(StatusFiltro.Alias));
						}
					}

					// Assigned inside Task.Run, so the change notification is raised from a pool
					// thread.
					Pedidos = new ObservableCollection<PedidoDTO>(list);
				});
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		
		private ICommand _filtroCommand;
		public ICommand FiltroCommand => _filtroCommand ?? (_filtroCommand = new Command(async obj => { await ExecuteFiltroCommand(obj); }));
		
		public virtual async Task ExecuteFiltroCommand(object obj)
		{
			if (IsBusy) { return; }

			try
			{
				ShowLoading("Carregando...");
				Busy();
				SetHasRecords();
				// A null parameter becomes an empty string, which keeps every order before the
				// status filter.
				string filtro = obj?.ToString() ?? string.Empty;
				await FiltrarPedidos(filtro);
				// The keyboard is hidden on the main thread because this code may resume on
				// another thread.
				Device.BeginInvokeOnMainThread(() => {
					_keyboardHelper.HideKeyboard();
				});
				HideLoading();
				NotBusy();
				SetHasRecords();
			}
			catch (AppException ex)
			{
				HideLoading();
				NotBusy();
				SetHasRecords();

				Device.BeginInvokeOnMainThread(async () =>
				{
					await DisplayAlertAsync("Atenção!", ex.Message, "OK");
				});
			}
		}

		private ICommand _filtroStatusCommand;
		public ICommand FiltroStatusCommand => _filtroStatusCommand ?? (_filtroStatusCommand = new Command(async () => { await ExecuteFiltroStatusCommand(); }));
		
		/// <summary>
		/// Filters again with empty text, so a status change drops any text filter that was typed
		/// earlier.
		/// </summary>
		public virtual async Task ExecuteFiltroStatusCommand()
		{
			if (IsBusy) { return; }

			try
			{
				ShowLoading("Carregando...");
				Busy();
				SetHasRecords();
				await FiltrarPedidos(string.Empty);
				HideLoading();
				NotBusy();
				SetHasRecords();
			}
			catch (AppException ex)
			{
				HideLoading();
				NotBusy();
				SetHasRecords();

				Device.BeginInvokeOnMainThread(async () =>
				{
					await DisplayAlertAsync("Atenção!", ex.Message, "OK");
				});
			}
		}

		private ICommand _refreshCommand;
		public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new Command(async () => { await ExecuteRefreshCommand(); }));
		
		/// <summary>
		/// Does not check IsBusy. It uses the refresh indicator instead of the loading overlay,
		/// reloads the orders, then filters with empty text.
		/// </summary>
		public virtual async Task ExecuteRefreshCommand()
		{
			try
			{
				Refreshing();
				await CarregarPedidos(true);
				await FiltrarPedidos(string.Empty);
				NotRefreshing();
				SetHasRecords();
			}
			catch (AppException ex)
			{
				NotRefreshing();
				SetHasRecords();

				Device.BeginInvokeOnMainThread(async () =>
				{
					await DisplayAlertAsync("Atenção!", ex.Message, "OK");
				});
			}
		}
		
		private ICommand _detalheCommand;
		public ICommand DetalheCommand => _detalheCommand ?? (_detalheCommand = new Command(async () => { await ExecuteDetalheCommand(); }));
		
		/// <summary>
		/// Only two statuses act. An order awaiting payment opens the card or PIX screen that
		/// matches its first charge, and an order awaiting service shows an informational alert.
		/// Any other status does nothing.
		/// </summary>
		public virtual async Task ExecuteDetalheCommand()
		{
			if (IsBusy) { return; }

			try
			{
				Busy();

				if (Pedido.Status.Equals(StatusPedidoRecargaEnum.AguardandoPagamento.Descricao))
				{
					// If the user's recharge settings are missing, the list is empty and the loop
					// below changes nothing.
					this.FormasPagamento = new ObservableCollection<FormasPagamentoDTO>(GlobalResources.Current.Usuario?.funcionalidade
					                                                                    ?.recarga?.formasPagamento ?? Enumerable.Empty<FormasPagamentoDTO>());
					// Uses only the first charge. FirstOrDefault on an empty charging list returns
					// null, and reading formaPagamento from it throws.
					var formaPagamento = FormaPagamentoEnum.GetEnumDescricao(Pedido.charging.FirstOrDefault().formaPagamento);
					foreach (FormasPagamentoDTO formaPg in this.FormasPagamento)
					{
						if (formaPg.id == formaPagamento.Codigo)
						{
							// Free-of-charge forms set no integrator.
							if(formaPg.id != FormaPagamentoEnum.LivreDeCobranca.Codigo)
								this._integradorPagamento = IntegradorPagamentoEnum.GetEnum(formaPg.integrador.id);
						}
					}
					
					// int.Parse throws FormatException if tipoPedido is not numeric. That is not
					// an AppException, so it leaves the method after NotBusy runs.
					TipoPedidoEnum tipoPedido = TipoPedidoEnum.GetEnum(int.Parse(Pedido.tipoPedido));

					// Card payment is matched against CodigoMelnoza, while PIX below is matched
					// against Descricao.
					if (Pedido.charging.FirstOrDefault().formaPagamento == FormaPagamentoEnum.CartaoCredito.CodigoMelnoza)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							CartaoCreditoViewModel vm = new CartaoCreditoViewModel(tipoPedido, formaPagamento, _integradorPagamento,
							                                                       Pedido.PedidoId, Pedido.charging.FirstOrDefault().valorCobranca);
							
							// Handlers are attached before the push so that the payment screen's
							// result reaches this view model.
							vm.OnPagamentoAprovado += OnPagamentoAprovado;
							vm.OnPagamentoNaoAprovado += OnPagamentoNaoAprovado;
							
							await NavigationService.PushAsync(vm);
						});
					}
					else if (Pedido.charging.FirstOrDefault().formaPagamento == FormaPagamentoEnum.PIX.Descricao)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							PixViewModel vm = new PixViewModel(tipoPedido, formaPagamento, Pedido.PedidoId, Pedido.charging.FirstOrDefault().valorCobranca, 
							                                   Pedido.charging.FirstOrDefault().CodPix, Pedido.charging.FirstOrDefault().ImageQr, 
							                                   Pedido.charging.FirstOrDefault().ExpirationDate, Pedido.DataPedido);
							
							vm.OnPagamentoAprovado += OnPagamentoAprovado;
							vm.OnPagamentoNaoAprovado += OnPagamentoNaoAprovado;
							
							await NavigationService.PushAsync(vm);
						});
					}
				}
				else
				{
					if (Pedido.Status.Equals(StatusPedidoRecargaEnum.AguardandoAtendimento.Descricao))
					{
						await DisplayAlertAsync("Atenção",
						                        "Aguarde o atendimento do pedido. Em caso de dúvidas entre em contato pelo Fale Conosco.");
					}
				}
			}
			catch (AppException ex)
			{
				throw ex;
			}
			finally
			{
				NotBusy();
			}
		}
		
		/// <summary>
		/// Shows an error alert and leaves navigation as it is, so the user stays on the payment
		/// screen.
		/// </summary>
		private void OnPagamentoNaoAprovado(object sender, EventArgs e)
		{
			this.DisplayErrorAlert("Atenção!", "Não foi possível confirmar o pagamento, verifique os dados e tente novamente.");
		}

		/// <summary>
		/// As an async void event handler, it is awaited by no caller, so the catch block is its
		/// only error handling. After a 500 ms wait it shows the success alert and replaces the
		/// main page with a new MainViewModel page. The catch block resets the main page in the
		/// same way.
		/// </summary>
		private async void OnPagamentoAprovado(object sender, EventArgs e)
		{
			try
			{
				await Task.Delay(500);

				ShowLoading("Confirmando o pagamento do pedido...");

				this.DisplaySuccessAlert("Sucesso!", $"O seu pedido foi pago com sucesso.");

				HideLoading();

				Device.BeginInvokeOnMainThread(async () =>
				{
					NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
				});
			}
			catch (Exception ex)
			{
				HideLoading();

				Device.BeginInvokeOnMainThread(async () =>
				{
					NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
				});
			}
		}
	}
}
