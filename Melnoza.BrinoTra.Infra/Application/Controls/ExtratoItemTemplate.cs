/*
 * Builds one statement card in code: a three-column grid of small labels inside a white ExtFrame,
 * wrapped in a ViewCell. Every size, spacing, color and converter is a resource key, looked up
 * through TemplateResources. The element chain in parentValues is searched first, then root, then
 * the application. Each label's text has its own binding and format, but all of them share one
 * color binding on the whole item.
 */
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Controls
{
    /// <summary>
    /// Item template of the user's statement (ExtratoUsuarioDTO): a card with the event, type,
    /// line, date, area, card number, value and balance. Its converters are the page's resources
    /// OrigemExtratoUsuarioConverter, LinhaExtratoConverter, DataHoraExtratoConverter and
    /// StatusExtratoUsuarioColorConverter.
    /// </summary>
    public class ExtratoItemTemplate
    {
        /// <summary>
        /// The page searched for resources after parentValues and before the application.
        /// </summary>
        public Page root;

        /// <summary>
        /// Elements searched first for resources, nearest first; null skips straight to root.
        /// </summary>
        public object[] parentValues;

        /// <summary>
        /// Each call builds a new grid, labels and frame, so no view is shared between items.
        /// </summary>
        public object LoadDataTemplate()
        {
            // Each cast needs its key to hold that type, e.g. "SmallSpacing" must be a double; a
            // wrong type throws InvalidCastException here.
            var grid = new Grid
            {
                Padding = (Thickness)Resource("MediumPadding"),
                ColumnSpacing = (double)Resource("SmallSpacing"),
                RowSpacing = (double)Resource("SmallSpacing")
            };
            // Star widths split the width left after padding and spacing 4:2:1, e.g. 280 units
            // give 160, 80 and 40.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Binding to "." hands the converter the whole item rather than one property.
            AddLabel(grid, 0, 0, new Binding(".", converter: Converter("OrigemExtratoUsuarioConverter"), stringFormat: "Evento: {0}"));
            AddLabel(grid, 1, 0, new Binding("tipoDebito.codigo", stringFormat: "Tipo: {0}"));
            AddLabel(grid, 2, 0, new Binding(".", converter: Converter("LinhaExtratoConverter")));
            AddLabel(grid, 3, 0, new Binding("dataHora", converter: Converter("DataHoraExtratoConverter")));
            AddLabel(grid, 4, 0, new Binding("tipoCartao", stringFormat: "Área: {0}"));
            AddLabel(grid, 5, 0, new Binding("numeroSerieCartao", stringFormat: "Número: {0}"));
            // {0:C} formats the amount as currency.
            AddLabel(grid, 6, 0, new Binding("valor", stringFormat: "Valor: {0:C}"));
            // Row 6 is the only row with two cells, value and balance; column 2 is never filled by
            // any label.
            AddLabel(grid, 6, 1, new Binding("saldo", stringFormat: "Saldo: {0:C}"));

            var frame = new ExtFrame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = (Thickness)Resource("SmallMargin"),
                Padding = new Thickness(0),
                CornerRadius = 5f,
                BackgroundColor = Color.White,
                BorderColor = (Color)Resource("Divider"),
                Content = grid
            };

            // Wrapped in a ViewCell; RepeaterView takes the View back out of such a cell.
            return new ViewCell { View = frame };
        }

        /// <summary>
        /// Every label also binds its TextColor to the whole item through the status converter, so
        /// all eight labels in a card share one color.
        /// </summary>
        private void AddLabel(Grid grid, int row, int column, Binding textBinding)
        {
            var label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = (double)Resource("SmallFontSize")
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            label.SetBinding(Label.TextProperty, textBinding);
            label.SetBinding(Label.TextColorProperty, new Binding(".", converter: Converter("StatusExtratoUsuarioColorConverter")));
            grid.Children.Add(label);
        }

        private IValueConverter Converter(string key)
        {
            return (IValueConverter)Resource(key);
        }

        /// <summary>
        /// Goes through the element chain, then root, then the application's resources.
        /// </summary>
        private object Resource(string key)
        {
            return TemplateResources.Find(key, root, parentValues);
        }
    }
}
