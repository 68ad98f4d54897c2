/*
 * Builds the cards list's item view in code: each card becomes a framed grid showing a status
 * icon, serial number, card type, name, balance and balance update time, with context actions to
 * rename or remove it. Resources are looked up on the page first and then on the application. Most
 * text colors come from one status converter applied to the whole card object, so every label
 * changes color together with the card's status.
 */
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    public partial class CartoesPage : SearchPage, IViewFor<CartoesViewModel>
    {
        /// <summary>
        /// Looks up the key in the page's own Resources and then in the application's, returning
        /// null when neither has it. Callers that unbox the result to Thickness, Color or double
        /// would then throw, so those keys must exist in one of the two dictionaries.
        /// </summary>
        private object GetStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Xamarin.Forms.Application.Current != null && Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// Returns object so it fits DataTemplate's Func&lt;object&gt; constructor, which calls it
        /// whenever a new cell is created; InitializeComponent passes this method directly.
        /// </summary>
        private object LoadCartaoTemplate()
        {
            var cell = new ViewCell();

            var renomear = new MenuItem { Text = "Renomear" };
            // The cell's BindingContext is the card item, so the command is reached through the
            // page (source: this) and its BindingContext, the view model. The '.' parameter hands
            // the card itself to the command.
            renomear.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.NomearCartaoCommand", source: this));
            renomear.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            cell.ContextActions.Add(renomear);

            var remover = new MenuItem { Text = "Remover", IsDestructive = true };
            remover.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.RemoverCartaoCommand", source: this));
            remover.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            cell.ContextActions.Add(remover);

            var frame = new ExtFrame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = (Thickness)GetStaticResource("SmallMargin"),
                Padding = new Thickness(0d),
                CornerRadius = 5f,
                BackgroundColor = Color.White,
                BorderColor = (Color)GetStaticResource("Divider")
            };

            var grid = new Grid
            {
                Padding = (Thickness)GetStaticResource("SmallPadding"),
                RowSpacing = (double)GetStaticResource("SmallSpacing"),
                ColumnSpacing = (double)GetStaticResource("SmallSpacing")
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Star widths split the space 1:5:1:1, so a 320-unit row, ignoring spacing, gives
            // columns of 40, 200, 40 and 40. The icon uses column 0, the text uses columns 1 to 2
            // and the arrow uses column 3.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var statusConverter = (IValueConverter)GetStaticResource("StatusCartaoColorConverter");

            var iconeStatus = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(iconeStatus, 0);
            Grid.SetColumn(iconeStatus, 0);
            // Spanning all five rows centres the icon vertically against the whole text block.
            Grid.SetRowSpan(iconeStatus, 5);
            // The icon converter receives the whole card, so the image can depend on any of its
            // fields.
            iconeStatus.SetBinding(CachedImage.SourceProperty, new Binding(".", converter: (IValueConverter)GetStaticResource("StatusCartaoIconConverter")));
            grid.Children.Add(iconeStatus);

            var numeroLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = (double)GetStaticResource("SmallFontSize"),
                LineBreakMode = LineBreakMode.NoWrap
            };
            Grid.SetRow(numeroLabel, 0);
            Grid.SetColumn(numeroLabel, 1);
            // Number and type span columns 1 and 2, while name, balance and update time stay in
            // column 1, which leaves column 2 empty on those rows.
            Grid.SetColumnSpan(numeroLabel, 2);
            numeroLabel.SetBinding(Label.TextProperty, new Binding("NumeroSerieCartao"));
            numeroLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: statusConverter));
            grid.Children.Add(numeroLabel);

            var seta = new CachedImage
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Source = "ic_seta.png"
            };
            Grid.SetRow(seta, 0);
            Grid.SetColumn(seta, 3);
            Grid.SetRowSpan(seta, 5);
            grid.Children.Add(seta);

            var tipoLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = (double)GetStaticResource("SmallFontSize"),
                LineBreakMode = LineBreakMode.NoWrap
            };
            Grid.SetRow(tipoLabel, 1);
            Grid.SetColumn(tipoLabel, 1);
            Grid.SetColumnSpan(tipoLabel, 2);
            tipoLabel.SetBinding(Label.TextProperty, new Binding("AreaPermiteRecarga.TipoCartaoDesc", converter: (IValueConverter)GetStaticResource("TipoCartaoHumanizeConverter")));
            tipoLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: statusConverter));
            grid.Children.Add(tipoLabel);

            // Only the name truncates with an ellipsis; the other labels use NoWrap.
            var nomeLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = (double)GetStaticResource("SmallFontSize"),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(nomeLabel, 2);
            Grid.SetColumn(nomeLabel, 1);
            nomeLabel.SetBinding(Label.TextProperty, new Binding("Nome"));
            nomeLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: statusConverter));
            grid.Children.Add(nomeLabel);

            var saldoLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = (double)GetStaticResource("SmallFontSize"),
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.NoWrap
            };
            Grid.SetRow(saldoLabel, 3);
            Grid.SetColumn(saldoLabel, 1);
            // '{0:C}' formats the balance as currency in the current culture.
            saldoLabel.SetBinding(Label.TextProperty, new Binding("AreaPermiteRecarga.Saldo", stringFormat: "Saldo: {0:C}"));
            saldoLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: statusConverter));
            // Visibility is bound to the logged user's settings on GlobalResources.Current rather
            // than to the card, so balance and update time are shown or hidden for every card
            // together.
            saldoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Usuario.funcionalidade.recarga.exibeSaldo", source: GlobalResources.Current));
            grid.Children.Add(saldoLabel);

            var atualizacaoLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = (double)GetStaticResource("SmallFontSize"),
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.NoWrap
            };
            Grid.SetRow(atualizacaoLabel, 4);
            Grid.SetColumn(atualizacaoLabel, 1);
            // The converter runs first, and the string format is applied to its output.
            atualizacaoLabel.SetBinding(Label.TextProperty, new Binding("AreaPermiteRecarga.dataAtualizacaoSaldo", converter: (IValueConverter)GetStaticResource("DataHoraSaldoConverter"), stringFormat: "Atualização: {0:C}"));
            atualizacaoLabel.SetBinding(Label.TextColorProperty, new Binding(".", converter: statusConverter));
            atualizacaoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Usuario.funcionalidade.recarga.exibeSaldo", source: GlobalResources.Current));
            grid.Children.Add(atualizacaoLabel);

            // The grid becomes the frame's content and the frame becomes the cell's view; the
            // returned ViewCell also carries the two context actions.
            frame.Content = grid;
            cell.View = frame;
            return cell;
        }
    }
}
