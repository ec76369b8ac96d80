/*
 * Builds the visual cell for one telephone row in the data collection popup, bound to properties
 * of whatever object becomes the cell's binding context. The entry and the type picker are
 * enabled, and the remove icon shown, by the same TelephoneEditable flag. Picker changes are
 * routed to Picker_SelectedIndexChanged, and taps on the remove icon go to Tapped_Gesture along
 * with the row object.
 */
using Microsoft.Extensions.DependencyInjection;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataCollectionPopUpView : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Builds one telephone row: number entry, telephone type picker and a remove button.
        /// </summary>
        private object LoadTelephoneCell()
        {
            var grid = new Grid { Padding = new Thickness(10) };
            // Star widths 5.5, 3.75 and 0.75 sum to 10, so the columns take 55%, 37.5% and 7.5% of
            // the row width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.75, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) });

            var numberEntry = new CustomEntryPCL.CustomEntry();
            numberEntry.SetBinding(Entry.TextProperty, "Number");
            numberEntry.BackgroundColor = Color.FromRgb(242, 242, 242);
            numberEntry.HorizontalTextAlignment = TextAlignment.Start;
            object regularFont;
            // Looks in the page's own resources first and falls back to the application resources
            // when the page has none or lacks the key.
            if (Resources == null || !Resources.TryGetValue("FontRegular", out regularFont))
            {
                regularFont = Application.Current.Resources["FontRegular"];
            }
            // The resource is cast directly, so a FontRegular value that is not a string throws
            // InvalidCastException here.
            numberEntry.FontFamily = (string)regularFont;
            Grid.SetRow(numberEntry, 0);
            Grid.SetColumn(numberEntry, 0);
            numberEntry.SetBinding(VisualElement.IsEnabledProperty, "TelephoneEditable");
            grid.Children.Add(numberEntry);

            var typeLayout = new StackLayout
            {
                BackgroundColor = Color.FromRgb(246, 246, 246),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(typeLayout, 0);
            Grid.SetColumn(typeLayout, 1);

            var typeLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray
            };
            typeLabel.SetBinding(Label.TextProperty, "SelectedTelephoneType");
            typeLabel.Margin = new Thickness(5, 0, 0, 0);
            typeLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            typeLabel.HeightRequest = 50;
            typeLayout.Children.Add(typeLabel);

            var dropDownImage = new Image
            {
                Source = "messageDropDown.png",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 20
            };
            typeLayout.Children.Add(dropDownImage);
            grid.Children.Add(typeLayout);

            // The picker sits in the same cell as typeLayout and is added after it, so it lies on
            // top and receives taps, while its transparent background and text leave the label and
            // arrow underneath visible.
            var typePicker = new Picker { BackgroundColor = Color.Transparent };
            // TelephoneTypeID is used as the selected index, so it must equal the type's position
            // in TelephoneTypes; for example, an ID of 2 selects the third item.
            typePicker.SetBinding(Picker.SelectedIndexProperty, "TelephoneTypeID");
            typePicker.SetBinding(Picker.ItemsSourceProperty, "TelephoneTypes");
            typePicker.ItemDisplayBinding = new Binding("TelephoneTypeDescription");
            // Carries the row's TelephoneID on the picker itself, so it can be read from the
            // control that raised the event.
            typePicker.SetBinding(Element.ClassIdProperty, "TelephoneID");
            typePicker.SetBinding(VisualElement.IsEnabledProperty, "TelephoneEditable");
            typePicker.HorizontalOptions = LayoutOptions.FillAndExpand;
            typePicker.VerticalOptions = LayoutOptions.FillAndExpand;
            typePicker.TextColor = Color.Transparent;
            Grid.SetRow(typePicker, 0);
            Grid.SetColumn(typePicker, 1);
            typePicker.SelectedIndexChanged += Picker_SelectedIndexChanged;
            typePicker.SetBinding(Picker.SelectedItemProperty, "TelephoneTypeDescription");
            grid.Children.Add(typePicker);

            var removeImage = new Image();
            Grid.SetRow(removeImage, 0);
            Grid.SetColumn(removeImage, 2);
            removeImage.Source = "cancel.png";
            removeImage.HorizontalOptions = LayoutOptions.EndAndExpand;
            removeImage.VerticalOptions = LayoutOptions.CenterAndExpand;
            removeImage.WidthRequest = 40;
            removeImage.HeightRequest = 40;
            // Hides the remove icon for rows that cannot be edited, using the flag that also
            // disables the entry and picker.
            removeImage.SetBinding(VisualElement.IsVisibleProperty, "TelephoneEditable");
            var removeTap = new TapGestureRecognizer();
            removeTap.Tapped += Tapped_Gesture;
            // The "." path binds the whole binding context, so the tapped row's object reaches
            // Tapped_Gesture as the command parameter.
            removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            removeImage.GestureRecognizers.Add(removeTap);
            grid.Children.Add(removeImage);

            // Wrapped in a ViewCell so the grid can serve as a list cell.
            return new ViewCell { View = grid };
        }
    }
}
