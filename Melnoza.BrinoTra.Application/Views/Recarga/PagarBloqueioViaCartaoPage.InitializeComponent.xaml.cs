/*
 * Builds the payment page's view tree in code as a scrollable framed card under a logged-user
 * header. Paired elements bind one flag directly and through the inverter, so exactly one shows,
 * e.g. the fee list or "Não há taxa".
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Xfx;
using Melnoza.BrinoTra.Application.Converter;
using Melnoza.BrinoTra.Application.Views.Login;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Converter;
using Melnoza.BrinoTra.Infra.Application.Navigation;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    public partial class PagarBloqueioViaCartaoPage : ContentPage, IViewFor<PagarBloqueioCartaoViewModel>, IViewFor
    {
        private ExtPicker pickerFormaPagamento;

        /// <summary>
        /// The style keys used below, such as Primary, are not in the local dictionary and come
        /// from the application's.
        /// </summary>
        private T Recurso<T>(string chave)
        {
            if (Resources != null && Resources.TryGetValue(chave, out object valor))
            {
                return (T)valor;
            }
            return (T)Xamarin.Forms.Application.Current.Resources[chave];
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

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetBinding(TitleProperty, "Title");
            this.SetBinding(IconProperty, "Icon");

            var usuarioLogado = new UsuarioLogadoView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Recurso<Color>("Primary")
            };

            // Valor
            var labelValorTitulo = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = Recurso<double>("SmallFontSize"),
                Text = "Valor:",
                TextColor = Recurso<Color>("Primary"),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var labelValorVazio = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = Recurso<double>("MediumFontSize"),
                TextColor = Recurso<Color>("Primary"),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var labelValor = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Recurso<double>("MediumFontSize"),
                TextColor = Recurso<Color>("Primary"),
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            labelValor.SetBinding(Label.TextProperty, "Valor", converter: valorConverter);

            var stackValorConteudo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = Recurso<double>("SmallSpacing")
            };
            stackValorConteudo.Children.Add(labelValorVazio);
            stackValorConteudo.Children.Add(labelValor);

            var stackValor = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = Recurso<double>("SmallSpacing")
            };
            stackValor.Children.Add(labelValorTitulo);
            stackValor.Children.Add(stackValorConteudo);

            // Taxas
            var labelTaxaTitulo = new Label
            {
                Text = "Taxa:",
                FontSize = Recurso<double>("SmallFontSize"),
                TextColor = Recurso<Color>("Primary"),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var repeaterTaxas = new RepeaterView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            repeaterTaxas.SetBinding(RepeaterView.ItemsSourceProperty, "Taxas");
            repeaterTaxas.SetBinding(IsVisibleProperty, "HaTaxas");
            repeaterTaxas.SetValue(RepeaterView.ItemTemplateProperty, new DataTemplate(new TaxaTemplate().LoadDataTemplate));

            var labelSemTaxa = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Recurso<double>("SmallFontSize"),
                Text = "Não há taxa",
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End
            };
            labelSemTaxa.SetBinding(IsVisibleProperty, "HaTaxas", converter: boolInverterConverter);

            var stackTaxasConteudo = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            stackTaxasConteudo.Children.Add(repeaterTaxas);
            stackTaxasConteudo.Children.Add(labelSemTaxa);

            var stackTaxas = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = Recurso<double>("SmallSpacing")
            };
            stackTaxas.Children.Add(labelTaxaTitulo);
            stackTaxas.Children.Add(stackTaxasConteudo);

            // Valor total
            var labelValorTotalTitulo = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = Recurso<double>("SmallFontSize"),
                Text = "Valor total:",
                TextColor = Recurso<Color>("Primary"),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var labelValorTotal = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Recurso<double>("SmallFontSize"),
                TextColor = Recurso<Color>("Primary"),
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            labelValorTotal.SetBinding(Label.TextProperty, "ValorComTaxa", converter: valorConverter);

            var stackValorTotal = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = Recurso<double>("SmallSpacing")
            };
            stackValorTotal.Children.Add(labelValorTotalTitulo);
            stackValorTotal.Children.Add(labelValorTotal);

            // Forma de pagamento
            var labelPagamentoTitulo = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = Recurso<double>("SmallFontSize"),
                Text = "Pagamento:",
                TextColor = Recurso<Color>("Primary"),
                FontAttributes = FontAttributes.Bold
            };

            pickerFormaPagamento = new ExtPicker
            {
                StyleId = "pickerFormaPagamento",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Title = "Selecione",
                TextColor = Recurso<Color>("Primary")
            };
            pickerFormaPagamento.SetBinding(Picker.ItemsSourceProperty, "FormasPagamento");
            pickerFormaPagamento.SetBinding(Picker.SelectedItemProperty, "FormaPagamento");

            var labelSemFormaPagamento = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Recurso<double>("SmallFontSize"),
                Text = "Nenhuma forma de pagamento disponível",
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelSemFormaPagamento.SetBinding(IsVisibleProperty, "HaFormaPagamento", converter: boolInverterConverter);

            var stackPagamentoConteudo = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            stackPagamentoConteudo.Children.Add(pickerFormaPagamento);
            stackPagamentoConteudo.Children.Add(labelSemFormaPagamento);

            var stackPagamento = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = Recurso<double>("SmallSpacing")
            };
            stackPagamento.Children.Add(labelPagamentoTitulo);
            stackPagamento.Children.Add(stackPagamentoConteudo);

            // Botão pagar
            var botaoPagar = new ExtButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                BorderWidth = 0d,
                BorderColor = Recurso<Color>("Primary"),
                Text = "Pagar",
                TextColor = Recurso<Color>("Primary"),
                WidthRequest = 150d
            };
            botaoPagar.SetValue(Button.BorderRadiusProperty, 5);
            botaoPagar.SetBinding(Button.CommandProperty, "ComprarCommand");
            botaoPagar.SetBinding(IsVisibleProperty, "HaFormaPagamento");

            var frameBotao = new ExtFrame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(2d),
                CornerRadius = 5f,
                BackgroundColor = Color.White,
                BorderColor = Recurso<Color>("Divider"),
                Content = botaoPagar
            };

            var stackDetalhes = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = Recurso<double>("BigSpacing"),
                Padding = new Thickness(8d, 0d, 8d, 8d)
            };
            stackDetalhes.Children.Add(stackValor);
            stackDetalhes.Children.Add(stackTaxas);
            stackDetalhes.Children.Add(stackValorTotal);
            stackDetalhes.Children.Add(stackPagamento);
            stackDetalhes.Children.Add(frameBotao);

            var frameDetalhes = new ExtFrame
            {
                Padding = Recurso<Thickness>("SmallPadding"),
                CornerRadius = 5f,
                BackgroundColor = Color.White,
                BorderColor = Recurso<Color>("Divider"),
                Content = stackDetalhes
            };

            var stackScroll = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = Recurso<Thickness>("SmallPadding"),
                Spacing = Recurso<double>("SmallSpacing")
            };
            stackScroll.Children.Add(frameDetalhes);

            var scroll = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = stackScroll
            };

            var stackConteudo = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0d),
                Padding = new Thickness(0d),
                Spacing = 0d
            };
            stackConteudo.Children.Add(usuarioLogado);
            stackConteudo.Children.Add(scroll);

            var stackPrincipal = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            stackPrincipal.Children.Add(stackConteudo);

            Content = stackPrincipal;
        }
    }
}
