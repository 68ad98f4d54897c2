/*
 * Backs a popup where the user picks a service location from a list. The constructor copies the
 * given locations into an observable collection in their original order, and a background task
 * resolves the navigation service. A list tap goes through SelecionarCommand, which stores the
 * tapped location in LocalSelecionado and raises OnSelected with it. CancelarCommand closes the
 * popup.
 */
using System;
using System.Collections.Generic;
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
    public class AgendamentoLocalViewModel : NavigationViewModel
    {
        #region Delegates
        /// <summary>
        /// Raised with the chosen location only when the tapped item is a PostoAtendimentoDTO; the
        /// sender is this view model.
        /// </summary>
        public event OnSelectedEventArgs OnSelected;
        #endregion

        #region Properties
        private ObservableCollection<PostoAtendimentoDTO> _listaPostoAtendimento;

        public ObservableCollection<PostoAtendimentoDTO> ListaPostoAtendimento
        {
            get => _listaPostoAtendimento;
            set
            {
                // An equal value raises no PropertyChanged, which avoids redundant UI refreshes.
                if (Equals(_listaPostoAtendimento, value))
                    return;

                _listaPostoAtendimento = value;

                OnPropertyChanged(nameof(ListaPostoAtendimento));
            }
        }

        private PostoAtendimentoDTO _localSelecionado;

        public PostoAtendimentoDTO LocalSelecionado
        {
            get => _localSelecionado;
            set
            {
                if (Equals(_localSelecionado, value))
                    return;

                _localSelecionado = value;

                OnPropertyChanged(nameof(LocalSelecionado));
            }
        }
        #endregion

        #region Constructors
        public AgendamentoLocalViewModel(ICollection<PostoAtendimentoDTO> listaPostoAtendimento) : base()
        {
            Title = "Selecione o Local";

            InitializeIoC();

            // No sorting is applied here; the list keeps the order in which the caller supplied
            // the locations.
            ListaPostoAtendimento =
                new ObservableCollection<PostoAtendimentoDTO>(listaPostoAtendimento);
        }

        private void InitializeIoC()
        {
            // This task is started but not awaited, so NavigationService becomes available some
            // time after the constructor returns.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            });
        }
        #endregion

        public async Task Inicializar()
        {
            // A call made while the view model is busy returns immediately.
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
                Device.BeginInvokeOnMainThread(async () =>
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
            finally
            {
                // Because the finally block repeats these calls, HideLoading and NotBusy also run
                // when an AppException is caught.
                HideLoading();
                NotBusy();
            }
        }

        private ICommand _selecionarCommand;
        /// <summary>
        /// The command is built lazily and then reused for every access.
        /// </summary>
        public ICommand SelecionarCommand => _selecionarCommand ?? (_selecionarCommand = new Command<object>(async (obj) => await ExecuteSelecionarCommand(obj)));
        public virtual async Task ExecuteSelecionarCommand(object obj)
        {
            // The tapped item is cast to a location. Any other item type leaves LocalSelecionado
            // null, and the user is prompted instead.
            var item = obj as ItemTappedEventArgs;

            LocalSelecionado = item.Item as PostoAtendimentoDTO;

            if (LocalSelecionado == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await DisplayAlertAsync("Atenção!", "Selecione o local."));
            }
            else
            {
                OnSelected?.Invoke(this, LocalSelecionado);
            }
        }

        private ICommand _cancelarCommand;
        public ICommand CancelarCommand => _cancelarCommand ?? (_cancelarCommand = new Command(async () => await ExecuteCancelarCommand()));
        public virtual async Task ExecuteCancelarCommand()
        {
            // Dispatches the popup close to the main thread without waiting for it to finish.
            Device.BeginInvokeOnMainThread(async () => await NavigationService.PopPopupAsync());
        }

    }
}
