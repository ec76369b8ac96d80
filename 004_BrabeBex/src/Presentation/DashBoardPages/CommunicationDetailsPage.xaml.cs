/*
 * Builds, in code, the list cell used to edit one email entry in this popup page. Each cell is a
 * three-column row: an address entry, an email-type label with a drop-down arrow, and a remove
 * image. A transparent picker sits over the label. Every control binds to properties of the cell's
 * item, and the flag EmailEditable turns editing and removal on or off together. Picker changes
 * and taps on the remove image go to the class's Picker_SelectedIndexChanged and Tapped_Gesture
 * handlers.
 */
using CustomEntryPCL;
using Framework.Business.Parent;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    public partial class DataCollectionPopUpView : PopupPage
    {
        public DataCollectionPopUpView()
        {
            // Loads the XAML, which fills the page Resources that LoadEmailDataTemplate searches
            // first for the font.
            InitializeComponent();
        }

        /// <summary>
        /// Builds a fresh ViewCell each time it is called, so no controls are shared between rows.
        /// </summary>
        private ViewCell LoadEmailDataTemplate()
        {
            var cell = new ViewCell();

            var grid = new Grid
            {
                Padding = new Thickness(10)
            };
            // The star weights total 9.9, so the columns get about 62%, 30% and 8% of the row
            // width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) });

            var addressEntry = new CustomEntry();
            addressEntry.SetBinding(Entry.TextProperty, new Binding("Address"));
            addressEntry.BackgroundColor = Color.FromHex("#F2F2F2");
            addressEntry.HorizontalTextAlignment = TextAlignment.Start;
            object fontRegular;
            // Looks up the font in the page resources first, then in the application resources. If
            // neither holds the key, or the value is not a string, FontFamily becomes null and the
            // default font is used.
            if (!Resources.TryGetValue("FontRegular", out fontRegular) && Application.Current != null)
            {
                Application.Current.Resources.TryGetValue("FontRegular", out fontRegular);
            }
            addressEntry.FontFamily = fontRegular as string;
            Grid.SetRow(addressEntry, 0);
            Grid.SetColumn(addressEntry, 0);
            // When EmailEditable is false, both the entry and the picker are disabled and the
            // remove image is hidden.
            addressEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("EmailEditable"));
            grid.Children.Add(addressEntry);

            var emailTypeLayout = new StackLayout
            {
                BackgroundColor = Color.FromHex("#F6F6F6"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(emailTypeLayout, 0);
            Grid.SetColumn(emailTypeLayout, 1);

            var emailTypeLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray
            };
            emailTypeLabel.SetBinding(Label.TextProperty, new Binding("SelectedEmailType"));
            emailTypeLabel.Margin = new Thickness(5, 0, 0, 0);
            emailTypeLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            emailTypeLabel.HeightRequest = 50;
            emailTypeLayout.Children.Add(emailTypeLabel);

            var dropDownImage = new Image
            {
                Source = ImageSource.FromFile("messageDropDown.png"),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 20
            };
            emailTypeLayout.Children.Add(dropDownImage);
            grid.Children.Add(emailTypeLayout);

            // The picker shares column 1 with the label layout and has transparent text and
            // background. The label shows the chosen type, and a tap on that area opens the
            // picker. It is added after the layout so it sits on top and receives the touch.
            var emailTypePicker = new Picker
            {
                BackgroundColor = Color.Transparent
            };
            // SelectedIndex is bound to EmailTypeID, so that value is read as a position in
            // EmailTypes.
            emailTypePicker.SetBinding(Picker.SelectedIndexProperty, new Binding("EmailTypeID"));
            emailTypePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("EmailTypes"));
            emailTypePicker.ItemDisplayBinding = new Binding("EmailTypeDescription");
            // ClassId carries the item's ID, which lets the shared SelectedIndexChanged handler
            // tell which row fired.
            emailTypePicker.SetBinding(Element.ClassIdProperty, new Binding("ID"));
            emailTypePicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("EmailEditable"));
            emailTypePicker.HorizontalOptions = LayoutOptions.FillAndExpand;
            emailTypePicker.VerticalOptions = LayoutOptions.FillAndExpand;
            emailTypePicker.TextColor = Color.Transparent;
            Grid.SetRow(emailTypePicker, 0);
            Grid.SetColumn(emailTypePicker, 1);
            emailTypePicker.SelectedIndexChanged += Picker_SelectedIndexChanged;
            emailTypePicker.SetBinding(Picker.SelectedItemProperty, new Binding("EmailTypeDescription"));
            grid.Children.Add(emailTypePicker);

            var removeImage = new Image();
            Grid.SetRow(removeImage, 0);
            Grid.SetColumn(removeImage, 2);
            removeImage.Source = ImageSource.FromFile("cancel.png");
            removeImage.HorizontalOptions = LayoutOptions.EndAndExpand;
            removeImage.VerticalOptions = LayoutOptions.CenterAndExpand;
            removeImage.WidthRequest = 40;
            removeImage.HeightRequest = 40;
            removeImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("EmailEditable"));

            var removeTap = new TapGestureRecognizer();
            removeTap.Tapped += Tapped_Gesture;
            // The "." binding passes the whole bound item as the CommandParameter, so the tap
            // handler knows which entry to remove.
            removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            removeImage.GestureRecognizers.Add(removeTap);
            grid.Children.Add(removeImage);

            cell.View = grid;
            return cell;
        }
    }
}
