/*
 * Builds in code the item template for the listaItens list on ResumoHoraMarcadaVeiculoPage. Each
 * cell is a three-row grid: the item's Descricao across the full width, then bold-captioned
 * Quantidade and Valor side by side, then a one-unit divider line. Sizes and colours come from
 * BuscarRecurso, which prefers page resources to application ones.
 */
using System;
using Melnoza.BrinoTra.Application.ViewModel;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    public partial class ResumoHoraMarcadaVeiculoPage : ContentPage, IViewFor<ResumoHoraMarcadaVeiculoViewModel>
    {
        private DataTemplate CriarTemplateItem()
        {
            // The lambda is the cell factory: it runs once for each cell the list creates, and
            // each run builds new views and resolves resources again.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    RowSpacing = (double)BuscarRecurso("MediumSpacing"),
                    ColumnSpacing = (double)BuscarRecurso("SmallSpacing")
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths 55:45 give quantity 55% and value 45% of the width left after
                // ColumnSpacing, e.g. 220 and 180 of 400.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });

                var descricao = new Label
                {
                    FontSize = (double)BuscarRecurso("SmallFontSize")
                };
                Grid.SetRow(descricao, 0);
                Grid.SetColumn(descricao, 0);
                // Spanning both columns lets a long description use the full width.
                Grid.SetColumnSpan(descricao, 2);
                descricao.SetBinding(Label.TextProperty, "Descricao");
                grid.Children.Add(descricao);

                // A FormattedString lets the bold caption and the bound number share one label;
                // only the second span is bound.
                var quantidadeTexto = new FormattedString();
                quantidadeTexto.Spans.Add(new Span
                {
                    FontSize = (double)BuscarRecurso("SmallFontSize"),
                    Text = "Quantidade: ",
                    FontAttributes = FontAttributes.Bold
                });
                var quantidadeValor = new Span
                {
                    FontSize = (double)BuscarRecurso("SmallFontSize")
                };
                quantidadeValor.SetBinding(Span.TextProperty, "Quantidade");
                quantidadeTexto.Spans.Add(quantidadeValor);
                var quantidade = new Label
                {
                    FormattedText = quantidadeTexto
                };
                Grid.SetRow(quantidade, 1);
                Grid.SetColumn(quantidade, 0);
                grid.Children.Add(quantidade);

                var valorTexto = new FormattedString();
                valorTexto.Spans.Add(new Span
                {
                    FontSize = (double)BuscarRecurso("SmallFontSize"),
                    Text = "Valor: ",
                    FontAttributes = FontAttributes.Bold
                });
                var valorSpan = new Span
                {
                    FontSize = (double)BuscarRecurso("SmallFontSize")
                };
                // Arguments are path, one-way mode, ValorConverter, no converter parameter and the
                // format "{0}", which leaves the converter's output as it is.
                valorSpan.SetBinding(Span.TextProperty, new Binding("Valor", BindingMode.OneWay, (IValueConverter)BuscarRecurso("ValorConverter"), null, "{0}"));
                valorTexto.Spans.Add(valorSpan);
                // End alignment pushes the value text to the right edge of the second column.
                var valor = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    FormattedText = valorTexto
                };
                Grid.SetRow(valor, 1);
                Grid.SetColumn(valor, 1);
                grid.Children.Add(valor);

                // HeightRequest 1 with the Divider colour draws a thin separator under each item.
                var divisor = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1,
                    Color = (Color)BuscarRecurso("Divider")
                };
                Grid.SetRow(divisor, 2);
                Grid.SetColumn(divisor, 0);
                Grid.SetColumnSpan(divisor, 2);
                grid.Children.Add(divisor);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Only this page's own Resources are checked before the application's; unlike the
        /// MeusTicketsPage lookup there is no list of parents.
        /// </summary>
        private object BuscarRecurso(string chave)
        {
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return valor;
            return Xamarin.Forms.Application.Current.Resources[chave];
        }
    }
}
