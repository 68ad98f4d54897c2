/*
 * Supplies the page's description cell template: a right-aligned label bound to each item's
 * descricaoHumanizada, sized from a resource.
 */
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    public partial class PrimeiraViaCartaoPage : ContentPage
    {
        private DataTemplate CriarTemplateDescricao()
        {
            // The factory runs once per created cell, so every row gets its own Label.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    WidthRequest = 240d,
                    FontSize = (double)ObterRecurso("SmallFontSize")
                };
                label.SetBinding(Label.TextProperty, "descricaoHumanizada");
                label.TextColor = Color.Black;
                label.HorizontalTextAlignment = TextAlignment.End;

                return new ViewCell { View = label };
            });
        }

        private object ObterRecurso(string chave)
        {
            // Page resources win over application resources for the same key, and a key missing
            // here falls through to the application dictionary.
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return valor;

            return Xamarin.Forms.Application.Current.Resources[chave];
        }
    }
}
