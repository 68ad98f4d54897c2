/*
 * Builds the card template for every statement entry; the page constructor gives this same
 * template to both branches of its template selector. Each card is a white, rounded, bordered
 * frame around a four-row grid. Rows 0 to 3 hold the ticket code, the card type description, the
 * sale date, and a status description with the value beside it. A status icon fills column 1
 * across rows 0 to 2. Every text colour binds the whole entry through
 * StatusExtratoTicketColorConverter, so one status drives all the colours in a card.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    public partial class ExtratoTicketsPage : SearchPage, IViewFor<ExtratoTicketsViewModel>
    {
        DataTemplate LoadDataTemplate()
        {
            // The factory runs once per created cell, so every resource lookup and converter cast
            // below repeats for each cell. It captures this because Resources refers to the page's
            // own dictionary, while layout values come from the application.
            return new DataTemplate(() =>
            {
                Grid grid = new Grid();

                // With frame Padding 0 and grid Padding MediumPadding, the inner spacing sits on
                // the grid; the frame's Margin separates neighbouring cards.
                ExtFrame frame = new ExtFrame
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = (Thickness)Xamarin.Forms.Application.Current.Resources["SmallMargin"],
                    Padding = new Thickness(0),
                    CornerRadius = 5,
                    BackgroundColor = Color.White,
                    BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["Divider"],
                    Content = grid
                };

                var padding = (Thickness)Xamarin.Forms.Application.Current.Resources["MediumPadding"];
                // Both spacings read the same SmallSpacing key, so rows and columns are spaced
                // equally.
                var spacingV = (double)Xamarin.Forms.Application.Current.Resources["SmallSpacing"];
                var spacingH = (double)Xamarin.Forms.Application.Current.Resources["SmallSpacing"];

                grid.Padding = padding;

                grid.ColumnSpacing = (double)spacingH;
                grid.RowSpacing = (double)spacingV;

                // Parsing 'Auto' yields an auto row, so each of the four rows sizes to its tallest
                // child.
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

                // '75*' and '25*' split the width left after padding and spacing 3:1. With 300
                // units left, column 0 gets 225 and column 1 gets 75.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("75*") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("25*") });

                Label ticketCodigo = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };

                Grid.SetRow(ticketCodigo, 0);
                Grid.SetColumn(ticketCodigo, 0);
                
                // The path '.' hands the converter the whole entry rather than one property, so
                // the code text can combine several fields.
                Binding txtTicketCodigoBind = new Binding(".")
                {
                    Converter = (IValueConverter)Resources["LinhaExtratoTicketCodigoConverter"]
                };

                ticketCodigo.SetBinding(Label.TextProperty, txtTicketCodigoBind);

                // The code's text colour follows the entry's status; the same converter key is
                // reused for every other label below.
                Binding ticketLabelCorBind = new Binding(".")
                {
                    Converter = (IValueConverter)Resources["StatusExtratoTicketColorConverter"]
                };

                ticketCodigo.SetBinding(Label.TextColorProperty, ticketLabelCorBind);

                grid.Children.Add(ticketCodigo);

                CachedImage ticketStatusIcon = new CachedImage
                {
                    VerticalOptions = LayoutOptions.Center
                };

                Grid.SetRow(ticketStatusIcon, 0);
                Grid.SetColumn(ticketStatusIcon, 1);
                // Spanning rows 0 to 2 keeps the icon beside the code, card type and sale date,
                // and leaves row 3 of column 1 for the value.
                Grid.SetRowSpan(ticketStatusIcon, 3);

                Binding ticketStatusIconBind = new Binding(".")
                {
                    Converter = (IValueConverter)Resources["StatusExtratoTicketIconConverter"]
                };

                ticketStatusIcon.SetBinding(CachedImage.SourceProperty, ticketStatusIconBind);
                // AspectFit scales the image to fit its cell without cropping.
                ticketStatusIcon.Aspect = Xamarin.Forms.Aspect.AspectFit;

                grid.Children.Add(ticketStatusIcon);

                Label ticketCampaignLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center
                };

                Grid.SetRow(ticketCampaignLabel, 1);
                Grid.SetColumn(ticketCampaignLabel, 0);

                // This nested path reads cardTypeDescription from the entry's cardType object.
                ticketCampaignLabel.SetBinding(Label.TextProperty, "cardType.cardTypeDescription");
                ticketCampaignLabel.FontSize = (double)Xamarin.Forms.Application.Current.Resources["SmallFontSize"];

                Binding ticketCampaignLabelCorBind = new Binding(".")
                {
                    Converter = (IValueConverter)Resources["StatusExtratoTicketColorConverter"]
                };

                ticketCampaignLabel.SetBinding(Label.TextColorProperty, ticketCampaignLabelCorBind);

                grid.Children.Add(ticketCampaignLabel);

                // A horizontal stack puts the fixed caption and the bound date side by side in row
                // 2, separated by MediumSpacing.
                StackLayout topDataTicket = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = (double)Xamarin.Forms.Application.Current.Resources["MediumSpacing"]
                };

                Grid.SetRow(topDataTicket, 2);
                Grid.SetColumn(topDataTicket, 0);

                Label labelTicketEmissao = new Label
                {
                    Text = "Vendido em:",
                    FontSize = (double)Xamarin.Forms.Application.Current.Resources["SmallFontSize"]
                };

                Binding emissaoExtratoTicketColorBind = new Binding(".")
                {
                    Converter = (IValueConverter)Resources["StatusExtratoTicketColorConverter"]
                };

                labelTicketEmissao.SetBinding(Label.TextColorProperty, emissaoExtratoTicketColorBind);

                topDataTicket.Children.Add(labelTicketEmissao);

                Label labelTicketEmissaoValue = new Label
                {
                    FontSize = (double)Xamarin.Forms.Application.Current.Resources["SmallFontSize"]
                };

                // The date is shown as two-digit day, two-digit month and four-digit year
                // separated by slashes, in that fixed order whatever the device culture.
                Binding emissaoExtratoTicketBind = new Binding("saleDate")
                {
                    StringFormat = "{0:dd/MM/yyyy}"
                };


                labelTicketEmissaoValue.SetBinding(Label.TextProperty, emissaoExtratoTicketBind);

                Binding emissaoExtratoTicketCorBind = new Binding(".")
                {
                    Converter = (IValueConverter)Resources["StatusExtratoTicketColorConverter"]
                };

                labelTicketEmissaoValue.SetBinding(Label.TextColorProperty, emissaoExtratoTicketCorBind);

                topDataTicket.Children.Add(labelTicketEmissaoValue);

                grid.Children.Add(topDataTicket);

                Label ticketDescricao = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = (double) Xamarin.Forms.Application.Current.Resources["SmallFontSize"]
                };

                Grid.SetRow(ticketDescricao, 3);
                Grid.SetColumn(ticketDescricao, 0);

                // The text comes from StatusExtratoTicketDescricaoConverter applied to the whole
                // entry, so it can change with the status.
                Binding ticketDescricaoBind = new Binding(".")
                {
                    Converter = (IValueConverter)Resources["StatusExtratoTicketDescricaoConverter"],
                };

                Binding ticketCorDescBind = new Binding(".")
                {
                    Converter = (IValueConverter)Resources["StatusExtratoTicketColorConverter"]
                };

                ticketDescricao.SetBinding(Label.TextProperty, ticketDescricaoBind);

                ticketDescricao.SetBinding(Label.TextColorProperty, ticketCorDescBind);

                grid.Children.Add(ticketDescricao);

                // The label is centred horizontally in column 1, below the rows covered by the
                // status icon.
                Label ticketValor = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = (double) Xamarin.Forms.Application.Current.Resources["SmallFontSize"]
                };

                Grid.SetRow(ticketValor, 3);
                Grid.SetColumn(ticketValor, 1);

                // '{0:C}' formats value as currency using the current culture's symbol and decimal
                // rules.
                Binding saldoExtratoTicketBind = new Binding("value")
                {
                    StringFormat = "{0:C}"
                };


                ticketValor.SetBinding(Label.TextProperty, saldoExtratoTicketBind);

                Binding saldoExtratoTicketCorBind = new Binding(".")
                {
                    Converter = (IValueConverter)Resources["StatusExtratoTicketColorConverter"]
                };

                ticketValor.SetBinding(Label.TextColorProperty, saldoExtratoTicketCorBind);

                grid.Children.Add(ticketValor);

                // The frame, not the grid, is the cell's root view, so the card's margin and
                // border wrap the whole entry.
                return new ViewCell { View = frame };
            });
        }
    }
}
