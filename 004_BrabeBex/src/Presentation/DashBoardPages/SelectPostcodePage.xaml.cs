/*
 * Lets the user search addresses by postcode, then sends the chosen address through
 * MessagingCenter and closes this modal page. Listeners must subscribe before an item is picked.
 */
using System;
using System.Collections.Generic;
using CustomEntryPCL;
using BrabeBex.DataAccess;
using BrabeBex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    public partial class SelectPostcodePage : ContentPage
    {
        private List<Address> _addresses;
        public SelectPostcodePage()
        {
            InitializeComponent();
        }

        private async void BtnBack_OnClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private async void BtnSearch_OnClicked(object sender, EventArgs e)
        {
            // Each search replaces the list shown with the new results.
            _addresses = await new DataCollectionDataAccess().GetPostCodeAddress(EntryPostCode.Text);
            ListPostCodes.ItemsSource = _addresses;
        }

        private async void ListPostCodes_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var searchedAddress = e.SelectedItem as Address;
            // SelectedItem can be null or not an Address, and such cases are skipped.
            if (searchedAddress != null)
            {
                // Subscribers must use the same sender type and "PostCodeSelected" key to receive
                // this.
                MessagingCenter.Send<SelectPostcodePage, Address>(this, "PostCodeSelected", searchedAddress);
                await Navigation.PopModalAsync();
            }
        }
    }
}
