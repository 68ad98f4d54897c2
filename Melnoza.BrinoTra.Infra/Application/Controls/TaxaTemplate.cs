using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Controls
{
    /// <summary>
    /// Item template of a fee list (DetalheTaxaDTO): a cell with the fee's description, right
    /// aligned. Passed as <c>new DataTemplate(loader.LoadDataTemplate)</c>; root and parentValues
    /// are where the template's resources are looked up.
    /// </summary>
    public class TaxaTemplate
    {
        public Page root;

        public object[] parentValues;

        public object LoadDataTemplate()
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 240d,
                FontSize = (double)TemplateResources.Find("SmallFontSize", root, parentValues),
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End
            };
            label.SetBinding(Label.TextProperty, "descricaoHumanizada");

            return new ViewCell { View = label };
        }
    }
}
