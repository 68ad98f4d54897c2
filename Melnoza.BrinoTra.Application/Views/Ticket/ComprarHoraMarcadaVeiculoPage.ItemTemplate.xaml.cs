/*
 * Sets the page's padding from the device service and supplies a code-built list item template.
 * Each cell is a three-column grid whose labels bind to an item's Descricao, Quantidade and Valor.
 * Resources used by the template are looked up through FindResource, which prefers the page's own
 * dictionary over the application's.
 */
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    public partial class ComprarHoraMarcadaVeiculoPage : ContentPage, IViewFor<ComprarHoraMarcadaVeiculoViewModel>, IViewFor
    {
        public ComprarHoraMarcadaVeiculoPage()
        {
            // Each side gets half the device padding, so a horizontal padding of 20 and a vertical
            // padding of 16 give Thickness(10, 8, 10, 8). The service is resolved from the
            // container once per side.
            Padding = new Thickness(
                IoCContainer.Container.Resolve<IDevice>().GetHorizontalPadding() / 2,
                IoCContainer.Container.Resolve<IDevice>().GetVerticalPadding() / 2,
                IoCContainer.Container.Resolve<IDevice>().GetHorizontalPadding() / 2,
                IoCContainer.Container.Resolve<IDevice>().GetVerticalPadding() / 2);

            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        private DataTemplate CreateItemTemplate()
        {
            // The DataTemplate calls LoadItemCell for each cell it creates, so no controls are
            // shared between items.
            return new DataTemplate(LoadItemCell);
        }

        private object LoadItemCell()
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = 2,
                ColumnSpacing = (double)FindResource("SmallSpacing")
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Star widths split the row 5:2:3; with 300 units left after column spacing, the
            // columns get 150, 60 and 90.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            var descricaoLabel = new Label
            {
                FontSize = (double)FindResource("SmallFontSize"),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold
            };
            descricaoLabel.SetBinding(Label.TextProperty, new Binding("Descricao"));
            Grid.SetRow(descricaoLabel, 0);
            Grid.SetColumn(descricaoLabel, 0);
            grid.Children.Add(descricaoLabel);

            var quantidadeLabel = new Label
            {
                FontSize = (double)FindResource("SmallFontSize"),
                FontAttributes = FontAttributes.Bold
            };
            // stringFormat turns a Quantidade of 3 into "Qtde 3".
            quantidadeLabel.SetBinding(Label.TextProperty, new Binding("Quantidade", stringFormat: "Qtde {0}"));
            Grid.SetRow(quantidadeLabel, 0);
            Grid.SetColumn(quantidadeLabel, 1);
            grid.Children.Add(quantidadeLabel);

            var valorLabel = new Label
            {
                FontSize = (double)FindResource("SmallFontSize"),
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            valorLabel.SetBinding(Label.TextProperty, new Binding("Valor", converter: (IValueConverter)FindResource("ValorConverter")));
            Grid.SetRow(valorLabel, 0);
            Grid.SetColumn(valorLabel, 2);
            grid.Children.Add(valorLabel);

            // The grid is returned inside a ViewCell, the cell type that cell-based lists such as
            // ListView expect a template to produce.
            return new ViewCell { View = grid };
        }

        private object FindResource(string key)
        {
            // A page-level key shadows an application-level key of the same name. A key missing
            // from both makes the application dictionary's indexer throw KeyNotFoundException.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
