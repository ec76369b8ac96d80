/*
 * Builds the visual tree for one saved payment card row entirely in code and binds each part to
 * properties of the row's inherited binding context. Tapping anywhere on the card raises
 * ExpandCardDetailsEvent, and tapping the cancel image raises DeleteCardButtonClicked with the
 * card's UserCardDetailID carried on that image's ClassId. Fonts come from FindStaticResource,
 * which searches this view, then its ancestors, then the application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Store
{
    public partial class CheckOutContentView : ContentView
    {
        private object CreateCardDetailsTemplate()
        {
            var templateRoot = new StackLayout();
            // Each call attaches a new name scope to its own root, so "imageDelete" can be
            // registered once per built row without clashing with other rows.
            Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(templateRoot, nameScope);

            var cardGrid = new Grid();
            // The whole card row is shown only while ShouldNotShowCurrentAccountDetails is true;
            // otherwise the grid collapses and nothing below is visible.
            cardGrid.SetBinding(VisualElement.IsVisibleProperty, "ShouldNotShowCurrentAccountDetails");

            var cardContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Binding to "." gives the container the inherited item itself as its context, so the
            // expand tap handler's sender carries that item.
            cardContainer.SetBinding(BindableObject.BindingContextProperty, ".");
            var expandTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            expandTap.Tapped += ExpandCardDetailsEvent;
            cardContainer.GestureRecognizers.Add(expandTap);

            var cardRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 35, 0, 0),
                Spacing = 0
            };

            // The 30-unit left margins on the radio image and the text column indent the row
            // evenly.
            var radioImage = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(30, 0, 0, 0)
            };
            radioImage.SetBinding(Image.SourceProperty, "RadioButtonImage");
            cardRow.Children.Add(radioImage);

            var cardTextLayout = new StackLayout
            {
                Margin = new Thickness(30, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            var cardNumberLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                Spacing = 0
            };

            var cardNumberLabel = new Label
            {
                TextColor = Color.Black,
                FontFamily = (string)FindStaticResource("FontSemiBold"),
                FontSize = 17,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            cardNumberLabel.SetBinding(Label.TextProperty, "CardNumber");
            cardNumberLayout.Children.Add(cardNumberLabel);
            cardTextLayout.Children.Add(cardNumberLayout);

            var cardHolderLabel = new Label
            {
                TextColor = Color.FromHex("#5C5C5C"),
                FontFamily = (string)FindStaticResource("FontSemiBold"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 5, 0, 0)
            };
            cardHolderLabel.SetBinding(Label.TextProperty, "CardHolderName");
            cardTextLayout.Children.Add(cardHolderLabel);
            cardRow.Children.Add(cardTextLayout);

            var cardActionsLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 30, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Spacing = 0
            };

            var imageDelete = new Image
            {
                Source = ImageSource.FromFile("cancel.png"),
                VerticalOptions = LayoutOptions.Start
            };
            nameScope.RegisterName("imageDelete", imageDelete);
            // An existing StyleId is kept; only an unset one takes the registered name.
            if (imageDelete.StyleId == null)
            {
                imageDelete.StyleId = "imageDelete";
            }
            // The card's ID is stored on ClassId because this image is the sender passed to
            // DeleteCardButtonClicked, letting the handler tell which card was tapped.
            imageDelete.SetBinding(Element.ClassIdProperty, "UserCardDetailID");
            var deleteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            deleteTap.Tapped += DeleteCardButtonClicked;
            imageDelete.GestureRecognizers.Add(deleteTap);
            cardActionsLayout.Children.Add(imageDelete);

            // The card-type logo has a fixed 40 by 40 size and sits at the bottom of the
            // right-hand column under the delete icon.
            var cardTypeImage = new Image
            {
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            cardTypeImage.SetBinding(Image.SourceProperty, "ImageString");
            cardActionsLayout.Children.Add(cardTypeImage);
            cardRow.Children.Add(cardActionsLayout);
            cardContainer.Children.Add(cardRow);

            // A 1-unit light grey line, 20 units below the content, separates this row from the
            // next.
            var separator = new BoxView
            {
                BackgroundColor = Color.FromHex("#EFEFEF"),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 20, 0, 0)
            };
            cardContainer.Children.Add(separator);

            cardGrid.Children.Add(cardContainer);
            templateRoot.Children.Add(cardGrid);
            return templateRoot;
        }

        /// <summary>
        /// Searches Resources from this view upward through each parent, so the nearest definition
        /// wins. For example, "FontSemiBold" defined on both the page and the application resolves
        /// to the page's value.
        /// </summary>
        private object FindStaticResource(string key)
        {
            Element element = this;
            while (element != null)
            {
                if (element is VisualElement visualElement
                    && visualElement.Resources != null
                    && visualElement.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }
                // The loop ends at the root, whose Parent is null, and then falls back to the
                // application.
                element = element.Parent;
            }

            // Application.Current can be null, so the null-conditional check avoids an exception.
            // A key found nowhere returns null rather than throwing.
            if (Application.Current?.Resources != null
                && Application.Current.Resources.TryGetValue(key, out var applicationValue))
            {
                return applicationValue;
            }

            return null;
        }
    }
}
