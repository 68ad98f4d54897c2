// Stand-in for Telerik's calendar cells (Telerik.XamarinForms.Input, which NuGet here doesn't
// serve): what RadCalendar.SetStyleForCell is asked about. A day of the month shown is a
// CalendarDayCell, which is a CalendarDateCell with its Date.
using System;

namespace Telerik.XamarinForms.Input
{
    public class CalendarCell
    {
        public string Text { get; set; }
    }

    public class CalendarDateCell : CalendarCell
    {
        public DateTime Date { get; set; }
    }

    public class CalendarDayCell : CalendarDateCell
    {
    }
}
