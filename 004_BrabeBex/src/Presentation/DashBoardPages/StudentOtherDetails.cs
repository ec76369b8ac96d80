/*
 * Builds a page with one captioned input per custom field and writes each answer straight back
 * into its UDF object as the user edits, so the caller's list already holds the answers when the
 * page closes. CreateField picks the control from FieldType: 1 gives a checkbox, 2 a date picker,
 * 8 a single-choice picker and 9 a list of option checkboxes; any other value gives a text entry.
 * The back button in the header closes the page by popping the modal stack.
 */
using System.Collections.Generic;
using CustomEntryPCL;
using BrabeBex.Controls;
using BrabeBex.Models.DataCollection;
using Xamarin.Forms;

namespace BrabeBex.Presentation.DashBoardPages
{
    /// <summary>
    /// The school's custom fields of the data-collection form, one input per field by FieldType.
    /// Answers are written back into the same UDF objects, which the form validates and saves.
    /// </summary>
    public class StudentOtherDetails : ContentPage
    {
        public StudentOtherDetails(List<UDF> udfList)
        {
            var fields = new StackLayout { Padding = new Thickness(20, 10) };
            // A null list is treated as empty, which leaves only the header.
            foreach (var udf in udfList ?? new List<UDF>())
            {
                fields.Children.Add(new Label { Text = udf.Title, TextColor = Color.FromHex("#C4C4C4"), Margin = new Thickness(0, 10, 0, 0) });
                fields.Children.Add(CreateField(udf));
            }
            var btnBack = new Button { ImageSource = "backButton.png", BackgroundColor = Color.Transparent, WidthRequest = 30, HorizontalOptions = LayoutOptions.Start };
            // This pops the modal stack, so the page must have been shown with PushModalAsync.
            btnBack.Clicked += async (sender, e) => await Navigation.PopModalAsync();
            var navigationGrid = new Grid { BackgroundColor = Color.FromHex("#F8F8F8"), HeightRequest = 44 };
            navigationGrid.Children.Add(new Label { Text = "Other Details", FontSize = 18, TextColor = Color.FromHex("#E75158"), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center });
            navigationGrid.Children.Add(btnBack);
            Content = new StackLayout { Spacing = 0, Children = { navigationGrid, new ScrollView { Content = fields } } };
        }

        private static View CreateField(UDF udf)
        {
            switch (udf.FieldType)
            {
                case 1:
                    var yesNo = new CheckBox { IsChecked = udf.IsCheckboxSelected, HorizontalOptions = LayoutOptions.Start };
                    yesNo.CheckedChanged += (sender, e) => udf.IsCheckboxSelected = e.Value;
                    return yesNo;
                case 2:
                    var date = new NullableDatePicker { NullableDate = udf.SelectedDate };
                    date.DateSelected += (sender, e) => udf.SelectedDate = e.NewDate;
                    // Confirming the date already shown raises no DateSelected.
                    date.Unfocused += (sender, e) => udf.SelectedDate = date.NullableDate = date.Date;
                    return date;
                case 8:
                    // Before a choice is made, the picker title shows SelectedItemTitle. Each row
                    // shows the option's UserDefinedFieldText.
                    var picker = new Picker { Title = udf.SelectedItemTitle, ItemDisplayBinding = new Binding(nameof(LookupData.UserDefinedFieldText)), ItemsSource = udf.LookupData };
                    // This is set after ItemsSource so that the saved option can be found among
                    // the items.
                    picker.SelectedItem = udf.SelectedLookupData;
                    // The "Select" row (option id -1) clears the answer.
                    picker.SelectedIndexChanged += (sender, e) => udf.SelectedLookupData = picker.SelectedItem is LookupData option && option.UserDefinedFieldOptionID != -1 ? option : null;
                    return picker;
                case 9:
                    var options = new StackLayout();
                    // A null option list gives an empty stack. Each checkbox writes to its own
                    // option's IsSelected, because in C# the foreach variable is a fresh one on
                    // every pass. The UDF itself gets no single value here.
                    foreach (var option in udf.LookupData ?? new List<LookupData>())
                    {
                        var check = new CheckBox { IsChecked = option.IsSelected };
                        check.CheckedChanged += (sender, e) => option.IsSelected = e.Value;
                        options.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { check, new Label { Text = option.UserDefinedFieldText, VerticalOptions = LayoutOptions.Center } } });
                    }
                    return options;
                default:
                    var text = new CustomEntry { Text = udf.Value, BackgroundColor = Color.FromHex("#F2F2F2") };
                    // Every keystroke overwrites udf.Value, so it always holds the current text.
                    // FieldType values not handled above, such as 3, all end up here.
                    text.TextChanged += (sender, e) => udf.Value = e.NewTextValue;
                    return text;
            }
        }
    }
}
