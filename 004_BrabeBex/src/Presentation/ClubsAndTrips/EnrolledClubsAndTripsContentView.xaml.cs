/*
 * Shows the user's enrolled clubs, trips or wraparound-care clubs as a list, filled once when the
 * view is built. Both constructors set up the XAML components before starting the async fetch. The
 * fetch either fills the list or, when nothing comes back, shows an empty-state message and colour
 * from configuration for the group type. Tapping an item's image opens either an
 * outstanding-balance page or a modal detail page for that club.
 */
using System;
using BrabeBex.Models.ClubsAndTrips;
using BrabeBex.DataAccess;
using BrabeBex.Models.Store;
using ImageCircle.Forms.Plugin.Abstractions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.ClubsAndTrips
{
    using BrabeBex.Presentation.Store;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnrolledClubsAndTripsContentView : ContentView
    {
        /// <summary>
        /// Chooses which groups are fetched and which empty message is shown; the code also handles
        /// 3 for wraparound-care clubs.
        /// </summary>
        int groupType = 1; //1 - clubs, 2 - trips
        public EnrolledClubsAndTripsContentView()
        {
			InitializeComponent ();
			// Not awaited: the method is async void, so the constructor returns before the data
			// arrives, and the list is filled when the call completes.
			GetEnrolledClubsAndTripsListing();
		}

        public EnrolledClubsAndTripsContentView(int type)
        {
            InitializeComponent();
            // Must be set before the fetch, because the request uses this value.
            groupType = type;
            GetEnrolledClubsAndTripsListing();
        }

        async void GetEnrolledClubsAndTripsListing()
        {
            try
            {
                // The indicator shown here is hidden in the finally block, so it is turned off
                // whether the call succeeds or throws.
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                //Method for returning Enrolled Clubs and Trips
                ClubsAndTripsDataAccess clubsAndTrip = new ClubsAndTripsDataAccess();

               
                var dataModel = await clubsAndTrip.GetEnrolledGroupType(groupType);
              
               
                // A null result and an empty result both lead to the empty-message branch.
                if (dataModel != null && dataModel.Count > 0)
                {
                    listViewCartItemListing.ItemsSource = dataModel;
                    lblEmpty.IsVisible = false;
                    listViewCartItemListing.IsVisible = true;
                }
                else
                {
                    // For any other type value, the label keeps its current text and colour but is
                    // still made visible.
                    if (groupType == 1)
                    {
                        lblEmpty.Text = Global.ConfigurationData.MCASClubsModuleNoDataMessage;
                        lblEmpty.TextColor = Color.FromHex(Global.ConfigurationData.MCASClubsModuleNoDataMessageColour);
                    }
                    else if (groupType == 2)
                    {
                        lblEmpty.Text = Global.ConfigurationData.MCASTripsModuleNoDataMessage;
                        lblEmpty.TextColor = Color.FromHex(Global.ConfigurationData.MCASTripsModuleNoDataMessageColour);
                    }
                    else if (groupType == 3)
                    {
                        lblEmpty.Text = Global.ConfigurationData.MCASWraparoundcareClubsModuleNoDataMessage;
                        lblEmpty.TextColor = Color.FromHex(Global.ConfigurationData.MCASWraparoundcareClubsModuleNoDataMessageColour);
                    }

                    lblEmpty.IsVisible = true;
                    listViewCartItemListing.IsVisible = false;
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Turn off the processing indicator
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

		async void OnTapImage(object sender, EventArgs e)
        {
            // The sender is the tapped Image, and its BindingContext is the item bound to that
            // row.
            Image imgLabel = (Image)sender;
			StudentsClubsAndTrips headerLabel = imgLabel.BindingContext as StudentsClubsAndTrips;
            
            // Rows whose Price is the text "RunningBalance" open their balance details instead of
            // the club details.
            if(headerLabel.Price == "RunningBalance")
            {
                var clubOutstandingBalance = await new ClubsAndTripsDataAccess().GetClubOutstandingBalance(headerLabel.ClubID.ToString());
                // If no balance is returned, nothing is opened.
                if (clubOutstandingBalance != null)
                {
                    await Navigation.PushAsync(new OutstandingBalanceDetailPage(clubOutstandingBalance));
                }
            }
            else
            {
                ClubsAndTripsDataAccess clubsAndTrip = new ClubsAndTripsDataAccess();
                // The page receives the current group type and the club's ID, and its details are
                // awaited before the page is shown.
                AvailableClubsAndTripsContentPage contentPage = new AvailableClubsAndTripsContentPage(groupType, true);
                contentPage.ClubID = headerLabel.ClubID;
                var dataDetail = await contentPage.GetDetails(headerLabel.ClubID.ToString());
                // The modal push goes through the application's main page, and its task is
                // discarded rather than awaited.
                _ = Application.Current.MainPage.Navigation.PushModalAsync(contentPage);      
            }
        }
    }
}
