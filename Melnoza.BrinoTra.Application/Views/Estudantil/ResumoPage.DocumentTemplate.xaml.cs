/*
 * Builds in code the cell template for the document list on the student summary page. Each row
 * shows a bold document name above its description on the left and an image made from the item's
 * bytes on the right. Resource values are looked up in the page dictionary first and in the
 * application dictionary second.
 */
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Estudantil
{
    public partial class ResumoPage : ContentPage, IViewFor<ResumoViewModel>
    {
        /// <summary>
        /// Page Resources win over application Resources for the same key; a key found in neither
        /// makes the application dictionary indexer throw, and the casts at the call sites throw if
        /// the stored value has another type.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Xamarin.Forms.Application.Current.Resources[key];
        }

        private DataTemplate CreateDocumentTemplate()
        {
            // The factory runs once for each cell the list creates, so every cell gets its own
            // Grid and controls.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = (Thickness)FindResource("SmallPadding")
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Columns split the width 7:3; on a row 300 units wide after padding, the text
                // column gets 210 and the image column 90.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                // Binding paths resolve against each list item, so items need nameDocument,
                // descriptionName and Imagem members for these controls to show values.
                nameLabel.SetBinding(Label.TextProperty, "nameDocument");
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, "descriptionName");
                Grid.SetRow(descriptionLabel, 1);
                Grid.SetColumn(descriptionLabel, 0);
                grid.Children.Add(descriptionLabel);

                var image = new CachedImage
                {
                    HeightRequest = 100d,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Aspect = Aspect.AspectFit
                };
                // Imagem is passed through ByteToImageConverter to produce the image source; the
                // row span of 2 keeps the image beside both labels.
                image.SetBinding(CachedImage.SourceProperty, "Imagem", converter: (IValueConverter)FindResource("ByteToImageConverter"));
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, 1);
                Grid.SetRowSpan(image, 2);
                grid.Children.Add(image);

                return new ViewCell { View = grid };
            });
        }
    }
}
