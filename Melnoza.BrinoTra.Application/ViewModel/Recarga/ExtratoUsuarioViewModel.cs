/*
 * Drives the user statement screen. It asks the user service for the user record, asks the top-up
 * service for that user's statement entries across four event kinds, keeps them as an unfiltered
 * set, and publishes a filtered copy in Extratos for the view. Inicializar and the refresh command
 * both load first and then filter, because filtering reads the unfiltered set. IsBusy, the loading
 * overlay and HasRecords are switched together around the initial load and the filter commands, so
 * the empty-list placeholder stays hidden while work runs. An AppException raised in these steps
 * is shown in an alert on the main thread.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections.Generic;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Forms;
using Autofac;
using System.Linq;
using System.Collections.ObjectModel;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Newtonsoft.Json.Linq;
using Melnoza.BrinoTra.Application.Converter;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    public class ExtratoUsuarioViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        protected IRecargaServices _recargaServices;
        protected IKeyboardHelper _keyboardHelper;
        private IUsuarioServices _usuarioServices;

        /// <summary>
        /// Title is set before the services are resolved; the blocking Wait keeps the constructor
        /// from returning until these four dependencies are assigned.
        /// </summary>
        public ExtratoUsuarioViewModel()
        {
            Title = "Extrato do Usuário";
            Task.Run(() =>
            {
                this.NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
                _device = IoCContainer.Container.Resolve<IDevice>();
            }).Wait();
        }

        private ObservableCollection<ExtratoUsuarioDTO> _extratos;

        /// <summary>
        /// Like the other properties here, the setter skips equal values and otherwise raises
        /// PropertyChanged; a new filter result reaches the list view by replacing Extratos with a
        /// new collection.
        /// </summary>
        public ObservableCollection<ExtratoUsuarioDTO> Extratos
        {
            get => _extratos;
            set
            {
                if (Equals(_extratos, value)) return;
                _extratos = value;
                OnPropertyChanged(nameof(Extratos));
            }
        }

        private ExtratoUsuarioDTO _extrato;

        public ExtratoUsuarioDTO Extrato
        {
            get => _extrato;
            set
            {
                if (Equals(_extrato, value)) return;
                _extrato = value;
                OnPropertyChanged(nameof(Extrato));
            }
        }

        private ObservableCollection<StatusExtratoUsuarioEnum> _listaStatusFiltro;

        public ObservableCollection<StatusExtratoUsuarioEnum> ListaStatusFiltro
        {
            get => _listaStatusFiltro;
            set
            {
                if (Equals(_listaStatusFiltro, value)) return;
                _listaStatusFiltro = value;
                OnPropertyChanged(nameof(ListaStatusFiltro));
            }
        }

        private StatusExtratoUsuarioEnum _statusFiltro;

        public StatusExtratoUsuarioEnum StatusFiltro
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
        /// Unfiltered entries from the last load; FiltrarExtrato always builds Extratos from here
        /// and never from the current Extratos.
        /// </summary>
        private IEnumerable<ExtratoUsuarioDTO> _extratoBruto;

        private IEnumerable<ExtratoUsuarioDTO> extratoBruto
        {
            get => _extratoBruto;
            set
            {
                if (Equals(_extratoBruto, value)) return;
                _extratoBruto = value;
                OnPropertyChanged(nameof(extratoBruto));
            }
        }

        private IDevice _deviceInstance;

        private IDevice _device
        {
            get => _deviceInstance;
            set
            {
                if (Equals(_deviceInstance, value)) return;
                _deviceInstance = value;
                OnPropertyChanged(nameof(_device));
            }
        }

        private ObservableCollection<CartaoDTO> _cartoes;

        public ObservableCollection<CartaoDTO> Cartoes
        {
            get => _cartoes;
            set
            {
                if (Equals(_cartoes, value)) return;
                _cartoes = value;
                OnPropertyChanged(nameof(Cartoes));
            }
        }

        private CartaoDTO _cartao;

        public CartaoDTO Cartao
        {
            get => _cartao;
            set
            {
                if (Equals(_cartao, value)) return;
                _cartao = value;
                OnPropertyChanged(nameof(Cartao));
            }
        }

        public void MinimizeApp()
        {
            _device.MinimizeApp();
        }

        /// <summary>
        /// When IsBusy is false, HasRecords follows Extratos: null or 0 items gives false, and 3
        /// items gives true.
        /// </summary>
        protected override void SetHasRecords()
        {
            //Esse if é para não mostrar no começo a imagem de "Nenhum Registro Encontrado"
            if (IsBusy)
                HasRecords = true;
            else
                HasRecords = Extratos == null ? false : Extratos.Count > 0;
        }

        public async Task Inicializar()
        {

            // Returns at once if another operation holds IsBusy, so a second call during loading
            // does nothing.
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();

                // Order matters: CarregarExtrato sets extratoBruto, and FiltrarExtrato needs it
                // non-null because LINQ Where rejects a null source.
                await CarregarExtrato(true);
                await CarregarListaStatusFiltro();
                // An empty filter text lets every entry through the text test, so Extratos starts
                // as the full list and is narrowed only if StatusFiltro is already set.
                await FiltrarExtrato(string.Empty);

                HideLoading();
                NotBusy();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                SetHasRecords();
                // The alert and PopAsync are queued on the main thread, so the page closes only
                // after the user dismisses the message.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await NavigationService.PopAsync();
                });
            }
        }

        /// <summary>
        /// Fills the status picker with a fixed list of four values in this order; it runs
        /// synchronously and calls no service.
        /// </summary>
        public async Task CarregarListaStatusFiltro()
        {
            var listaTipos = new List<StatusExtratoUsuarioEnum>();
            listaTipos.Add(StatusExtratoUsuarioEnum.EVENTO_RECARGA);
            listaTipos.Add(StatusExtratoUsuarioEnum.BLOQUEIO_PASSAGEM);
            listaTipos.Add(StatusExtratoUsuarioEnum.EVENTO_UTILIZACAO);
            listaTipos.Add(StatusExtratoUsuarioEnum.EVENTO_PDV);
            ListaStatusFiltro = new ObservableCollection<StatusExtratoUsuarioEnum>(listaTipos);
        }

        #region Commands

        private ICommand _filtroCommand;

        /// <summary>
        /// Created on first access and cached in _filtroCommand; the command parameter is forwarded
        /// to ExecuteFiltroCommand.
        /// </summary>
        public ICommand FiltroCommand => _filtroCommand ?? (_filtroCommand = new Command(async obj => await ExecuteFiltroCommand(obj)));

        /// <summary>
        /// Sets the busy state, queues a keyboard hide on the main thread, then clears the busy
        /// state without waiting for the queued work; the keyboard helper is fetched from
        /// DependencyService on each run, and its absence is only logged.
        /// </summary>
        public virtual async Task ExecuteFiltroCommand(object obj)
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();
                Device.BeginInvokeOnMainThread(() =>
                {
                    _keyboardHelper = DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.GlobalInstance);
                    if (_keyboardHelper != null)
                    {
                        Console.WriteLine("Sucesso: _keyboardHelper foi inicializado corretamente.");
                        _keyboardHelper.HideKeyboard();
                    }
                    else
                    {
                        Console.WriteLine("Erro: _keyboardHelper está null!");
                    }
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
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }
        private async Task CarregarExtrato(bool isRefreshing)
        {
            try
            {

                // Looks up the user with the praça host, the decrypted praça value and the logged
                // user's id parsed as an int (Int32.Parse throws FormatException on a non-numeric
                // id), then requests the statement for that user's usuId with all four status
                // kinds.
                var usu = await _usuarioServices.ConsultarUsuPeloUss(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, Int32.Parse(GlobalResources.Current.Usuario.usuarioId));

                var items = await _recargaServices.ExtratoUsuario(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, usu.usuId.ToString(), new[] { Infra.Business.Entities.Enums.StatusExtratoUsuarioEnum.BLOQUEIO_PASSAGEM, Infra.Business.Entities.Enums.StatusExtratoUsuarioEnum.EVENTO_PDV, Infra.Business.Entities.Enums.StatusExtratoUsuarioEnum.EVENTO_RECARGA, Infra.Business.Entities.Enums.StatusExtratoUsuarioEnum.EVENTO_UTILIZACAO });
                extratoBruto = items;

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // HideLoading runs here only when isRefreshing is false; both callers in this
                // class pass true and manage the overlay themselves.
                if (!isRefreshing)
                    HideLoading();
            }

        }

        private async Task FiltrarExtrato(string filtro)
        {
            try
            {
                // Runs on a thread-pool task; the Where queries are deferred and are evaluated
                // only when the ObservableCollection constructor enumerates lista, still inside
                // this task.
                await Task.Run(() =>
                {
                    DataHoraExtratoConverter dataHoraRegistroConverter = new DataHoraExtratoConverter();
                    OrigemExtratoUsuarioConverter descricaoConverter = new OrigemExtratoUsuarioConverter();

                    // An entry passes the text test when its id is non-null, or when its converted
                    // date text or origin description contains filtro, compared in lower case;
                    // with filtro = "" Contains is true for any string.
                    var lista = extratoBruto.Where(p => p.id != null ||
                    dataHoraRegistroConverter.Convert(p.dataHora, null, null, null).ToString().ToLower().Contains(filtro.ToLower()) ||
                    (descricaoConverter.Convert(p, null, null, null).ToString()).ToLower().Contains(filtro.ToLower()));

                    // When a status is selected, lista is rebuilt from extratoBruto itself,
                    // keeping only entries whose origem equals StatusFiltro.Descricao, so the text
                    // test above no longer shapes the result.
                    if (StatusFiltro != null)
                        lista = extratoBruto?.Where(p => (p.origem) != null && (p.origem).Equals(StatusFiltro.Descricao));

                    Extratos = new ObservableCollection<ExtratoUsuarioDTO>(lista);

                });
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private ICommand _filtroStatusCommand;

        public ICommand FiltroStatusCommand => _filtroStatusCommand ?? (_filtroStatusCommand = new Command(async obj => await ExecuteFiltroStatusCommand()));

        /// <summary>
        /// Reapplies the filter with empty text, which after a new StatusFiltro selection leaves
        /// only entries of that status in Extratos.
        /// </summary>
        public virtual async Task ExecuteFiltroStatusCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();
                await FiltrarExtrato(string.Empty);
                HideLoading();
                NotBusy();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                SetHasRecords();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        private ICommand _refreshCommand;

        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
        
        /// <summary>
        /// Unlike the other commands it has no IsBusy guard and uses the pull-to-refresh state
        /// (Refreshing/NotRefreshing) instead of the loading overlay; it reloads from the services
        /// and then filters again.
        /// </summary>
        public virtual async Task ExecuteRefreshCommand()
        {
            try
            {
                Refreshing();
                await CarregarExtrato(true);
                await FiltrarExtrato(string.Empty);
                NotRefreshing();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                NotRefreshing();
                SetHasRecords();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        #endregion Commands

    }
}
