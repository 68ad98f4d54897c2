/*
 * Picks one of three templates for each PedidoTicketBarcasDTO. IsOnibus is checked first and wins
 * even if IsBarcas is also set. An IsBarcas item with either hora-marcada flag gets
 * TicketBarcasHoraMarcadaTemplate. Every other item, including one with neither flag, falls
 * through to TicketBarcasTemplate.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;

using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.TemplateSelector
{
    public class MeusTicketsTemplateSelector : DataTemplateSelector
    {
        #region Public Properties

        public DataTemplate TicketOnibusTemplate { get; set; }
        public DataTemplate TicketBarcasTemplate { get; set; }
        public DataTemplate TicketBarcasHoraMarcadaTemplate { get; set; }
        #endregion

        #region Public Methods

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must be a PedidoTicketBarcasDTO, because "as" gives null for other types
            // and reading IsOnibus then throws.
            var resultado = item as PedidoTicketBarcasDTO;

            if (resultado.IsOnibus)
                return TicketOnibusTemplate;
            else if (resultado.IsBarcas)
            {
                if (resultado.IsHoraMarcadaVeiculo || resultado.IsHoraMarcadaPedestre)
                    return TicketBarcasHoraMarcadaTemplate;
            }

            return TicketBarcasTemplate;
        }
        #endregion
    }
}
