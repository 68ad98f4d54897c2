/*
 * Builds the cell template for the listaTaxas list on the purchase page. Each row is a ViewCell
 * holding one black label, pushed to the right edge and right-aligned, that shows the item's
 * descricaoHumanizada text.
 */
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    public partial class ComprarTicketPage : ContentPage, IViewFor<ComprarTicketViewModel>
    {
        private static DataTemplate CriarTemplateDescricao()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 250,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.End
                };
                // The path is resolved against each list item, which is the cell's binding
                // context, and not against the page's view model.
                label.SetBinding(Label.TextProperty, "descricaoHumanizada");

                return new ViewCell { View = label };
            });
        }
    }
}
