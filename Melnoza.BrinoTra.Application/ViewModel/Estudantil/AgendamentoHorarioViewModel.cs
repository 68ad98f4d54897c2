/*
 * Backs a popup where the user picks a time slot from a list of attendance periods. The
 * constructor copies the given periods into an observable collection sorted by inicioAtendimento,
 * so the bound list shows them in start order. A list tap goes through SelecionarCommand, which
 * stores the tapped item in PeriodoPostoAtendimento and raises OnSelected with it, so the
 * subscriber decides what happens next. CancelarCommand closes the popup through the navigation
 * service, which a background task started by the constructor resolves from the IoC container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System.Windows.Input;
using Xamarin.Forms;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    public class AgendamentoHorarioViewModel : NavigationViewModel
    {
        #region Delegates
        /// <summary>
        /// Raised with the chosen period only when the tapped item is a PeriodoPostoAtendimentoDTO;
        /// the sender is this view model.
        /// </summary>
        public event OnSelectedEventArgs OnSelected;
        #endregion

        #region Properties

        private ObservableCollection<PeriodoPostoAtendimentoDTO> _periodosPostoAtendimento;

        public ObservableCollection<PeriodoPostoAtendimentoDTO> PeriodosPostoAtendimento
        {
            get => _periodosPostoAtendimento;
            set
            {
                // Assigning a value equal to the current one raises no change notification, so
                // bindings are not refreshed for nothing.
                if (Equals(_periodosPostoAtendimento, value))
                    return;

                _periodosPostoAtendimento = value;

                OnPropertyChanged(nameof(PeriodosPostoAtendimento));
            }
        }

        private PeriodoPostoAtendimentoDTO _periodoPostoAtendimento;

        public PeriodoPostoAtendimentoDTO PeriodoPostoAtendimento
        {
            get => _periodoPostoAtendimento;
            set
            {
                if (Equals(_periodoPostoAtendimento, value))
                    return;

                _periodoPostoAtendimento = value;

                OnPropertyChanged(nameof(PeriodoPostoAtendimento));
            }
        }
        #endregion

        #region Constructors
        public AgendamentoHorarioViewModel(ICollection<PeriodoPostoAtendimentoDTO> periodosPostoAtendimento) : base()
        {
            Title = "Selecione o horário";

            InitializeIoC();

            // Sorting happens once here, and items added to the collection later are not
            // reordered. Periods starting at 14:00, 08:00 and 10:00 are listed as 08:00, 10:00,
            // 14:00.
            PeriodosPostoAtendimento =
                new ObservableCollection<PeriodoPostoAtendimentoDTO>(
                    periodosPostoAtendimento.OrderBy(p => p.inicioAtendimento));
        }

        private void InitializeIoC()
        {
            // The constructor does not wait for this task, so NavigationService is assigned on a
            // thread-pool thread at some point after construction.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            });
        }

        #endregion

        public async Task Inicializar()
        {
            // If a call already has the view model busy, this call returns at once without
            // touching the loading state.
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                HideLoading();

                NotBusy();
            }
            catch (AppException ex)
            {
                // The alert is posted to the main thread and is not awaited, so the method goes on
                // to the finally block at once.
                Device.BeginInvokeOnMainThread(async () =>
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
            finally
            {
                // The finally block runs after success and after a caught AppException, so the
                // loading indicator and busy flag end up cleared either way.
                HideLoading();
                NotBusy();
            }
        }

        private ICommand _selecionarCommand;

        /// <summary>
        /// The command is created on first access and cached, so every binding gets the same
        /// instance.
        /// </summary>
        public ICommand SelecionarCommand => _selecionarCommand ?? (_selecionarCommand = new Command<object>(async (obj) => await ExecuteSelecionarCommand(obj)));
        public virtual async Task ExecuteSelecionarCommand(object obj)
        {
            // The parameter is expected to be the ItemTappedEventArgs of a list tap. The `as` cast
            // on Item gives null when the tapped item is not a period.
            var item = obj as ItemTappedEventArgs;

            PeriodoPostoAtendimento = item.Item as PeriodoPostoAtendimentoDTO;

            // A null selection shows a prompt instead of raising OnSelected.
            if (PeriodoPostoAtendimento == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await DisplayAlertAsync("Atenção!", "Selecione o horário."));
            }
            else
            {
                OnSelected?.Invoke(this, PeriodoPostoAtendimento);
            }
        }

        private ICommand _cancelarCommand;
        public ICommand CancelarCommand => _cancelarCommand ?? (_cancelarCommand = new Command(async () => await ExecuteCancelarCommand()));
        public virtual async Task ExecuteCancelarCommand()
        {
            // The popup is popped on the main thread, and this method returns before the pop
            // completes.
            Device.BeginInvokeOnMainThread(async () => await NavigationService.PopPopupAsync());
        }
    }
}
