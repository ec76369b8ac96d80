/*
 * Builds the row template for the popup's list of previous schools. Each row is a ViewCell with
 * the bound school name on top. Below it sit the bound dates and a delete button. Each item's
 * IsCancellable sets the button's visibility, and its click goes to the popup's handler.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace BrabeBex.Presentation.DashBoardPages
{
    public partial class DataCollectionPopUpView : PopupPage
    {
        private DataTemplate CreatePreviousSchoolItemTemplate()
        {
            // The factory runs for each cell the list creates, so every row gets its own controls
            // and its own click subscription.
            return new DataTemplate(() =>
            {
                // This lookup runs for every cell, and a missing key or a non-string value throws
                // when a row is built.
                string fontRegular = (string)Application.Current.Resources["FontRegular"];

                Label lblSchoolName = new Label
                {
                    Margin = new Thickness(8, 8, 0, 0),
                    FontFamily = fontRegular
                };
                lblSchoolName.SetBinding(Label.TextProperty, "SchoolName");

                Label lblDates = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = fontRegular,
                    Margin = new Thickness(10),
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                lblDates.SetBinding(Label.TextProperty, "DateEntryAndLeaving");

                Button btnDeletePreviousSchool = new Button
                {
                    StyleId = "BtnDeletePreviousSchool",
                    Image = "cancel.png",
                    BackgroundColor = Color.Transparent
                };
                btnDeletePreviousSchool.SetBinding(VisualElement.IsVisibleProperty, "IsCancellable");
                btnDeletePreviousSchool.Clicked += BtnDeletePreviousSchool_OnClicked;
                // Binding to "." passes the whole row item, so the shared click handler can tell
                // which school's button was pressed.
                btnDeletePreviousSchool.SetBinding(Button.CommandParameterProperty, ".");

                // The dates label fills and expands inside this row, which pushes the delete
                // button to its right end.
                StackLayout stackDetails = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 0, 8, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                stackDetails.Children.Add(lblDates);
                stackDetails.Children.Add(btnDeletePreviousSchool);

                StackLayout stackItem = new StackLayout();
                stackItem.Children.Add(lblSchoolName);
                stackItem.Children.Add(stackDetails);

                return new ViewCell { View = stackItem };
            });
        }
    }
}
