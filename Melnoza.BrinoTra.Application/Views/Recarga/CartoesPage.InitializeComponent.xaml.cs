/*
 * Builds the cards page's view tree in code: converters, a search bar, an empty-state label, a
 * pull-to-refresh card list using LoadCartaoTemplate and an add-card button, all bound to view
 * model properties.
 */
using System;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    public partial class CartoesPage : SearchPage, IViewFor<CartoesViewModel>
    {
        private CartoesPage cartoesPage;
        private SearchBar txtSearch;
        private ListView listCartoes;

        private void InitializeComponent()
        {
            var appResources = global::Xamarin.Forms.Application.Current.Resources;

            cartoesPage = this;

            this.Resources = new ResourceDictionary()
            {
                { "ItemTappedConverter", new Melnoza.BrinoTra.Infra.Application.Converter.ItemTappedEventArgsConverter() },
                { "TipoCartaoHumanizeConverter", new Melnoza.BrinoTra.Application.Converter.TipoCartaoHumanizeConverter() },
                { "DataHoraSaldoConverter", new Melnoza.BrinoTra.Application.Converter.DataHoraSaldoConverter() },
                { "StatusCartaoColorConverter", new Melnoza.BrinoTra.Application.Converter.StatusCartaoColorConverter() },
                { "StatusCartaoIconConverter", new Melnoza.BrinoTra.Application.Converter.StatusCartaoIconConverter() }
            };

            this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetValue(SearchPlaceHolderProperty, "Filtrar por");
            SetBinding(SearchCommandProperty, new Binding("FiltroCommand"));
            this.SetValue(IOSSearchTextColorProperty, Color.White);
            this.IOSSearchBackgroundColor = (Color)appResources["Primary"];
            this.SetBinding(TitleProperty, new Binding("Title"));
            this.SetBinding(IconProperty, new Binding("Icon"));

            StackLayout main = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            main.Children.Add(new Melnoza.BrinoTra.Application.Views.Login.UsuarioLogadoView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)appResources["Primary"]
            });

            txtSearch = new SearchBar()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Filtrar por",
                HeightRequest = 44
            };
            txtSearch.SetBinding(SearchBar.TextProperty, "Filtro");
            txtSearch.SetBinding(SearchBar.SearchCommandProperty, "FiltroCommand");
            txtSearch.SetBinding(SearchBar.SearchCommandParameterProperty, "Filtro");
            txtSearch.TextChanged += txtSearch_TextChanged;
            txtSearch.SetBinding(IsVisibleProperty, "SearchBarIOS10OrMinorVisible");
            main.Children.Add(txtSearch);

            Label semCartoes = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = "Não há cartões.",
                TextColor = (Color)appResources["Primary"],
                HorizontalTextAlignment = TextAlignment.Center
            };
            semCartoes.SetBinding(IsVisibleProperty, "HasNoRecords");
            main.Children.Add(semCartoes);

            StackLayout conteudo = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            conteudo.SetBinding(IsVisibleProperty, "IsNotBusy");

            listCartoes = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = (Color)appResources["Divider"],
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true
            };
            listCartoes.SetBinding(IsVisibleProperty, "IsNotBusy");
            listCartoes.SetBinding(ListView.ItemsSourceProperty, "Cartoes");
            listCartoes.SetBinding(ListView.SelectedItemProperty, "Cartao");
            listCartoes.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCommand"));
            listCartoes.SetBinding(ListView.IsRefreshingProperty, new Binding("IsRefreshing"));

            var itemTapped = new Melnoza.BrinoTra.Infra.Application.Behavior.EventToCommandBehavior()
            {
                EventName = "ItemTapped",
                EventArgsConverter = (IValueConverter)this.Resources["ItemTappedConverter"]
            };
            itemTapped.SetBinding(Melnoza.BrinoTra.Infra.Application.Behavior.EventToCommandBehavior.CommandProperty, "DetalheCommand");
            listCartoes.Behaviors.Add(itemTapped);

            listCartoes.ItemTemplate = new DataTemplate(LoadCartaoTemplate);
            conteudo.Children.Add(listCartoes);

            var frame = new Melnoza.BrinoTra.Infra.Application.Controls.ExtFrame()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = (Thickness)appResources["MediumMargin"],
                Padding = new Thickness(2),
                CornerRadius = 5,
                BackgroundColor = Color.White,
                BorderColor = (Color)appResources["Divider"]
            };
            frame.SetBinding(IsVisibleProperty, "AdicionarCartaoVisivel");

            var adicionar = new Melnoza.BrinoTra.Infra.Application.Controls.ExtButton()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 0, 0, 0),
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.White,
                BorderWidth = 0,
                BorderRadius = 5,
                BorderColor = (Color)appResources["Primary"],
                Image = "ic_mais.png",
                Text = "Adicionar Cartão",
                TextColor = (Color)appResources["Primary"]
            };
            adicionar.SetBinding(Button.CommandProperty, "AdicionarCommand");

            frame.Content = adicionar;
            conteudo.Children.Add(frame);

            main.Children.Add(conteudo);

            this.Content = main;
        }
    }
}
