/*
 * Builds SegundaViaCartaoPage's view tree in code: a card with bound rows for Valor, Taxas,
 * ValorComTaxa and the payment picker. Each message label is shown through BoolInverterConverter
 * when its HaTaxas or HaFormaPagamento flag is false.
 */
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Converter;
using Melnoza.BrinoTra.Application.Converter;
using Melnoza.BrinoTra.Application.Views.Login;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Telerik.XamarinForms.Input;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    public partial class SegundaViaCartaoPage : ContentPage, IViewFor<SegundaViaCartaoViewModel>
    {
        private ExtPicker pickerFormaPagamento;

        /// <summary>
        /// Casts an application-level resource; throws if the key is missing or holds another type.
        /// </summary>
        private static T AppResource<T>(string key)
        {
            return (T)Xamarin.Forms.Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            var boolInverterConverter = new BoolInverterConverter();
            var valorConverter = new ValorConverter();

            Resources = new ResourceDictionary
            {
                { "EventArgsConverter", new EventArgsConverter() },
                { "FocusEventArgsConverter", new FocusEventArgsConverter() },
                { "Base64ToImageConverter", new Base64ToImageConverter() },
                { "BoolInverterConverter", boolInverterConverter },
                { "ValorConverter", valorConverter },
                { "TipoCartaoHumanizeConverter", new TipoCartaoHumanizeConverter() }
            };

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            SetBinding(TitleProperty, new Binding("Title"));
            SetBinding(IconProperty, new Binding("Icon"));

            var primary = AppResource<Color>("Primary");
            var divider = AppResource<Color>("Divider");
            var smallPadding = AppResource<Thickness>("SmallPadding");
            var smallSpacing = AppResource<double>("SmallSpacing");
            var bigSpacing = AppResource<double>("BigSpacing");
            var smallFontSize = AppResource<double>("SmallFontSize");
            var mediumFontSize = AppResource<double>("MediumFontSize");

            var rootStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var mainStack = new StackLayout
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
                BackgroundColor = primary
            };

            var scroll = new Xamarin.Forms.ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var scrollContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = smallPadding,
                Spacing = smallSpacing
            };

            var card = new ExtFrame
            {
                Padding = smallPadding,
                CornerRadius = 5,
                BackgroundColor = Color.White,
                BorderColor = divider
            };

            var cardContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = bigSpacing,
                Padding = new Thickness(8, 0, 8, 8)
            };

            // Valor
            var valorTitulo = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = smallFontSize,
                Text = "Valor:",
                TextColor = primary,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var valorVazio = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = mediumFontSize,
                TextColor = primary,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var valorLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = mediumFontSize,
                TextColor = primary,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            valorLabel.SetBinding(Label.TextProperty, new Binding("Valor", converter: valorConverter));

            var valorValores = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = smallSpacing,
                Children = { valorVazio, valorLabel }
            };

            var valorRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = smallSpacing,
                Children = { valorTitulo, valorValores }
            };
            cardContent.Children.Add(valorRow);

            // Taxas
            var taxaRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = smallSpacing
            };

            var taxaTitulo = new Label
            {
                Text = "Taxa:",
                FontSize = smallFontSize,
                TextColor = primary,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            taxaRow.Children.Add(taxaTitulo);

            var taxasStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            var taxasRepeater = new RepeaterView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            taxasRepeater.SetBinding(RepeaterView.ItemsSourceProperty, new Binding("Taxas"));
            taxasRepeater.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding("HaTaxas"));

            var taxaItemTemplate = new TaxaItemTemplate();
            var taxasTemplate = new DataTemplate(taxaItemTemplate.LoadDataTemplate);
            taxaItemTemplate.parentValues = new object[]
            {
                taxasTemplate, taxasRepeater, taxasStack, taxaRow, cardContent, card,
                scrollContent, scroll, mainStack, rootStack, this
            };
            taxaItemTemplate.root = this;
            taxasRepeater.SetValue(RepeaterView.ItemTemplateProperty, taxasTemplate);
            taxasStack.Children.Add(taxasRepeater);

            var semTaxaLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = smallFontSize,
                Text = "Não há taxa",
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End
            };
            semTaxaLabel.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding("HaTaxas", converter: boolInverterConverter));
            taxasStack.Children.Add(semTaxaLabel);

            taxaRow.Children.Add(taxasStack);
            cardContent.Children.Add(taxaRow);

            // Valor total
            var totalTitulo = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = smallFontSize,
                Text = "Valor total:",
                TextColor = primary,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var totalLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = smallFontSize,
                TextColor = primary,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            totalLabel.SetBinding(Label.TextProperty, new Binding("ValorComTaxa", converter: valorConverter));

            var totalRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = smallSpacing,
                Children = { totalTitulo, totalLabel }
            };
            cardContent.Children.Add(totalRow);

            // Pagamento
            var pagamentoTitulo = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = smallFontSize,
                Text = "Pagamento:",
                TextColor = primary,
                FontAttributes = FontAttributes.Bold
            };

            var pagamentoStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            pickerFormaPagamento = new ExtPicker
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Title = "Selecione",
                TextColor = primary
            };
            pickerFormaPagamento.SetBinding(Xamarin.Forms.Picker.ItemsSourceProperty, new Binding("FormasPagamento"));
            pickerFormaPagamento.SetBinding(Xamarin.Forms.Picker.SelectedItemProperty, new Binding("FormaPagamento"));
            pagamentoStack.Children.Add(pickerFormaPagamento);

            var semPagamentoLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = smallFontSize,
                Text = "Nenhuma forma de pagamento disponível",
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            semPagamentoLabel.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding("HaFormaPagamento", converter: boolInverterConverter));
            pagamentoStack.Children.Add(semPagamentoLabel);

            var pagamentoRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = smallSpacing,
                Children = { pagamentoTitulo, pagamentoStack }
            };
            cardContent.Children.Add(pagamentoRow);

            // Pagar
            var pagarButton = new ExtButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                BorderWidth = 0,
                BorderRadius = 5,
                BorderColor = primary,
                Text = "Pagar",
                TextColor = primary,
                WidthRequest = 150
            };
            pagarButton.SetBinding(Button.CommandProperty, new Binding("ComprarCommand"));
            pagarButton.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding("HaFormaPagamento"));

            var pagarFrame = new ExtFrame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(2),
                CornerRadius = 5,
                BackgroundColor = Color.White,
                BorderColor = divider,
                Content = pagarButton
            };
            cardContent.Children.Add(pagarFrame);

            card.Content = cardContent;
            scrollContent.Children.Add(card);
            scroll.Content = scrollContent;

            mainStack.Children.Add(usuarioLogado);
            mainStack.Children.Add(scroll);
            rootStack.Children.Add(mainStack);

            Content = rootStack;
        }
    }
}
