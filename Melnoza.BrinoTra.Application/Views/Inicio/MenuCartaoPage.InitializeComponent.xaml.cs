/*
 * Builds the card menu page in code: a logged-user header above a stack of framed buttons, some
 * followed by a picker, and wires their commands, click handlers and picker selection handlers.
 * Button frames show or hide through bindings to view-model flags, while picker frames start
 * invisible. The four pickers are registered in the page's name scope and kept in fields for the
 * rest of the partial class.
 */
using Melnoza.BrinoTra.Application.Converter;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Application.Views.Login;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Inicio
{
    public partial class MenuCartaoPage : ContentPage, IViewFor<MenuCartaoViewModel>, IViewFor
    {
        private Picker cartao_picker;
        private Picker cartao_picker_novamente;
        private Picker cartao2Via_picker;
        private Picker restricao_picker;

        /// <summary>
        /// The local picker variables shadow the fields of the same name and are copied into them
        /// at the end; page Resources hold only the type converter, so every other resource key
        /// used here resolves from the application dictionary.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "TipoCartaoHumanizeConverter", new TipoCartaoHumanizeConverter() }
            };
            this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            this.SetBinding(Page.TitleProperty, new Binding("Title"));
            this.SetBinding(Page.IconProperty, new Binding("Icon"));

            var usuarioLogado = new UsuarioLogadoView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = GetMenuResource<Color>("Primary")
            };

            var menuLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 30, 0, 0),
                Padding = GetMenuResource<Thickness>("BigPadding"),
                Spacing = GetMenuResource<double>("BigSpacing")
            };

            var recargaButton = CreateMenuButton("Recarga de Cartão", "ic_recarga.png");
            recargaButton.SetBinding(Button.CommandProperty, new Binding("RecargaCommand"));
            menuLayout.Children.Add(CreateMenuFrame(recargaButton, "MenuRecargaCartao"));

            var primeiraViaButton = CreateMenuButton("Solicitação de 1ª Via de Cartão", "ic_recarga.png");
            primeiraViaButton.Clicked += ShowPicker;
            menuLayout.Children.Add(CreateMenuFrame(primeiraViaButton, "MenuPrimeiraVia"));

            var cartao_picker = CreateMenuPicker("Tipos de Cartão", "TiposCartao", "cartao_picker");
            cartao_picker.SelectedIndexChanged += Cartao_picker_SelectedIndexChanged;
            menuLayout.Children.Add(CreateMenuFrame(cartao_picker, null));

            var primeiraViaNovamenteButton = CreateMenuButton("Solicitação de 1ª Via de Cartão", "ic_recarga.png");
            primeiraViaNovamenteButton.Clicked += ShowPickerNovamente;
            menuLayout.Children.Add(CreateMenuFrame(primeiraViaNovamenteButton, "MenuPrimeiraViaNovamente"));

            var cartao_picker_novamente = CreateMenuPicker("Tipos de Cartão", "TiposPermitePrimeiraViaNovamente", "cartao_picker_novamente");
            cartao_picker_novamente.SelectedIndexChanged += Cartao_picker_novamente_SelectedIndexChanged;
            menuLayout.Children.Add(CreateMenuFrame(cartao_picker_novamente, null));

            var segundaViaButton = CreateMenuButton("Solicitação de 2ª Via de Cartão", "ic_recarga.png");
            segundaViaButton.Clicked += ShowPicker2Via;
            menuLayout.Children.Add(CreateMenuFrame(segundaViaButton, "SegundaVia"));

            var cartao2Via_picker = CreateMenuPicker("Motivo da Solicitação", "MotivosRestricao", "cartao2Via_picker");
            cartao2Via_picker.SelectedIndexChanged += Cartao2Via_picker_SelectedIndexChanged;
            menuLayout.Children.Add(CreateMenuFrame(cartao2Via_picker, null));

            var bloqueioButton = CreateMenuButton("Bloqueio de cartão", "ic_recarga.png");
            bloqueioButton.Clicked += ShowPickerBloqueio;
            menuLayout.Children.Add(CreateMenuFrame(bloqueioButton, "BloqueioCartao"));

            var restricao_picker = CreateMenuPicker("Motivo da Restrição", "MotivosRestricao", "restricao_picker");
            restricao_picker.SelectedIndexChanged += restricao_picker_SelectedIndexChanged;
            menuLayout.Children.Add(CreateMenuFrame(restricao_picker, null));

            var recadastroButton = CreateMenuButton("Recadastro de Benefício", "ic_recadastramento.png");
            recadastroButton.SetBinding(Button.CommandProperty, new Binding("RecadastroEstudantilCommand"));
            menuLayout.Children.Add(CreateMenuFrame(recadastroButton, "MenuRecadastramentoEstudantil"));

            var redirecionamentoButton = CreateMenuButton("Recadastro de Benefício", "ic_recadastramento.png");
            redirecionamentoButton.SetBinding(Button.CommandProperty, new Binding("PopUpRedirecionamentoCommand"));
            menuLayout.Children.Add(CreateMenuFrame(redirecionamentoButton, "PopUpRedirecionamento"));

            var extratoButton = CreateMenuButton("Extrato do usuário", "ic_extrato.png");
            extratoButton.SetBinding(Button.CommandProperty, new Binding("ExtratoUsuarioCommand"));
            menuLayout.Children.Add(CreateMenuFrame(extratoButton, "ExtratoUsuario"));

            var solicitacoesButton = CreateMenuButton("Solicitações de Cartão", "ic_extrato.png");
            solicitacoesButton.SetBinding(Button.CommandProperty, new Binding("SolicitacoesUsuarioCommand"));
            menuLayout.Children.Add(CreateMenuFrame(solicitacoesButton, "MenuSolicitacoesCartao"));

            var rootLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            rootLayout.Children.Add(usuarioLogado);
            rootLayout.Children.Add(menuLayout);

            var scroll = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = rootLayout
            };

            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("cartao_picker", cartao_picker);
            nameScope.RegisterName("cartao_picker_novamente", cartao_picker_novamente);
            nameScope.RegisterName("cartao2Via_picker", cartao2Via_picker);
            nameScope.RegisterName("restricao_picker", restricao_picker);

            this.cartao_picker = cartao_picker;
            this.cartao_picker_novamente = cartao_picker_novamente;
            this.cartao2Via_picker = cartao2Via_picker;
            this.restricao_picker = restricao_picker;

            Content = scroll;
        }

        /// <summary>
        /// Looks up the key in page Resources, then in application Resources; for value types the
        /// cast must match the stored type exactly, so a boxed int stored under "BigSpacing" would
        /// fail the cast to double.
        /// </summary>
        private T GetMenuResource<T>(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return (T)value;
            return (T)Xamarin.Forms.Application.Current.Resources[key];
        }

        private ExtFrame CreateMenuFrame(View content, string isVisiblePath)
        {
            var frame = new ExtFrame()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(4),
                CornerRadius = 5f,
                BackgroundColor = Color.White,
                BorderColor = GetMenuResource<Color>("Divider")
            };
            // A null path leaves the frame hidden with no binding; any other path binds visibility
            // to that view-model property.
            if (isVisiblePath != null)
                frame.SetBinding(VisualElement.IsVisibleProperty, new Binding(isVisiblePath));
            else
                frame.IsVisible = false;
            frame.Content = content;
            return frame;
        }

        private ExtButton CreateMenuButton(string text, string image)
        {
            var primary = GetMenuResource<Color>("Primary");
            var button = new ExtButton()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 0, 0, 0),
                BackgroundColor = Color.White,
                HeightRequest = 50,
                BorderWidth = 0,
                BorderRadius = 5,
                BorderColor = primary,
                Text = text,
                TextColor = primary,
                Image = image
            };
            // Attached value that places the image to the left of the text on iOS.
            button.SetValue(ExtButton.IOSImageOrientationProperty, ControlsEnums.ImageOrientationEnum.ImageToLeft);
            return button;
        }

        private static Picker CreateMenuPicker(string title, string itemsSourcePath, string styleId)
        {
            var picker = new Picker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.White,
                Title = title,
                StyleId = styleId
            };
            // StyleId repeats the name the picker is registered under in the name scope; its items
            // come from the bound view-model list.
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsSourcePath));
            return picker;
        }
    }
}
