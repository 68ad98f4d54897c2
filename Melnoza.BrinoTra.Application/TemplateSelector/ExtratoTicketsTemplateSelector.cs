/*
 * Picks the row template for an ItemExtratoTicketDTO from its IsOnibus flag: false gives
 * ExtratoBarcasTemplate and true gives ExtratoOnibusTemplate.
 */
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.TemplateSelector
{
    public class ExtratoTicketsTemplateSelector : DataTemplateSelector
    {
        #region Public Properties

        public DataTemplate ExtratoOnibusTemplate { get; set; }
        public DataTemplate ExtratoBarcasTemplate { get; set; }
        #endregion

        #region Public Methods

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The direct cast throws InvalidCastException if the item is any other type, and a
            // null item throws when IsOnibus is read.
            var resultado = (Infra.Business.Entities.ItemExtratoTicketDTO)item;

            if(!resultado.IsOnibus)
                return ExtratoBarcasTemplate;
            else
                return ExtratoOnibusTemplate;
        }
        #endregion
    }
}
