/*
 * Builds each row of the page's attachment list in code: the constructor loads the XAML, then
 * installs a template whose factory yields a horizontal row with a small paperclip icon and a
 * label bound to the item's FileName. The label's font is looked up by resource key, page first,
 * then application.
 */
using Plugin.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.ClubsAndTrips
{
    public partial class AvailableClubsAndTripsContentPage : ContentPage
    {
        public AvailableClubsAndTripsContentPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns AttachmentsListView from the XAML;
            // the factory runs once per row.
            AttachmentsListView.ItemTemplate = new DataTemplate(CreateAttachmentCell);
        }

        private ViewCell CreateAttachmentCell()
        {
            var attachmentStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            attachmentStack.Children.Add(new Image
            {
                Source = "paperclip.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 15,
                WidthRequest = 15
            });

            var fileNameLabel = new Label
            {
                TextColor = Color.FromHex("#5E63FB"),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                VerticalTextAlignment = TextAlignment.Center
            };
            fileNameLabel.SetBinding(Label.TextProperty, "FileName");

            object fontFamily;
            // When neither dictionary holds the key, or the value is not a string, FontFamily ends
            // up null and the default font is used.
            if (!Resources.TryGetValue("FontSemiBold", out fontFamily) && Application.Current != null)
            {
                Application.Current.Resources.TryGetValue("FontSemiBold", out fontFamily);
            }
            fileNameLabel.FontFamily = fontFamily as string;

            attachmentStack.Children.Add(fileNameLabel);

            return new ViewCell
            {
                View = attachmentStack
            };
        }
    }
}
