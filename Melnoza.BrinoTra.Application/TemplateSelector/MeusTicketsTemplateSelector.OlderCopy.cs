/*
 * Items of type TicketOnibusMeusTicketsOutputArgs get TicketOnibusTemplate. All other items get
 * TicketBarcasHoraMarcadaTemplate when Embarque has a value, and TicketBarcasTemplate otherwise.
 */
namespace Melnoza.BrinoTra.Application.TemplateSelector
{
    using Melnoza.BrinoTra.Domain.Entity.Services.v1.TicketData;
    using Xamarin.Forms;

    public class MeusTicketsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TicketOnibusTemplate { get; set; }

        public DataTemplate TicketBarcasTemplate { get; set; }

        public DataTemplate TicketBarcasHoraMarcadaTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is TicketOnibusMeusTicketsOutputArgs) return this.TicketOnibusTemplate;
            // Any other item is cast to TicketBarcasMeusTicketsOutputArgs, so an item of another
            // type throws InvalidCastException, and a null item throws on Embarque.
            return (((TicketBarcasMeusTicketsOutputArgs)item).Embarque.HasValue) ? this.TicketBarcasHoraMarcadaTemplate : this.TicketBarcasTemplate;
        }
    }
}
