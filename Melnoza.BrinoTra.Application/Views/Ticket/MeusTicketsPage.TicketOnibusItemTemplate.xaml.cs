/*
 * Builds in code the list cell for one TicketOnibus item on MeusTicketsPage: a bordered card
 * around a five-row grid of labels, with a status icon on the right. Every label takes its text
 * colour from the same status converter applied to the whole item, so all rows share one colour
 * per item. Resources come first from the elements in parentValues, then from the application.
 */
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
public partial class MeusTicketsPage: SearchPage, IViewFor<MeusTicketsViewModel>
{
  private sealed class TicketOnibusItemTemplate
  {
    /// <summary>
    /// Elements whose Resources are searched, in order, before the application's; the page passes
    /// itself here, and null means only application resources are used.
    /// </summary>
    internal object[] parentValues;

    /// <summary>
    /// Passed as the factory of a DataTemplate, so it runs once per cell created and each call
    /// builds new, unshared views.
    /// </summary>
    internal object LoadDataTemplate ()
    {
      // Columns split the width 8:2 (on 300 units, 240 for labels and 60 for the icon, before
      // spacing); the casts require MediumPadding to be a Thickness and SmallSpacing a double.
      var grid = new Grid {
        Padding = (Thickness)FindResource("MediumPadding"),
        ColumnSpacing = (double)FindResource("SmallSpacing"),
        RowSpacing = (double)FindResource("SmallSpacing"),
        RowDefinitions = {
          new RowDefinition { Height = GridLength.Auto },
          new RowDefinition { Height = GridLength.Auto },
          new RowDefinition { Height = GridLength.Auto },
          new RowDefinition { Height = GridLength.Auto },
          new RowDefinition { Height = GridLength.Auto }
        },
        ColumnDefinitions = {
          new ColumnDefinition { Width = new GridLength (8, GridUnitType.Star) },
          new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) }
        }
      };

      var codigoLabel = new Label { VerticalOptions = LayoutOptions.Center };
      // Binding path "." hands the whole item to the converters, which pick the code text and the
      // colour from it.
      codigoLabel.SetBinding (Label.TextProperty, new Binding (".", converter: (IValueConverter)FindResource("LinhaPedidoTicketCodigoConverter")));
      codigoLabel.SetBinding (Label.TextColorProperty, new Binding (".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketColorConverter")));
      grid.Children.Add (codigoLabel, 0, 0);

      var statusImage = new CachedImage {
        HorizontalOptions = LayoutOptions.Center,
        VerticalOptions = LayoutOptions.Center,
        Aspect = Aspect.AspectFit
      };
      statusImage.SetBinding (CachedImage.SourceProperty, new Binding (".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketIconConverter")));
      // Left 1, right 2, top 0, bottom 2: the icon fills the second column across rows 0 and 1.
      grid.Children.Add (statusImage, 1, 2, 0, 2);

      var dataLabel = new Label { VerticalOptions = LayoutOptions.Center };
      // The date goes through DataHoraCultureConverter first, and the converted value is then
      // placed into "Data do pedido: {0}".
      dataLabel.SetBinding (Label.TextProperty, new Binding ("ItemPedidoTicket.createDate", converter: (IValueConverter)FindResource("DataHoraCultureConverter"), stringFormat: "Data do pedido: {0}"));
      dataLabel.SetBinding (Label.TextColorProperty, new Binding (".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketColorConverter")));
      grid.Children.Add (dataLabel, 0, 1);

      var ticketLabel = new Label { VerticalOptions = LayoutOptions.Center };
      ticketLabel.SetBinding (Label.TextProperty, new Binding ("ItemPedidoTicket.ticketId", stringFormat: "Ticket: {0}"));
      ticketLabel.SetBinding (Label.TextColorProperty, new Binding (".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketColorConverter")));
      grid.Children.Add (ticketLabel, 0, 2);

      var valorLabel = new Label { VerticalOptions = LayoutOptions.Center };
      valorLabel.SetBinding (Label.TextProperty, new Binding ("ItemPedidoTicket.value", stringFormat: "Valor: {0:C}"));
      valorLabel.SetBinding (Label.TextColorProperty, new Binding (".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketColorConverter")));
      grid.Children.Add (valorLabel, 0, 3);

      var descricaoLabel = new Label { VerticalOptions = LayoutOptions.Center };
      descricaoLabel.SetBinding (Label.TextProperty, new Binding (".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketDescricaoConverter")));
      descricaoLabel.SetBinding (Label.TextColorProperty, new Binding (".", converter: (IValueConverter)FindResource("StatusItemPedidoTicketColorConverter")));
      grid.Children.Add (descricaoLabel, 0, 4);

      // Padding is zero so the grid's MediumPadding is the only inset; the frame adds the rounded
      // white card with a Divider-coloured border.
      var frame = new ExtFrame {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Margin = (Thickness)FindResource("SmallMargin"),
        Padding = new Thickness (0d),
        CornerRadius = 5f,
        BackgroundColor = Color.White,
        BorderColor = (Color)FindResource("Divider"),
        Content = grid
      };

      return new ViewCell { View = frame };
    }

    /// <summary>
    /// A key missing from every parent falls through to the application dictionary; entries that
    /// are not VisualElements are skipped.
    /// </summary>
    private object FindResource (string key)
    {
      if (parentValues != null)
      {
        foreach (var parent in parentValues)
        {
          if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var value))
            return value;
        }
      }
      return Xamarin.Forms.Application.Current.Resources[key];
    }
  }
}
}
