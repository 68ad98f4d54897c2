/*
 * Creates the data template for payment-method items on the recharge purchase page; each item is a
 * right-aligned black label bound to the item's descricaoHumanizada.
 */
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    public partial class ComprarRecargaCartaoPage : ContentPage, IViewFor<ComprarRecargaCartaoViewModel>, IViewFor
    {
        private DataTemplate CriarTemplateFormaPagamento()
        {
            return
                new DataTemplate(() =>
                {
                    var label = new Label()
                    {
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        WidthRequest = 240.0
                    };

                    // The font size comes from the page's resources, with the application's as
                    // fallback. If neither defines SmallFontSize, the value stays null and the
                    // cast to double throws when a cell is built.
                    object fontSize;
                    if (!Resources.TryGetValue("SmallFontSize", out fontSize))
                        Xamarin.Forms.Application.Current.Resources.TryGetValue("SmallFontSize", out fontSize);
                    label.FontSize = (double)fontSize;

                    label.SetBinding(Label.TextProperty, new Binding("descricaoHumanizada"));
                    label.TextColor = Color.Black;
                    label.HorizontalTextAlignment = TextAlignment.End;

                    return new ViewCell()
                    {
                        View = label,
                    };
                });
        }
    }
}
