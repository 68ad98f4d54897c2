/*
 * Builds this page's list item template, where each cell is a right-aligned black label showing
 * the item's descricaoHumanizada, sized from page or application resources.
 */
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    public partial class SegundaViaCartaoPage : ContentPage, IViewFor<ViewModel.Recarga.SegundaViaCartaoViewModel>
    {
        private DataTemplate CriarItemTemplate()
        {
            // The factory runs for each created cell, so the font-size lookup repeats per cell.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    WidthRequest = 240d,
                    FontSize = ObterRecurso<double>("SmallFontSize"),
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.End
                };
                // The path is resolved against each item's binding context.
                label.SetBinding(Label.TextProperty, "descricaoHumanizada");

                return new ViewCell { View = label };
            });
        }

        private T ObterRecurso<T>(string chave)
        {
            object valor;
            // A key found in the page's resources wins over the same key in the application's.
            if (Resources != null && Resources.TryGetValue(chave, out valor))
                return (T)valor;

            var aplicacao = Xamarin.Forms.Application.Current;
            if (aplicacao != null && aplicacao.Resources != null && aplicacao.Resources.TryGetValue(chave, out valor))
                return (T)valor;

            // With no match anywhere, a double comes back as 0.
            return default(T);
        }
    }
}
