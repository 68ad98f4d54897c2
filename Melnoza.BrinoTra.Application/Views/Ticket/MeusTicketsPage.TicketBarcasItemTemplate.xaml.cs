/*
 * Builds the list cell for TicketBarcasItemTemplate inside MeusTicketsPage: the same card style as
 * the scheduled-time variant, but with four rows and no boarding-time text. Column 0 stacks the
 * ticket code, line description, type and status. The status icon covers rows 0 to 2 of column 1,
 * the type label spans both columns of row 2, and the value sits beside the status in row 3.
 * FindResource searches parentValues, then the application dictionary, and throws
 * KeyNotFoundException naming the key when neither has it.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application;
using FFImageLoading.Forms;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Behavior;
using Newtonsoft.Json;
using System.Net.Http;
using Melnoza.BrinoTra.Application.Views.Login;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.ViewModel;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    public partial class MeusTicketsPage : SearchPage, IViewFor<MeusTicketsViewModel>
    {
        private sealed partial class TicketBarcasItemTemplate
        {
            /// <summary>
            /// Ancestors searched for resources in array order; null entries and entries that are
            /// not VisualElements are passed over.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call creates a new ViewCell, frame and grid and returns them as object; nothing
            /// is cached between calls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                // Padding 0 on the frame leaves the inner spacing to the grid's MediumPadding.
                // SmallMargin separates adjacent cards, and the Divider colour draws the border.
                var frame = new ExtFrame
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = (Thickness)FindResource("SmallMargin"),
                    Padding = new Thickness(0d),
                    CornerRadius = 5f,
                    BackgroundColor = Color.White,
                    BorderColor = (Color)FindResource("Divider")
                };

                var grid = new Grid
                {
                    Padding = (Thickness)FindResource("MediumPadding"),
                    ColumnSpacing = (double)FindResource("SmallSpacing"),
                    RowSpacing = (double)FindResource("SmallSpacing")
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // An 8:2 star split of the width left after padding and spacing: with 300 units,
                // column 0 gets 240 and column 1 gets 60.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                var codeLabel = new Label { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(codeLabel, 0);
                Grid.SetColumn(codeLabel, 0);
                // Whole-item binding: the converter receives the item itself, not one of its
                // properties.
                codeLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)FindResource("LinhaPedidoTicketCodigoConverter")));
                codeLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketColorConverter")));
                grid.Children.Add(codeLabel);

                var statusImage = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(statusImage, 0);
                Grid.SetColumn(statusImage, 1);
                // Covers rows 0 to 2, leaving row 3 of column 1 for the value label.
                Grid.SetRowSpan(statusImage, 3);
                statusImage.SetBinding(CachedImage.SourceProperty, new Binding(".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketIconConverter")));
                statusImage.Aspect = Aspect.AspectFit;
                grid.Children.Add(statusImage);

                var lineLabel = new Label { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(lineLabel, 1);
                Grid.SetColumn(lineLabel, 0);
                lineLabel.SetBinding(Label.TextProperty, new Binding("ItemPedidoTicket.line.description"));
                lineLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketColorConverter")));
                grid.Children.Add(lineLabel);

                var typeLabel = new Label { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(typeLabel, 2);
                Grid.SetColumn(typeLabel, 0);
                // Spans both columns, so its row shares column 1 with the status image's row span.
                Grid.SetColumnSpan(typeLabel, 2);
                typeLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)FindResource("TipoItemPedidoTicketDescricaoConverter")));
                typeLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketColorConverter")));
                grid.Children.Add(typeLabel);

                var statusLabel = new Label { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(statusLabel, 3);
                Grid.SetColumn(statusLabel, 0);
                statusLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketDescricaoConverter")));
                statusLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketColorConverter")));
                // WordWrap lets a long status text wrap and grow the auto row instead of being
                // truncated.
                statusLabel.LineBreakMode = LineBreakMode.WordWrap;
                grid.Children.Add(statusLabel);

                var valueLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetRow(valueLabel, 3);
                Grid.SetColumn(valueLabel, 1);
                // The converter's output is formatted by '{0:C}' as currency in the current
                // culture.
                valueLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)FindResource("MeusTicketsBarcasValorConverter"), stringFormat: "{0:C}"));
                valueLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketColorConverter")));
                grid.Children.Add(valueLabel);

                frame.Content = grid;
                cell.View = frame;
                return cell;
            }

            /// <summary>
            /// The first VisualElement in parentValues that holds the key wins. Otherwise the
            /// application resources are tried, and a key found nowhere raises KeyNotFoundException
            /// with the key in the message.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                // Null-conditional access means a missing Application.Current falls through to the
                // KeyNotFoundException instead of a NullReferenceException.
                var appResources = global::Xamarin.Forms.Application.Current?.Resources;
                if (appResources != null && appResources.TryGetValue(key, out var appValue))
                    return appValue;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
