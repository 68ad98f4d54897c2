/*
 * Builds the list cell for TicketBarcasHoraMarcadaItemTemplate inside MeusTicketsPage. A white
 * bordered frame wraps a five-row grid: column 0 holds the ticket code, line description, type,
 * boarding-time text and status, a status icon covers rows 0 to 3 of column 1, and the value sits
 * under it in row 4. Every label's colour comes from StatusItemPedidoTicketColorConverter applied
 * to the whole item. Resources and converters are resolved by FindResource, which checks
 * parentValues in order before the application's dictionary.
 */
using Xamarin.Forms;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using FFImageLoading.Forms;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
	public partial class MeusTicketsPage : SearchPage, IViewFor<MeusTicketsViewModel>
	{
		private sealed partial class TicketBarcasHoraMarcadaItemTemplate
		{
			/// <summary>
			/// Ancestors searched for resources. Null entries and entries that are not
			/// VisualElements are skipped, and the first element holding the key wins.
			/// </summary>
			internal object[] parentValues;

			internal object LoadDataTemplate()
			{
				var frame = new ExtFrame { HorizontalOptions = LayoutOptions.FillAndExpand, Margin = (Thickness)FindResource("SmallMargin"), Padding = new Thickness(0), CornerRadius = 5, BackgroundColor = Color.White, BorderColor = (Color)FindResource("Divider") };
				{
					// Five auto rows and a 75:25 star split. With 300 units left after padding and
					// spacing, column 0 gets 225 and column 1 gets 75.
					var grid = new Grid { Padding = (Thickness)FindResource("MediumPadding"), ColumnSpacing = (double)FindResource("SmallSpacing"), RowSpacing = (double)FindResource("SmallSpacing"), RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(75, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) } } };
					{
						var codigoLabel = new Label { VerticalOptions = LayoutOptions.Center };
						Grid.SetRow(codigoLabel, 0);
						Grid.SetColumn(codigoLabel, 0);
						// Binding to '.' passes the whole item to each converter, so the code,
						// type, time, status and value text can draw on several fields.
						codigoLabel.SetBinding(Label.TextProperty, new Binding(".", converter: FindConverter("LinhaPedidoTicketCodigoConverter")));
						codigoLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: FindConverter("StatusItemPedidoTicketColorConverter")));
						grid.Children.Add(codigoLabel);
						var statusIcon = new CachedImage { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
						Grid.SetRow(statusIcon, 0);
						Grid.SetColumn(statusIcon, 1);
						// Spans rows 0 to 3 so the icon sits beside the first four text rows,
						// leaving row 4 of column 1 for the value.
						Grid.SetRowSpan(statusIcon, 4);
						statusIcon.SetBinding(CachedImage.SourceProperty, new Binding(".", converter: FindConverter("StatusItemPedidoTicketIconConverter")));
						statusIcon.Aspect = Aspect.AspectFit;
						grid.Children.Add(statusIcon);
						var descricaoLabel = new Label { VerticalOptions = LayoutOptions.Center };
						Grid.SetRow(descricaoLabel, 1);
						Grid.SetColumn(descricaoLabel, 0);
						// A nested path through ItemPedidoTicket and line. This is the only text
						// here read straight from a property rather than by converting the whole
						// item.
						descricaoLabel.SetBinding(Label.TextProperty, new Binding("ItemPedidoTicket.line.description"));
						descricaoLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: FindConverter("StatusItemPedidoTicketColorConverter")));
						descricaoLabel.FontSize = (double)FindResource("SmallFontSize");
						grid.Children.Add(descricaoLabel);
						var tipoLabel = new Label { VerticalOptions = LayoutOptions.Center };
						Grid.SetRow(tipoLabel, 2);
						Grid.SetColumn(tipoLabel, 0);
						tipoLabel.SetBinding(Label.TextProperty, new Binding(".", converter: FindConverter("TipoItemPedidoTicketDescricaoConverter")));
						tipoLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: FindConverter("StatusItemPedidoTicketColorConverter")));
						tipoLabel.FontSize = (double)FindResource("SmallFontSize");
						grid.Children.Add(tipoLabel);
						var horaLabel = new Label { VerticalOptions = LayoutOptions.Center };
						Grid.SetRow(horaLabel, 3);
						Grid.SetColumn(horaLabel, 0);
						horaLabel.SetBinding(Label.TextProperty, new Binding(".", converter: FindConverter("HoraMarcadaEmbarqueConverter")));
						horaLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: FindConverter("StatusItemPedidoTicketColorConverter")));
						horaLabel.FontSize = (double)FindResource("SmallFontSize");
						// WordWrap lets long time text wrap onto several lines and grow its auto
						// row instead of being cut off.
						horaLabel.LineBreakMode = LineBreakMode.WordWrap;
						grid.Children.Add(horaLabel);
						var statusLabel = new Label { VerticalOptions = LayoutOptions.Center };
						Grid.SetRow(statusLabel, 4);
						Grid.SetColumn(statusLabel, 0);
						statusLabel.SetBinding(Label.TextProperty, new Binding(".", converter: FindConverter("StatusItemPedidoTicketDescricaoConverter")));
						statusLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: FindConverter("StatusItemPedidoTicketColorConverter")));
						statusLabel.FontSize = (double)FindResource("SmallFontSize");
						statusLabel.LineBreakMode = LineBreakMode.WordWrap;
						grid.Children.Add(statusLabel);
						var valorLabel = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
						Grid.SetRow(valorLabel, 4);
						Grid.SetColumn(valorLabel, 1);
						// The converter's output is then formatted by '{0:C}' as currency in the
						// current culture.
						valorLabel.SetBinding(Label.TextProperty, new Binding(".", converter: FindConverter("MeusTicketsBarcasValorConverter"), stringFormat: "{0:C}"));
						valorLabel.FontSize = (double)FindResource("SmallFontSize");
						valorLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: FindConverter("StatusItemPedidoTicketColorConverter")));
						grid.Children.Add(valorLabel);
						// The grid becomes the frame's content only after all children are added;
						// the nested braces only scope the locals.
						frame.Content = grid;
					}
				}
				var cell = new ViewCell { View = frame };
				return cell;
			}

			/// <summary>
			/// A value under the key that is not an IValueConverter makes this cast throw
			/// InvalidCastException.
			/// </summary>
			private IValueConverter FindConverter(string key)
			{
				return (IValueConverter)FindResource(key);
			}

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
				// The fallback uses the application dictionary's indexer directly, so
				// Application.Current must be set, and an unknown key throws here.
				return global::Xamarin.Forms.Application.Current.Resources[key];
			}
		}
	}
}
