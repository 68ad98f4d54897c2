// Stand-in for Telerik's CalendarCellStyle (Telerik.XamarinForms.Input, which NuGet here doesn't
// serve): how one kind of RadCalendar cell looks, with the five settings CalendarioPage gives.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class CalendarCellStyle
    {
        public Color BackgroundColor { get; set; } = Color.Default;

        public Color BorderColor { get; set; } = Color.Default;

        public Color TextColor { get; set; } = Color.Default;

        public FontAttributes FontAttributes { get; set; }

        public double FontSize { get; set; } = -1;
    }
}
