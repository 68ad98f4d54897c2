// Stand-in for the RadCalendar settings CalendarioPage.xaml gives (Telerik.XamarinForms.Input,
// which NuGet here doesn't serve): a month view, one date selected at a time, day names shown.
namespace Telerik.XamarinForms.Input
{
    public enum CalendarViewMode
    {
        Month
    }

    public enum CalendarSelectionMode
    {
        Single
    }

    public enum DisplayMode
    {
        Show
    }
}
