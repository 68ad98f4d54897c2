/*
 * Drives the appointment step of a student re-registration flow, using the photo, school, card,
 * documents and period handed over by the previous screen. The constructor stores those values and
 * synchronously resolves the navigation and re-registration services. Inicializar must then be
 * awaited to load the service points, because the place picker receives ListaPostoAtendimento as
 * it stands when the command runs. Place, date and time are picked in order through popups. Each
 * popup's OnSelected handler writes Local, Data or Horario, clears the choices that depend on it,
 * and closes the popup. The forward command builds the summary screen only when all three choices
 * are set.
 */
using Autofac;
using Melnoza.BrinoTra.Application.ViewModel.Calendario;
using Melnoza.BrinoTra.Application.ViewModel.Endereco;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    /// <summary>
    /// Every notifying setter here skips OnPropertyChanged when Equals reports the value unchanged,
    /// so assigning the same value again raises nothing.
    /// </summary>
    public class AgendamentoViewModel : NavigationViewModel
    {
        #region ServicesDependencyInjection
        /// <summary>
        /// Assigned in InitializeIoC and used only by CarregarPostosAtendimento.
        /// </summary>
        private IRecadastramentoService _recadastramentoService;
        #endregion

        #region Propriedades
        private OrganizacaoDTO _escola;
        public OrganizacaoDTO Escola
        {
            get { return _escola; }
            set
            {
                if (Equals(_escola, value))
                    return;

                _escola = value;
                OnPropertyChanged();
            }
        }

        private CartaoDTO _cartao;
        public CartaoDTO Cartao
        {
            get { return _cartao; }
            set
            {
                if (Equals(_cartao, value))
                    return;

                _cartao = value;
                OnPropertyChanged();
            }
        }

        private byte[] _foto;
        public byte[] Foto
        {
            get { return _foto; }
            set
            {
                // For byte[] Equals compares references, so a different array with identical
                // content still raises a notification.
                if (Equals(_foto, value))
                    return;

                _foto = value;
                OnPropertyChanged();
            }
        }

        private ICollection<RecDocumentoDTO> _listaDocumentos;
        public ICollection<RecDocumentoDTO> ListaDocumentos
        {
            get { return _listaDocumentos; }
            set
            {
                if (Equals(_listaDocumentos, value))
                    return;

                _listaDocumentos = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not bound to the view and raises no notification. Its id filters the service-point
        /// query, and the whole object is passed on to the summary screen.
        /// </summary>
        private ParametrosRecEstudantilDTO PeriodoRec;

        private PostoAtendimentoDTO _localSelecionado;
        public PostoAtendimentoDTO Local
        {
            get { return _localSelecionado; }
            set
            {
                if (Equals(_localSelecionado, value))
                    return;

                _localSelecionado = value;
                OnPropertyChanged();
            }
        }

        private bool _localDetalhesSelecionado;
        /// <summary>
        /// A flag kept apart from Local. The place handler sets it true only for a posto with a
        /// positive id, and the view can use it to show the place details.
        /// </summary>
        public bool LocalSelecionado
        {
            get { return _localDetalhesSelecionado; }
            set
            {
                if (_localDetalhesSelecionado == value)
                    return;

                _localDetalhesSelecionado = value;
                OnPropertyChanged();
            }
        }

        private DateTime? _dataSelecionada;
        public DateTime? Data
        {
            get { return _dataSelecionada; }
            set
            {
                if (Equals(_dataSelecionada, value))
                    return;

                _dataSelecionada = value;
                OnPropertyChanged();
            }
        }

        private bool _dataDetalhesSelecionado;
        /// <summary>
        /// Set by the calendar handler, and reset to false whenever a new place is chosen.
        /// </summary>
        public bool DataSelecionada
        {
            get { return _dataDetalhesSelecionado; }
            set
            {
                if (_dataDetalhesSelecionado == value)
                    return;

                _dataDetalhesSelecionado = value;
                OnPropertyChanged();
            }
        }

        private PeriodoPostoAtendimentoDTO _horarioSelecionado;
        public PeriodoPostoAtendimentoDTO Horario
        {
            get { return _horarioSelecionado; }
            set
            {
                if (Equals(_horarioSelecionado, value))
                    return;

                _horarioSelecionado = value;
                OnPropertyChanged();
            }
        }

        private bool _horarioDetalhesSelecionado;
        /// <summary>
        /// Set when a time slot is picked, and reset to false whenever the place or the date
        /// changes.
        /// </summary>
        public bool HorarioSelecionado
        {
            get { return _horarioDetalhesSelecionado; }
            set
            {
                if (_horarioDetalhesSelecionado == value)
                    return;

                _horarioDetalhesSelecionado = value;
                OnPropertyChanged();
            }
        }

        private ICollection<PostoAtendimentoDTO> _listaPostoAtendimento;
        public ICollection<PostoAtendimentoDTO> ListaPostoAtendimento
        {
            get { return _listaPostoAtendimento; }
            set
            {
                if (Equals(_listaPostoAtendimento, value))
                    return;

                _listaPostoAtendimento = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Construtor
        public AgendamentoViewModel
            (
                byte[] foto,
                OrganizacaoDTO escola,
                CartaoDTO cartao,
                ICollection<RecDocumentoDTO> listaDocumentos,
                ParametrosRecEstudantilDTO periodoRec
            )
        {
            Title = "Agendamento";

            Escola = escola;
            Cartao = cartao;
            Foto = foto;
            ListaDocumentos = listaDocumentos;
            PeriodoRec = periodoRec;
            // The backing fields already start as null, so these three assignments return early in
            // their setters and raise no notifications.
            Local = null;
            Data = null;
            Horario = null;

            // Must run before any command executes, because every command and handler uses
            // NavigationService or _recadastramentoService.
            InitializeIoC();
        }
        #endregion

        #region Metodos
        /// <summary>
        /// Call this after construction and before the place command is used. A second call made
        /// while IsBusy is set returns at once without reloading.
        /// </summary>
        public async Task Inicializar()
        {
            //VALIDAÇÃO CASO JÁ ESTEJA CARREGANDO DADOS.
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                await CarregarPostosAtendimento();

                // The finally block repeats these two calls, so the loading indicator and busy
                // flag are cleared on success and on failure alike.
                HideLoading();
                NotBusy();

            }
            catch (Infra.Library.ExtendedException.AppException ex)
            {
                //EXIBIR MENSAGEM DE ERRO
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        /// <summary>
        /// Chama o Singleton para obter a instancia do recadastramentoService.
        /// </summary>
        void InitializeIoC()
        {
            // Wait blocks the constructor's thread until both services are resolved from the
            // container, so the fields are filled by the time the constructor returns.
            Task.Run(() =>
            {
                NavigationService = IoC.IoCContainer.Container.Resolve<Infra.Application.Navigation.INavigationService>();
                _recadastramentoService = IoC.IoCContainer.Container.Resolve<IRecadastramentoService>();
            }).Wait();
        }

        private async Task CarregarPostosAtendimento()
        {
            try
            {
                // The connection credentials, URL, database and host come from the global
                // resources of the logged-in user, and the query is narrowed to the current
                // re-registration period id.
                var listaPosto = await _recadastramentoService.ConsultarPostosAtendimento
                                    (
                                        Resources.GlobalResources.Current.ParametrosCas.CasUsername,
                                        Resources.GlobalResources.Current.ParametrosCas.CasPassword,
                                        Resources.GlobalResources.Current.ParametrosCas.CasUrl,
                                        Resources.GlobalResources.Current.ParametrosCas.CasDatabase,
                                        Resources.GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                                        PeriodoRec.id
                                    );

                // Wraps the result in an ObservableCollection, so the bound view gets a new
                // collection instance on each load.
                ListaPostoAtendimento = new System.Collections.ObjectModel.ObservableCollection<PostoAtendimentoDTO>(listaPosto);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Commands
        #region Escolher Local
        ICommand _escolherLocalCommand;
        public ICommand EscolherLocalCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards. The other commands below follow the same pattern.
                return _escolherLocalCommand ?? (_escolherLocalCommand = new Command(async () => await ExecuteEscolherLocalCommand()));
            }
        }

        public virtual async Task ExecuteEscolherLocalCommand()
        {
            var localPostoVM = new AgendamentoLocalViewModel(ListaPostoAtendimento);
            // A new popup view model is built on each execution, and its selection event is wired
            // to the handler that updates Local.
            localPostoVM.OnSelected += LocalPostoVM_OnSelected;

            // The push is queued on the main thread, so this method returns before the popup
            // appears.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PushPopupAsync(localPostoVM);
            });
        }
        #endregion

        #region Escolher Data
        ICommand _escolherDataCommand;
        public ICommand EscolherDataCommand
        {
            get
            {
                return _escolherDataCommand ?? (_escolherDataCommand = new Command(async () => await ExecuteEscolherDataCommand()));
            }
        }

        public virtual async Task ExecuteEscolherDataCommand()
        {
            // A missing place, or one whose id is 0, stops the flow with an alert and opens no
            // calendar.
            if (Local == null || Local.id == 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", "Selecione o local.", "OK");
                });
                return;
            }

            // The calendar range runs from the earliest slot start to the latest slot end. Min and
            // Max need at least one entry in Atendimentos.
            var dataMin = Local.Atendimentos.Min(l => l.inicioAtendimento);
            var dataMax = Local.Atendimentos.Max(l => l.fimAtendimento);
            var dataDisponiveis = new List<DateTime>();

            // Duplicates are dropped only on an exact DateTime match. Two slots on the same day
            // that start at 09:00 and 10:00 are both added to the list.
            foreach (var item in Local.Atendimentos)
            {
                var dataItem = item.inicioAtendimento;
                if (!dataDisponiveis.Contains(dataItem))
                    dataDisponiveis.Add(dataItem);
            }


            var calendarioVM = new CalendarioViewModel(dataMin, dataMax, dataDisponiveis);
            calendarioVM.OnSelected += CalendarioVM_OnSelected;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PushPopupAsync(calendarioVM);
            });
        }
        #endregion

        #region Escolher Horario
        ICommand _escolherHorarioCommand;
        public ICommand EscolherHorarioCommand
        {
            get
            {
                return _escolherHorarioCommand ?? (_escolherHorarioCommand = new Command(async () => await ExecuteEscolherHorarioCommand()));
            }
        }

        public virtual async Task ExecuteEscolherHorarioCommand()
        {
            if (Local == null || !Data.HasValue)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", "Verifique se os campos Local e Data estão preenchidos.", "OK");
                });
                return;
            }

            // A slot is kept when both its start and its end, converted to local time, fall
            // between 00:00:00 and 23:59:59 of the chosen day. For example, a slot from 09:00 to
            // 10:00 local on that day is kept, while a slot from 23:30 to 00:30 is dropped because
            // its end lands on the next day.
            var listaHorario = Local.Atendimentos.Where(a =>
                    (a.inicioAtendimento.UTCToLocalTime(System.Globalization.CultureInfo.CurrentCulture) >= new DateTime(Data.Value.Year, Data.Value.Month, Data.Value.Day, 0, 0, 0)
                    && a.fimAtendimento.UTCToLocalTime(System.Globalization.CultureInfo.CurrentCulture) <= new DateTime(Data.Value.Year, Data.Value.Month, Data.Value.Day, 23, 59, 59))).ToList();

            var horarioVM = new AgendamentoHorarioViewModel(listaHorario);
            horarioVM.OnSelected += HorarioVM_OnSelected;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PushPopupAsync(horarioVM);
            });
        }
        #endregion

        #region NavigateBack
        ICommand _navigateBackCommand;
        public ICommand NavigateBackCommand
        {
            get
            {
                return _navigateBackCommand ?? (_navigateBackCommand = new Command(async () => await ExecuteNavigateBackCommand()));
            }
        }

        public virtual async Task ExecuteNavigateBackCommand()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PopAsync();
            });
        }
        #endregion

        #region NavigateFoward
        ICommand _navigateFowardCommand;
        public ICommand NavigateFowardCommand
        {
            get
            {
                return _navigateFowardCommand ?? (_navigateFowardCommand = new Command(async () => await ExecuteNavigateFowardCommand()));
            }
        }

        public virtual async Task ExecuteNavigateFowardCommand()
        {
            if (Local != null)
            {
                if (Data.HasValue && Horario != null)
                {
                    // Looks up the place again in the loaded list by id and forwards that instance
                    // to the summary, rather than the Local reference itself.
                    var localSelecionado = ListaPostoAtendimento.FirstOrDefault(p => p.id == Local.id);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await NavigationService.PushAsync(new ResumoViewModel(PeriodoRec, Foto, Escola, Cartao, ListaDocumentos, localSelecionado, Horario));
                    });
                    return;
                }
            }

            // Reached whenever Local, Data or Horario is missing.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlertAsync("Atenção!", "Selecione o local, data e horário de atendimento para continuar", "OK");
            });
        }
        #endregion
        #endregion

        #region Eventos

        private void LocalPostoVM_OnSelected(object sender, object selectedItem)
        {
            var postoSelecionado = selectedItem as PostoAtendimentoDTO;
            // A new pick replaces Local only when there is no place yet or when the organization
            // id differs. A posto that shares the current one's organization id leaves Local and
            // the later choices untouched.
            if (Local == null || Local.organizacao.id != postoSelecionado.organizacao.id)
            {
                Local = postoSelecionado;
                // LocalSelecionado is true only when the new place has a positive id.
                LocalSelecionado = Local != null ? Local.id > 0 : false;
                // A newly chosen place invalidates the earlier date and time, so both are cleared
                // together with their flags.
                if (LocalSelecionado)
                {
                    Data = null;
                    DataSelecionada = false;
                    Horario = null;
                    HorarioSelecionado = false;
                }
            }

            // The popup is closed whether or not the selection changed anything.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PopPopupAsync();
            });
        }

        private void CalendarioVM_OnSelected(object sender, object selectedItem)
        {
            var dataSelecionada = (DateTime)selectedItem;
            // When Data is null the comparison is false, so the first pick always applies. Picking
            // the same date again keeps the time slot already chosen.
            if (!dataSelecionada.Equals(Data))
            {
                Data = dataSelecionada;
                // Data was just given a non-null value, so this is true and any earlier time slot
                // is cleared.
                DataSelecionada = Data != null;
                if (DataSelecionada)
                {
                    Horario = null;
                    HorarioSelecionado = false;
                }
            }


            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PopPopupAsync();
            });
        }

        private void HorarioVM_OnSelected(object sender, object selectedItem)
        {
            // A selection that is not a PeriodoPostoAtendimentoDTO leaves Horario unchanged, but
            // the popup is still closed.
            var horarioSelecionado = selectedItem as PeriodoPostoAtendimentoDTO;
            if (horarioSelecionado != null)
            {
                Horario = horarioSelecionado;
                HorarioSelecionado = Horario != null;
            }


            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PopPopupAsync();
            });
        }
        #endregion
    }
}
