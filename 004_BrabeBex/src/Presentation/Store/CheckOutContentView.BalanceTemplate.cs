/*
 * Builds in code the row for one club-balance payment choice. A radio image and two stacked labels
 * sit in a horizontal stack, followed by a divider, all inside an outer vertical stack that
 * carries the tap handler. No data is assigned here; the row fills in only when its BindingContext
 * supplies RadioButtonImage, ClubBalanceText and ClubDetailsText. Each call returns a new,
 * unparented tree, so the method can act as a per-item template factory.
 */
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Store
{
    public partial class CheckOutContentView : ContentView
    {
        private View LoadClubPaymentTemplate()
        {
            var clubPaymentLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var clubPaymentTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            // The tap recognizer sits on the outer layout, so a tap anywhere in the row, including
            // the divider, raises ClubPaymentEvent.
            clubPaymentTap.Tapped += ClubPaymentEvent;
            clubPaymentLayout.GestureRecognizers.Add(clubPaymentTap);

            var optionLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 35, 0, 0),
                Spacing = 0
            };

            var radioButtonImage = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(30, 0, 0, 0)
            };
            // The image source and both label texts are bound by property name, so they resolve
            // against whatever BindingContext this view inherits.
            radioButtonImage.SetBinding(Image.SourceProperty, "RadioButtonImage");
            optionLayout.Children.Add(radioButtonImage);

            var textLayout = new StackLayout
            {
                Margin = new Thickness(30, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var clubBalanceLabel = new Label
            {
                TextColor = Color.Black,
                FontFamily = FindStaticResource("FontSemiBold") as string,
                FontSize = 17
            };
            clubBalanceLabel.SetBinding(Label.TextProperty, "ClubBalanceText");
            textLayout.Children.Add(clubBalanceLabel);

            var clubDetailsLabel = new Label
            {
                TextColor = Color.FromHex("#5C5C5C"),
                FontFamily = FindStaticResource("FontSemiBold") as string
            };
            clubDetailsLabel.SetBinding(Label.TextProperty, "ClubDetailsText");
            textLayout.Children.Add(clubDetailsLabel);

            optionLayout.Children.Add(textLayout);
            clubPaymentLayout.Children.Add(optionLayout);

            // EndAndExpand keeps the divider at the bottom of the outer stack when that stack is
            // taller than its contents.
            var separator = new BoxView
            {
                BackgroundColor = Color.FromHex("#EFEFEF"),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 20, 0, 0)
            };
            clubPaymentLayout.Children.Add(separator);

            return clubPaymentLayout;
        }
    }
}
