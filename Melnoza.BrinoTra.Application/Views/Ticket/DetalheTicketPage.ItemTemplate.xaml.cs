/*
 * Builds the row template for the listaItens list on the ticket detail page. Each row is a
 * three-row grid: the item's Descricao across both columns, then a bold-titled quantity on the
 * left and a bold-titled, right-aligned value on the right, and last a thin divider line. Sizes,
 * spacing and colours come from GetResource. It prefers the page's own Resources and falls back to
 * the application's, so a page-level entry overrides an app-wide one.
 */
using System;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    public partial class DetalheTicketPage : ContentPage, IViewFor<DetalheTicketViewModel>
    {
        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // This factory runs for every created cell, so each GetResource lookup and cast
                // below repeats per cell. The spacing and font keys must hold doubles and Divider
                // must hold a Color, or the casts throw.
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    RowSpacing = (double)GetResource("MediumSpacing"),
                    ColumnSpacing = (double)GetResource("SmallSpacing")
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths split the width left after column spacing 6:4. With 200 units left,
                // column 0 gets 120 and column 1 gets 80.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

                var descricaoLabel = new Label
                {
                    FontSize = (double)GetResource("SmallFontSize")
                };
                descricaoLabel.SetBinding(Label.TextProperty, "Descricao");
                Grid.SetRow(descricaoLabel, 0);
                Grid.SetColumn(descricaoLabel, 0);
                // The label spans both columns so a long description can use the full row width.
                Grid.SetColumnSpan(descricaoLabel, 2);
                grid.Children.Add(descricaoLabel);

                var quantidadeTituloSpan = new Span
                {
                    FontSize = (double)GetResource("SmallFontSize"),
                    Text = "Quantidade: ",
                    FontAttributes = FontAttributes.Bold
                };
                var quantidadeSpan = new Span
                {
                    FontSize = (double)GetResource("SmallFontSize")
                };
                quantidadeSpan.SetBinding(Span.TextProperty, "Quantidade");
                // A FormattedString lets the bold title and the bound number share one label while
                // keeping separate styling.
                var quantidadeTexto = new FormattedString();
                quantidadeTexto.Spans.Add(quantidadeTituloSpan);
                quantidadeTexto.Spans.Add(quantidadeSpan);
                var quantidadeLabel = new Label
                {
                    FormattedText = quantidadeTexto
                };
                Grid.SetRow(quantidadeLabel, 1);
                Grid.SetColumn(quantidadeLabel, 0);
                grid.Children.Add(quantidadeLabel);

                var valorTituloSpan = new Span
                {
                    FontSize = (double)GetResource("SmallFontSize"),
                    Text = "Valor: ",
                    FontAttributes = FontAttributes.Bold
                };
                var valorSpan = new Span
                {
                    FontSize = (double)GetResource("SmallFontSize")
                };
                // The arguments are the path, one-way mode, the ValorConverter resource, no
                // converter parameter, and a '{0}' format applied to the converter's output.
                valorSpan.SetBinding(Span.TextProperty, new Binding("Valor", BindingMode.OneWay, (IValueConverter)GetResource("ValorConverter"), null, "{0}"));
                var valorTexto = new FormattedString();
                valorTexto.Spans.Add(valorTituloSpan);
                valorTexto.Spans.Add(valorSpan);
                var valorLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    FormattedText = valorTexto
                };
                Grid.SetRow(valorLabel, 1);
                Grid.SetColumn(valorLabel, 1);
                grid.Children.Add(valorLabel);

                // A height of 1 with FillAndExpand gives a full-width separator line; it spans
                // both columns in the last row.
                var divisor = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1,
                    Color = (Color)GetResource("Divider")
                };
                Grid.SetRow(divisor, 2);
                Grid.SetColumn(divisor, 0);
                Grid.SetColumnSpan(divisor, 2);
                grid.Children.Add(divisor);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// The page dictionary is tried first with TryGetValue. Otherwise the application
        /// dictionary's indexer is used, which throws for an unknown key.
        /// </summary>
        private object GetResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            return Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
