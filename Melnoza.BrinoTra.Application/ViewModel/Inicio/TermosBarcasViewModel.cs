/*
 * Backs the terms-of-use popup for the ferry service. Inicializar loads the terms text from the
 * first entry of GlobalResources.Current.ParametrosBarcas into TermosDeUso, with loading, busy and
 * record flags set around the load. AceitarCommand reports acceptance through OnSelected, and
 * VoltarCommand closes the popup through the navigation service that the constructor resolves on a
 * background task.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Application.IoC;
using Autofac;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Inicio
{
    public class TermosBarcasViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        #region Delegates
        /// <summary>
        /// Raised with the value true when the user accepts; this class raises it with no other
        /// value.
        /// </summary>
        public event OnSelectedEventArgs OnSelected;
        #endregion

        #region Properties
        private ICommand _voltarCommand;
        private ICommand _aceitarCommand;
        #endregion

        #region Constructors

        private string _termosDeUso;

        public string TermosDeUso
        {
            get => _termosDeUso;
            set
            {
                // Assigning identical text raises no PropertyChanged.
                if (string.Equals(_termosDeUso, value))
                    return;

                _termosDeUso = value;
                OnPropertyChanged(nameof(TermosDeUso));
            }
        }

        public TermosBarcasViewModel() : base()
        {
            Title = "Termos de Uso";

            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            });
        }
        #endregion

        public async Task Inicializar()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // Only the termoUso of the first ParametrosBarcas entry is shown; any later
                // entries are ignored.
                TermosDeUso = GlobalResources.Current.ParametrosBarcas.FirstOrDefault().termoUso;

                HideLoading();
                NotBusy();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                // Hides the loading indicator before the alert is posted, so the alert does not
                // appear on top of it.
                HideLoading();

                Device.BeginInvokeOnMainThread(async () =>
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
            finally
            {
                // The finally block repeats the cleanup, so the loading indicator, busy flag and
                // record state are reset after success and after a caught AppException alike.
                HideLoading();
                NotBusy();
                SetHasRecords();
            }
        }

        public ICommand VoltarCommand => _voltarCommand ?? (_voltarCommand = new Command(async () => await ExecuteVoltarCommand()));
        public virtual async Task ExecuteVoltarCommand()
        {
            // Closes the popup on the main thread; the command completes before the pop does.
            Device.BeginInvokeOnMainThread(async () => await NavigationService.PopPopupAsync());
        }

        public ICommand AceitarCommand => _aceitarCommand ?? (_aceitarCommand = new Command(async () => await ExecuteAceitarCommand()));
        public virtual async Task ExecuteAceitarCommand()
        {
            // Acceptance is only reported to the subscriber; this view model does not close
            // itself.
            OnSelected?.Invoke(this, true);
        }

    }
}
