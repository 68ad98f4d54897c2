/*
 * Adds members to the card payment page: a typed view of its binding context and a factory for
 * list cells. Each cell shows a payment option's descriptive text right-aligned in a label 240
 * units wide.
 */
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    public partial class PagarBloqueioViaCartaoPage : ContentPage, IViewFor<PagarBloqueioCartaoViewModel>
    {
        /// <summary>
        /// Returns null while no binding context is set; a context of another type makes the cast
        /// throw.
        /// </summary>
        public PagarBloqueioCartaoViewModel _viewModel => (PagarBloqueioCartaoViewModel)(this.BindingContext);

        public void Close()
        {
        }

        public void Initialize()
        {
        }

        private DataTemplate CreateFormaPagamentoItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    WidthRequest = 240d,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.End
                };
                // A dynamic resource, so the label follows later changes to SmallFontSize rather
                // than keeping the value read once.
                label.SetDynamicResource(Label.FontSizeProperty, "SmallFontSize");
                label.SetBinding(Label.TextProperty, "descricaoHumanizada");

                return new ViewCell { View = label };
            });
        }
    }
}
