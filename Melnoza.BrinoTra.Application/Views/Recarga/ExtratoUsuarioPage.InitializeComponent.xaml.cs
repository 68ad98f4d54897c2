/*
 * Builds the user statement page's view tree in code. It registers converters, binds the title,
 * icon and search command to the view model, and stacks a logged-user header, an origin filter
 * picker that fires a filter command, an empty-state label and a pull-to-refresh list shown only
 * while not busy.
 */
using Melnoza.BrinoTra.Infra.Application.Behavior;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Converter;
using Melnoza.BrinoTra.Infra.Application.Navigation;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melnoza.BrinoTra.Application.Converter;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Application.Views.Login;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    public partial class ExtratoUsuarioPage : SearchPage, IViewFor<ExtratoUsuarioViewModel>
    {
        private ExtratoUsuarioPage extratoUsuarioPage;
        private ListView listCartoes;

        private void InitializeComponent()
        {
            extratoUsuarioPage = this;

            Resources = new ResourceDictionary
            {
                { "EventArgsConverter", new EventArgsConverter() },
                { "StatusExtratoUsuarioColorConverter", new StatusExtratoUsuarioColorConverter() },
                { "DataHoraExtratoConverter", new DataHoraExtratoConverter() },
                { "LinhaExtratoConverter", new LinhaExtratoConverter() },
                { "OrigemExtratoUsuarioConverter", new OrigemExtratoUsuarioConverter() }
            };

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(SearchPage.SearchPlaceHolderProperty, "Filtrar por");
            this.SetBinding(SearchPage.SearchCommandProperty, "FiltroCommand");
            SetValue(SearchPage.IOSSearchTextColorProperty, Color.White);
            IOSSearchBackgroundColor = GetResource<Color>("Primary");
            this.SetBinding(Page.TitleProperty, "Title");
            this.SetBinding(Page.IconProperty, "Icon");

            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };

            var usuarioLogado = new UsuarioLogadoView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = GetResource<Color>("Primary")
            };
            layout.Children.Add(usuarioLogado);

            var frameFiltro = new ExtFrame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = GetResource<Thickness>("SmallMargin"),
                Padding = GetResource<Thickness>("SmallPadding"),
                CornerRadius = 5f,
                BackgroundColor = Color.White,
                BorderColor = GetResource<Color>("Divider")
            };

            var pickerOrigem = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Title = "Filtrar por Origem",
                TextColor = GetResource<Color>("Primary")
            };
            pickerOrigem.SetBinding(Picker.ItemsSourceProperty, "ListaStatusFiltro");
            pickerOrigem.SetBinding(Picker.SelectedItemProperty, "StatusFiltro");

            var filtroBehavior = new EventToCommandBehavior();
            filtroBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "SelectedIndexChanged");
            filtroBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "FiltroStatusCommand");
            filtroBehavior.EventArgsConverter = (IValueConverter)Resources["EventArgsConverter"];
            pickerOrigem.Behaviors.Add(filtroBehavior);

            frameFiltro.Content = pickerOrigem;
            layout.Children.Add(frameFiltro);

            var semRegistros = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = "Não há extrato de utilização do usuário.",
                TextColor = GetResource<Color>("Primary"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            semRegistros.SetBinding(VisualElement.IsVisibleProperty, "HasNoRecords");
            layout.Children.Add(semRegistros);

            listCartoes = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                Margin = new Thickness(0, 5, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = GetResource<Color>("Divider"),
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true
            };
            listCartoes.SetBinding(VisualElement.IsVisibleProperty, "IsNotBusy");
            listCartoes.SetBinding(ListView.ItemsSourceProperty, "Extratos");
            listCartoes.SetBinding(ListView.SelectedItemProperty, "Extrato");
            listCartoes.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            listCartoes.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");

            var itemTemplateLoader = new ExtratoItemTemplate();
            var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.parentValues = new object[] { itemTemplate, listCartoes, layout, this };
            itemTemplateLoader.root = this;
            listCartoes.ItemTemplate = itemTemplate;
            layout.Children.Add(listCartoes);

            Content = layout;
        }

        /// <summary>
        /// Checks the page's own dictionary first, then the application's; a key missing from both
        /// makes the application indexer throw, and a value of another type fails the cast.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var local))
                return (T)local;
            return (T)Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
