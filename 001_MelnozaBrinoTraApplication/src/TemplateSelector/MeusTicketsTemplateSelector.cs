namespace Melnoza.BrinoTra.Application.TemplateSelector
{
    using Xamarin.Forms;

    public partial class MeusTicketsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TicketOnibusTemplate { get; set; }

        public DataTemplate TicketBarcasTemplate { get; set; }

        public DataTemplate TicketBarcasHoraMarcadaTemplate { get; set; }
    }
}
