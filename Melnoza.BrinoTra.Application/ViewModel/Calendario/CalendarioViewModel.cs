/*
 * Backs a date-picker popup. It receives a minimum date, a maximum date and the list of dates that
 * may be chosen, converts them all to local calendar dates, and lets the user confirm or cancel.
 * Confirming checks the bound Data against the allowed list and against today, and only a date
 * that passes both is handed to listeners through OnSelected. Cancelling closes the popup through
 * the navigation service. Inicializar wraps the loading step in the busy flag and loading
 * indicator.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Endereco;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Calendario
{
    public class CalendarioViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        #region Propriedades
        public DateTime? Data
        {
            get => dataField;
            set
            {
                if (object.Equals(dataField, value))
                {
                    return;
                }
                dataField = value;
                OnPropertyChanged(nameof(Data));
            }
        }
        private DateTime? dataField;
        public DateTime DataMinima
        {
            get => dataMinimaField;
            set
            {
                if (object.Equals(dataMinimaField, value))
                {
                    return;
                }
                dataMinimaField = value;
                OnPropertyChanged(nameof(DataMinima));
            }
        }
        private DateTime dataMinimaField;
        public DateTime DataMaxima
        {
            get => dataMaximaField;
            set
            {
                if (object.Equals(dataMaximaField, value))
                {
                    return;
                }
                dataMaximaField = value;
                OnPropertyChanged(nameof(DataMaxima));
            }
        }
        private DateTime dataMaximaField;
        public IList<DateTime> DatasPermitidas
        {
            get => datasPermitidasField;
            set
            {
                if (object.Equals(datasPermitidasField, value))
                {
                    return;
                }
                datasPermitidasField = value;
                OnPropertyChanged(nameof(DatasPermitidas));
            }
        }
        private IList<DateTime> datasPermitidasField;
        #endregion


        public event OnSelectedEventArgs OnSelected;
        /// <summary>
        /// All three inputs are treated as UTC and converted with UTCToLocalTime for the current
        /// culture before the time part is dropped.
        /// </summary>
        public CalendarioViewModel(DateTime dataMinima, DateTime dataMaxima, IList<DateTime> datasPermitidas)
        {
            Title = "Cidade";
            // The task is not awaited, so the constructor can return before NavigationService is
            // set.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            });

            DataMinima = dataMinima.UTCToLocalTime(CultureInfo.CurrentCulture).Date;
            // The upper bound is pushed two days past the converted maximum: a maximum that
            // converts to 10 March gives DataMaxima 12 March at midnight.
            DataMaxima = dataMaxima.UTCToLocalTime(CultureInfo.CurrentCulture).AddDays(2).Date;
            // A fresh list is filled instead of keeping the caller's list, so later changes to the
            // argument do not reach it. The argument must not be null, or the loop throws.
            DatasPermitidas = new List<DateTime>();
            foreach (var item in datasPermitidas)
            {
                var data = item.UTCToLocalTime(CultureInfo.CurrentCulture).Date;
                DatasPermitidas.Add(data);
            }
        }

        #region Métodos
        public void ShowLoading()
        {
            base.ShowLoading("Carregando...");
        }
        public void HideLoading()
        {
            base.HideLoading();
        }
        public async Task Inicializar()
        {
            // A second call while one is still running returns at once.
            if (IsBusy)
            {
                return;
            }

            try
            {
                ShowLoading();
                Busy();
                // CarregarDatas only waits two seconds, so the indicator stays up for that time.
                await CarregarDatas();
                NotBusy();
                HideLoading();
            }
            catch (AppException apex)
            {
                NotBusy();
                HideLoading();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", apex.Message, "OK");
                });
            }
            finally
            {
                // Runs on every path, so the busy flag and indicator are cleared even when some
                // other exception escapes.
                NotBusy();
                HideLoading();
            }
        }
        private async Task CarregarDatas()
        {
            await Task.Delay(2000);
        }
        #endregion

        #region Comandos


        /* Cancelar */
        public ICommand CancelarCommand => _cancelarCommand ?? (_cancelarCommand = new Command(async () => await ExecuteCancelarCommand()));
        private ICommand _cancelarCommand;
        public virtual async Task ExecuteCancelarCommand()
        {
            // Closing is posted to the main thread. The returned task completes without waiting
            // for the pop.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PopPopupAsync();
            });
        }


        /* Selecionar */
        public ICommand SelecionarCommand => _selecionarCommand ?? (_selecionarCommand = new Command(async () => await ExecuteSelecionarCommand()));
        private ICommand _selecionarCommand;
        public virtual async Task ExecuteSelecionarCommand()
        {
            // A null Data means no date has been picked yet.
            if (Data == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", "Selecione a data.");
                });
            }
            else
            {
                // FirstOrDefault on DateTime yields DateTime.MinValue when nothing matches, and
                // the next check treats that value as not allowed. Only year, month and day are
                // compared, so the time part of Data does not matter.
                var teste = DatasPermitidas.FirstOrDefault(d =>
                    d.Date.Year == Data.Value.Date.Year &&
                    d.Date.Month == Data.Value.Date.Month &&
                    d.Date.Day == Data.Value.Date.Day
                );

                // Also rejects dates before today's local date. With today 5 May, a selected 4 May
                // fails even if it is in DatasPermitidas, while 5 May passes.
                if (teste == DateTime.MinValue || Data.Value < DateTime.UtcNow.UTCToLocalTime(CultureInfo.CurrentCulture).Date)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlertAsync("Atenção!", "Data indisponível para seleção.");
                    });
                }
                else
                {
                    // With no subscribers, a valid selection has no effect. This method does not
                    // close the popup.
                    if (OnSelected != null)
                    {
                        OnSelected(this, Data);
                    }
                }
            }
        }
        #endregion
    }
}
