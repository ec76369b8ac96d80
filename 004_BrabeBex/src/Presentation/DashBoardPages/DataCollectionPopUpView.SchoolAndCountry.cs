/*
 * Keeps the previous-schools list, its date pickers and two country pickers of the data-collection
 * popup in step. The list's height follows its row count, and the two country pickers mirror each
 * other. They share one flag that stops their handlers from re-triggering each other, and index 0
 * switches between the address grid and the non-UK scroll view.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using BrabeBex.Controls;
using BrabeBex.Models;

namespace BrabeBex.Presentation.DashBoardPages
{
	public partial class DataCollectionPopUpView : PopupPage
	{
        /// <summary>
        /// Gets or Sets PreviousSchool list.
        /// </summary>
        public List<PreviousSchoolModel> PreviousSchools { get; set; }

        /// <summary>
        /// Adjust the heigth of previous school listview.
        /// </summary>
        private void AdjustPreviousSchoolsListViewHeight()
        {
            // Refresh list, and adjust it's heigth.
            previousSchoolsListView.ItemsSource = null;
            // Clearing the source first makes the list view redraw even when the same list
            // instance is assigned again.
            previousSchoolsListView.ItemsSource = PreviousSchools;

            // Each row gets 90 units plus 10 of padding, so 2 schools give 190 and 3 give 280,
            // which is capped to 200 below.
            int previousSchoolsListViewHeight = (PreviousSchools.Count() * 90) + 10;

            if (previousSchoolsListViewHeight > 200)
            {
                previousSchoolsListViewHeight = 200;
            }

            previousSchoolsListView.HeightRequest = previousSchoolsListViewHeight;
        }

        private void BtnUnselectDate_OnClicked(object sender, EventArgs e)
        {
            PreviousSchoolLeavingDatePicker.NullableDate = null;
        }

        private void PSEntryDatePicker_OnUnfocused(object sender, FocusEventArgs e)
        {
            // When focus leaves, the picker's current Date is written into NullableDate, so the
            // shown date becomes the stored value.
            if (sender is NullableDatePicker PSEntryDatePicker)
                PSEntryDatePicker.NullableDate = PSEntryDatePicker.Date;
        }
        /// <summary>
        /// This is set while one country handler changes the other picker's SelectedIndex, so the
        /// other handler returns early instead of echoing the change back.
        /// </summary>
        public bool IsUpdatingNonUKAddressChange { get; set; }
        private void PickerSelectCountry_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsUpdatingNonUKAddressChange)
                return;

            IsUpdatingNonUKAddressChange = true;
            // Any index other than 0 hides the address grid, shows the non-UK view and copies the
            // selection across.
            if (PickerSelectCountry.SelectedIndex != 0)
            {
                NonUKScrollView.IsVisible = true;
                gridAddressAdd.IsVisible = false;
                PickerNonUKSelectCountry.SelectedIndex = PickerSelectCountry.SelectedIndex;
                txtNonUKCountry.Text = PickerSelectCountry.Items[PickerSelectCountry.SelectedIndex];
            }
            IsUpdatingNonUKAddressChange = false;
        }
        private void PickerNonUKSelectCountry_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsUpdatingNonUKAddressChange)
                return;

            IsUpdatingNonUKAddressChange = true;
            // Choosing index 0 in the non-UK picker reverses the switch; any other choice only
            // updates the non-UK country text.
            if (PickerNonUKSelectCountry.SelectedIndex == 0)
            {
                NonUKScrollView.IsVisible = false;
                gridAddressAdd.IsVisible = true;
                PickerSelectCountry.SelectedIndex = PickerNonUKSelectCountry.SelectedIndex;
                txtCountry.Text = PickerSelectCountry.Items[PickerSelectCountry.SelectedIndex];
            }
            else
                txtNonUKCountry.Text = PickerNonUKSelectCountry.Items[PickerNonUKSelectCountry.SelectedIndex];
            IsUpdatingNonUKAddressChange = false;
        }
    }
}
