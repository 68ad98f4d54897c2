/*
 * Builds the first-copy card page in code with the same layout as the payment page: value, fees,
 * total, a payment picker and a pay button in a framed scrollable card. The back button always
 * goes through the view model's VoltarCommand.
 */
using Melnoza.BrinoTra.Application.Converter;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Application.Views.Login;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Converter;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    public partial class PrimeiraViaCartaoPage : ContentPage,IViewFor<PrimeiraViaCartaoViewModel>
    {
        private ExtPicker pickerFormaPagamento;

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the press, so leaving the page is left entirely to
            // VoltarCommand.
            ViewModel.VoltarCommand.Execute(null);
            return true;
        }

        /// <summary>
        /// Reads only application resources, so the converters below are taken from the page's
        /// dictionary directly.
        /// </summary>
        private static T GetResource<T>(string key)
        {
            return (T)Xamarin.Forms.Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "EventArgsConverter", new EventArgsConverter() },
                { "FocusEventArgsConverter", new FocusEventArgsConverter() },
                { "Base64ToImageConverter", new Base64ToImageConverter() },
                { "BoolInverterConverter", new BoolInverterConverter() },
                { "ValorConverter", new ValorConverter() },
                { "TipoCartaoHumanizeConverter", new TipoCartaoHumanizeConverter() }
            };

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetBinding(TitleProperty, "Title");
            this.SetBinding(IconProperty, "Icon");

            var valorConverter = (IValueConverter)Resources["ValorConverter"];
            var boolInverterConverter = (IValueConverter)Resources["BoolInverterConverter"];

            var usuarioLogadoView = new UsuarioLogadoView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = GetResource<Color>("Primary")
            };

            // Valor
            var lblValorTitulo = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = GetResource<double>("SmallFontSize"),
                Text = "Valor:",
                TextColor = GetResource<Color>("Primary"),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var lblValorVazio = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = GetResource<double>("MediumFontSize"),
                TextColor = GetResource<Color>("Primary"),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var lblValor = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = GetResource<double>("MediumFontSize"),
                TextColor = GetResource<Color>("Primary"),
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            lblValor.SetBinding(Label.TextProperty, new Binding("Valor", converter: valorConverter));

            var valorLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = GetResource<double>("SmallSpacing"),
                Children =
                {
                    lblValorTitulo,
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = GetResource<double>("SmallSpacing"),
                        Children = { lblValorVazio, lblValor }
                    }
                }
            };

            // Taxa
            var lblTaxaTitulo = new Label
            {
                Text = "Taxa:",
                FontSize = GetResource<double>("SmallFontSize"),
                TextColor = GetResource<Color>("Primary"),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var taxasView = new RepeaterView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            taxasView.SetBinding(RepeaterView.ItemsSourceProperty, "Taxas");
            taxasView.SetBinding(IsVisibleProperty, "HaTaxas");
            taxasView.SetValue(RepeaterView.ItemTemplateProperty, new DataTemplate(new TaxaTemplate { root = this }.LoadDataTemplate));

            var lblSemTaxa = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = GetResource<double>("SmallFontSize"),
                Text = "Não há taxa",
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End
            };
            lblSemTaxa.SetBinding(IsVisibleProperty, new Binding("HaTaxas", converter: boolInverterConverter));

            var taxaLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = GetResource<double>("SmallSpacing"),
                Children =
                {
                    lblTaxaTitulo,
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Children = { taxasView, lblSemTaxa }
                    }
                }
            };

            // Valor total
            var lblValorTotalTitulo = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = GetResource<double>("SmallFontSize"),
                Text = "Valor total:",
                TextColor = GetResource<Color>("Primary"),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var lblValorTotal = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = GetResource<double>("SmallFontSize"),
                TextColor = GetResource<Color>("Primary"),
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            lblValorTotal.SetBinding(Label.TextProperty, new Binding("ValorComTaxa", converter: valorConverter));

            var valorTotalLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = GetResource<double>("SmallSpacing"),
                Children = { lblValorTotalTitulo, lblValorTotal }
            };

            // Pagamento
            var lblPagamentoTitulo = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = GetResource<double>("SmallFontSize"),
                Text = "Pagamento:",
                TextColor = GetResource<Color>("Primary"),
                FontAttributes = FontAttributes.Bold
            };

            pickerFormaPagamento = new ExtPicker
            {
                StyleId = "pickerFormaPagamento",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Title = "Selecione",
                TextColor = GetResource<Color>("Primary")
            };
            pickerFormaPagamento.SetBinding(Picker.ItemsSourceProperty, "FormasPagamento");
            pickerFormaPagamento.SetBinding(Picker.SelectedItemProperty, "FormaPagamento");

            var lblSemFormaPagamento = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = GetResource<double>("SmallFontSize"),
                Text = "Nenhuma forma de pagamento disponível",
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            lblSemFormaPagamento.SetBinding(IsVisibleProperty, new Binding("HaFormaPagamento", converter: boolInverterConverter));

            var pagamentoLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = GetResource<double>("SmallSpacing"),
                Children =
                {
                    lblPagamentoTitulo,
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children = { pickerFormaPagamento, lblSemFormaPagamento }
                    }
                }
            };

            // Pagar
            var btnPagar = new ExtButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                BorderWidth = 0,
                BorderRadius = 5,
                BorderColor = GetResource<Color>("Primary"),
                Text = "Pagar",
                TextColor = GetResource<Color>("Primary"),
                WidthRequest = 150
            };
            btnPagar.SetBinding(Button.CommandProperty, "ComprarCommand");
            btnPagar.SetBinding(IsVisibleProperty, "HaFormaPagamento");

            var pagarFrame = new ExtFrame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(2),
                CornerRadius = 5f,
                BackgroundColor = Color.White,
                BorderColor = GetResource<Color>("Divider"),
                Content = btnPagar
            };

            var conteudoFrame = new ExtFrame
            {
                Padding = GetResource<Thickness>("SmallPadding"),
                CornerRadius = 5f,
                BackgroundColor = Color.White,
                BorderColor = GetResource<Color>("Divider"),
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = GetResource<double>("BigSpacing"),
                    Padding = new Thickness(8, 0, 8, 8),
                    Children = { valorLayout, taxaLayout, valorTotalLayout, pagamentoLayout, pagarFrame }
                }
            };

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = GetResource<Thickness>("SmallPadding"),
                    Spacing = GetResource<double>("SmallSpacing"),
                    Children = { conteudoFrame }
                }
            };

            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        Spacing = 0,
                        Children = { usuarioLogadoView, scrollView }
                    }
                }
            };
        }
    }
}
