/*
 * A popup page showing a Telerik calendar bound to a CalendarioViewModel, which disables days the
 * view model does not allow. Setting ViewModel rebinds the page and raises change notices under
 * both property names. On first appearance the view model's Inicializar runs in the background,
 * and EvaluateCellStyle, hooked up in the constructor, styles every cell.
 */
using Melnoza.BrinoTra.Application.ViewModel.Calendario;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Calendario
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarioPage : PopupPage, IViewFor<CalendarioViewModel>
    {
        CalendarioViewModel _vm;

        public CalendarioViewModel ViewModel
        {
            get => _vm;

            set
            {
                // Skips redundant notifications and rebinding when the same instance is assigned
                // again.
                if (Equals(_vm, value))
                    return;

                _vm = value;

                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged();

                base.BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => _vm;

            set
            {
                if (Equals(ViewModel, value))
                    return;

                // A value that is not a CalendarioViewModel throws here; null passes through.
                ViewModel = (CalendarioViewModel)value;

                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public CalendarioPage()
        {
            InitializeComponent();
            calendar.SetStyleForCell = EvaluateCellStyle;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must already be set. The flag is set without awaiting, so a reappearing
            // popup does not start Inicializar again.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(async () => {
                    await ViewModel.Inicializar();
                });
                ViewModel.PageDidLoaded = true;
            }
        }
        CalendarCellStyle EvaluateCellStyle(CalendarCell cell)
        {
            CalendarDayCell dayCell = cell as CalendarDayCell;
            if (dayCell != null)
            {
                var cellDate = ((CalendarDateCell)dayCell).Date;
                // Converts to local time so the comparisons use the local calendar day.
                if (cellDate.Kind == DateTimeKind.Utc)
                    cellDate = cellDate.UTCToLocalTime(CultureInfo.CurrentCulture);
                if (cellDate.Date < DateTime.Now.Date ||
                    cellDate < ViewModel.DataMinima.Date ||
                    cellDate > ViewModel.DataMaxima.Date)
                {
                    return calendar.DisabledCellStyle;
                }

                // Matches on year, month and day only, ignoring time; with no match the day is
                // disabled.
                if (ViewModel.DatasPermitidas.Count(d => d.Date.Year == cellDate.Year && d.Date.Month == cellDate.Month && d.Date.Day == cellDate.Day) <= 0)
                {
                    return calendar.DisabledCellStyle;
                }
            }
            // Null keeps the default style for non-day cells and allowed days.
            return null;
        }
    }
}
