/*
 * Builds the cell for each statement entry in code: a framed grid of labels for event, debit type,
 * line, date, card area, serial number, value and balance. AddExtratoLabel places one label per
 * call and colors it through a status converter that receives the whole entry. GetResource
 * supplies converters, sizes and colors from the page's resources, falling back to the
 * application's.
 */
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    public partial class ExtratoUsuarioPage : SearchPage, IViewFor<ExtratoUsuarioViewModel>, IViewFor
    {
        private object LoadExtratoItemCell()
        {
            var grid = new Grid
            {
                Padding = (Thickness)GetResource("MediumPadding"),
                ColumnSpacing = (double)GetResource("SmallSpacing"),
                RowSpacing = (double)GetResource("SmallSpacing")
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Columns split the width 4:2:1, so 350 units, ignoring spacing, give 200, 100 and 50.
            // Value goes in column 0 and balance sits beside it in column 1 on the same row.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Bindings on '.' hand the converter the whole entry object rather than a single
            // field.
            AddExtratoLabel(grid, 0, 0, new Binding(".", converter: GetConverter("OrigemExtratoUsuarioConverter"), stringFormat: "Evento: {0:C}"));
            AddExtratoLabel(grid, 1, 0, new Binding("tipoDebito", stringFormat: "Tipo: {0:C}"));
            AddExtratoLabel(grid, 2, 0, new Binding(".", converter: GetConverter("LinhaExtratoConverter")));
            AddExtratoLabel(grid, 3, 0, new Binding("dataHora", converter: GetConverter("DataHoraExtratoConverter")));
            AddExtratoLabel(grid, 4, 0, new Binding("tipoCartao", stringFormat: "Área: {0:C}"));
            AddExtratoLabel(grid, 5, 0, new Binding("numeroSerieCartao", stringFormat: "Número: {0}"));
            AddExtratoLabel(grid, 6, 0, new Binding("valor", stringFormat: "Valor: {0:C}"));
            AddExtratoLabel(grid, 6, 1, new Binding("saldo", stringFormat: "Saldo: {0:C}"));

            var frame = new ExtFrame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = (Thickness)GetResource("SmallMargin"),
                Padding = new Thickness(0),
                CornerRadius = 5f,
                BackgroundColor = Color.White,
                BorderColor = (Color)GetResource("Divider"),
                Content = grid
            };

            return new ViewCell { View = frame };
        }

        private void AddExtratoLabel(Grid grid, int row, int column, Binding textBinding)
        {
            var label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = (double)GetResource("SmallFontSize")
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            label.SetBinding(Label.TextProperty, textBinding);
            // Every label gets the same converter with the same entry as input, so all labels of
            // one entry share one status-based color.
            label.SetBinding(Label.TextColorProperty, new Binding(".", converter: GetConverter("StatusExtratoUsuarioColorConverter")));
            grid.Children.Add(label);
        }

        private IValueConverter GetConverter(string key)
        {
            return (IValueConverter)GetResource(key);
        }

        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            // The application dictionary's indexer throws KeyNotFoundException when the key is
            // absent, so a missing resource fails while the cell is being built instead of
            // returning null.
            return Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
