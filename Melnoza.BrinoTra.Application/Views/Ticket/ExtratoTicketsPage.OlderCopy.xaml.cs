/*
 * Displays a list of ticket statement entries, one framed card per item, built in code instead of
 * XAML. The constructor creates a DataTemplate whose labels bind either to single item fields or
 * to the whole item through converters looked up by key. Those converters supply the code text,
 * status icon, description and a shared text color. The template is then handed to collectionView,
 * whose items come from an "Extratos" property of the binding context. Every resource key is
 * looked up first in the page's Resources and then in the application's Resources.
 */
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Base;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Application.Style;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtratoTicketsPage : SearchPage, IViewFor<ExtratoTicketsViewModel>
    {
        /// <summary>
        /// Hides the inherited ViewModel and reads it from BindingContext. The cast gives null when
        /// no context is set and throws InvalidCastException when the context is not a
        /// BaseViewModel.
        /// </summary>
        public new BaseViewModel ViewModel
        {
            get { return (BaseViewModel)BindingContext; }
            set { BindingContext = value; }
        }
        #region Constructor
        public ExtratoTicketsPage()
        {
            // Must run before anything below, because collectionView and the page's own Resources
            // only exist once the XAML is loaded.
            InitializeComponent();

            Title = AppResources.ExtratoTickets;

            IntilizeList(null);

            // The factory runs once for each cell the list creates, so each item gets its own
            // controls. Every style value is resolved through StaticResource on each call.
            DataTemplate = new DataTemplate(() =>
                                         {
                                             var codigoLabel = new Label
                                             {
                                                 VerticalOptions = LayoutOptions.Center
                                             };
                                             Grid.SetRow(codigoLabel, 0);
                                             Grid.SetColumn(codigoLabel, 0);
                                             // The path "." binds the whole item instead of one
                                             // property. This lets the converter build the code
                                             // text from several fields at once.
                                             codigoLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)StaticResource("LinhaExtratoTicketCodigoConverter")));
                                             // Every text element in the card takes its color from
                                             // the same status converter, so all text in one card
                                             // shares one status-based color.
                                             codigoLabel.SetBinding(Label.TextColorProperty, StatusColorBinding());

                                             var statusImage = new FFImageLoading.Forms.CachedImage
                                             {
                                                 VerticalOptions = LayoutOptions.Center,
                                                 Aspect = Aspect.AspectFit
                                             };
                                             Grid.SetRow(statusImage, 0);
                                             Grid.SetColumn(statusImage, 1);
                                             // Spans rows 0 and 1 of the narrow right column, so
                                             // the icon sits beside both the code line and the
                                             // sale-date line.
                                             Grid.SetRowSpan(statusImage, 2);
                                             statusImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding(".", converter: (IValueConverter)StaticResource("StatusExtratoTicketIconConverter")));

                                             // This caption is fixed text; only its color follows
                                             // the item's status.
                                             var vendidoLabel = new Label
                                             {
                                                 Text = "Vendido em:",
                                                 FontSize = (double)StaticResource("SmallFontSize")
                                             };
                                             vendidoLabel.SetBinding(Label.TextColorProperty, StatusColorBinding());

                                             var dataVendaLabel = new Label
                                             {
                                                 FontSize = (double)StaticResource("SmallFontSize")
                                             };
                                             // Shows saleDate as day/month/year followed by
                                             // 24-hour time with seconds.
                                             dataVendaLabel.SetBinding(Label.TextProperty, new Binding("saleDate", stringFormat: "{0:dd/MM/yyyy HH:mm:ss}"));
                                             dataVendaLabel.SetBinding(Label.TextColorProperty, StatusColorBinding());

                                             var vendaStack = new StackLayout
                                             {
                                                 Orientation = StackOrientation.Horizontal,
                                                 VerticalOptions = LayoutOptions.Center,
                                                 Spacing = (double)StaticResource("MediumSpacing"),
                                                 Children =
                                                 {
                                                     vendidoLabel,
                                                     dataVendaLabel
                                                 }
                                             };
                                             Grid.SetRow(vendaStack, 1);
                                             Grid.SetColumn(vendaStack, 0);

                                             var ticketLabel = new Label
                                             {
                                                 VerticalOptions = LayoutOptions.Center
                                             };
                                             Grid.SetRow(ticketLabel, 2);
                                             Grid.SetColumn(ticketLabel, 0);
                                             // Puts the literal prefix "Ticket: " before the
                                             // ticketId value, for example "Ticket: 123".
                                             ticketLabel.SetBinding(Label.TextProperty, new Binding("ticketId", stringFormat: "Ticket: {0}"));
                                             ticketLabel.SetBinding(Label.TextColorProperty, StatusColorBinding());

                                             var valorLabel = new Label
                                             {
                                                 VerticalOptions = LayoutOptions.Center
                                             };
                                             Grid.SetRow(valorLabel, 3);
                                             Grid.SetColumn(valorLabel, 0);
                                             // The "C" specifier formats value as money using the
                                             // current culture's currency symbol, separators and
                                             // decimal places.
                                             valorLabel.SetBinding(Label.TextProperty, new Binding("value", stringFormat: "Valor: {0:C}"));
                                             valorLabel.SetBinding(Label.TextColorProperty, StatusColorBinding());

                                             var descricaoLabel = new Label
                                             {
                                                 VerticalOptions = LayoutOptions.Center,
                                                 FontSize = (double)StaticResource("SmallFontSize")
                                             };
                                             Grid.SetRow(descricaoLabel, 4);
                                             Grid.SetColumn(descricaoLabel, 0);
                                             // Binds the whole item so the description can be
                                             // derived from its status, not read from a single
                                             // field.
                                             descricaoLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)StaticResource("StatusExtratoTicketDescricaoConverter")));
                                             descricaoLabel.SetBinding(Label.TextColorProperty, StatusColorBinding());

                                             // Children are placed by the Grid.SetRow and
                                             // Grid.SetColumn calls above, not by their order in
                                             // the Children list. Only three explicit auto-height
                                             // rows are declared here.
                                             var grid = new Grid
                                             {
                                                 Padding = (Thickness)StaticResource("MediumPadding"),
                                                 ColumnSpacing = (double)StaticResource("SmallSpacing"),
                                                 RowSpacing = (double)StaticResource("SmallSpacing"),
                                                 RowDefinitions =
                                                 {
                                                     new RowDefinition{ Height= GridLength.Auto },
                                                     new RowDefinition{ Height= GridLength.Auto },
                                                     new RowDefinition{ Height= GridLength.Auto },
                                                 },
                                                 ColumnDefinitions =
                                                 {
                                                     new ColumnDefinition{ Width= new GridLength(75,GridUnitType.Star) },
                                                     new ColumnDefinition{ Width= new GridLength(25,GridUnitType.Star) },
                                                 },
                                                 Children =
                                                 {
                                                     codigoLabel,
                                                     statusImage,
                                                     vendaStack,
                                                     ticketLabel,
                                                     valorLabel,
                                                     descricaoLabel
                                                 }
                                             };

                                             // Wraps the grid in a white rounded frame with no
                                             // inner padding, so the grid's own MediumPadding sets
                                             // the card's inner spacing.
                                             return new ViewCell
                                             {
                                                 View = new ExtFrame
                                                 {
                                                     HorizontalOptions = LayoutOptions.FillAndExpand,
                                                     Margin = (Thickness)StaticResource("SmallMargin"),
                                                     Padding = new Thickness(0),
                                                     CornerRadius = 5f,
                                                     BackgroundColor = Color.White,
                                                     BorderColor = (Color)StaticResource("Divider"),
                                                     Content = grid
                                                 }
                                             };
                                         });

            // Copies the page's binding context as it stands when the constructor runs. The
            // "Extratos" path below is then resolved against that object.
            collectionView.BindingContext = this.BindingContext;

            // Items come from the context's "Extratos" property. Each item becomes the source of
            // the "." bindings and the field paths in the template.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "Extratos");
            collectionView.ItemTemplate= DataTemplate;
        }
        #endregion

        /// <summary>
        /// Builds a new Binding on each call, so each label gets its own instance. A single Binding
        /// object is not attached to several targets.
        /// </summary>
        private Binding StatusColorBinding()
        {
            return new Binding(".", converter: (IValueConverter)StaticResource("StatusExtratoTicketColorConverter"));
        }

        /// <summary>
        /// Resolves a resource by key, giving the page's own dictionary priority over the
        /// application-wide one.
        /// </summary>
        private object StaticResource(string key)
        {
            object value;
            // Resources may be null, so it is checked before the lookup. TryGetValue avoids an
            // exception when the page lacks the key.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            // Falls back to the application dictionary, so the key must be defined in either the
            // page or the application resources.
            return Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
