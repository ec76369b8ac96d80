/*
 * Loads the clubs, trips or wraparound clubs available for one group type through
 * ClubsAndTripsDataAccess and lists them sorted by club name. When nothing comes back, it shows a
 * configured empty message instead. Tapping an item's button first fetches that item's detail to
 * check its waiting-list flag. A full item with no waiting list gets an alert; any other item
 * opens a detail page that is loaded before it is pushed modally. Both flows show a progress
 * indicator and hide it in finally.
 */
using System;
using System.Linq;
using BrabeBex.DataAccess;
using BrabeBex.Models.ClubsAndTrips;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.ClubsAndTrips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AvailableClubsAndTripsContentView : ContentView
    {
        /// <summary>
        /// Group type code. Going by the empty messages and alert wording, 1 means clubs, 2 means
        /// trips and 3 means wraparound clubs. The parameterless constructor keeps 1.
        /// </summary>
        int groupType = 1;
        public AvailableClubsAndTripsContentView()
        {
            InitializeComponent();
            GetAvailableClubsAndTRipsListing();

        }

        public AvailableClubsAndTripsContentView(int type)
        {
            InitializeComponent();
            // Must be assigned before the load starts, because the query and the empty-message
            // choice both read groupType.
            groupType = type;
            GetAvailableClubsAndTRipsListing();
        }

        /// <summary>
        /// async void: the constructor cannot await this, so the view appears before data arrives
        /// and any exception is caught below, which then shows the empty message.
        /// </summary>
        private async void GetAvailableClubsAndTRipsListing()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                var xClubAndTripsDataAccess = new ClubsAndTripsDataAccess();
                var result = await xClubAndTripsDataAccess.GetAvailableGroupType(groupType);

                if (result != null && result.Count > 0)
                {
                    // OrderBy returns a deferred sequence, so the sorting happens when the
                    // ListView enumerates it.
                    listViewAvailbleClubsAndTrips.ItemsSource = result.OrderBy(x => x.ClubName);
                    listViewAvailbleClubsAndTrips.IsVisible = true;
                    lblEmpty.IsVisible = false;
                }
                else
                {
                    // A type other than 1, 2 or 3 matches no branch and leaves the label's
                    // existing text and colour unchanged.
                    if (groupType == 1)
                    {
                        lblEmpty.Text = Global.ConfigurationData.QUALEDORClubsModuleNoDataMessage;
                        lblEmpty.TextColor = Color.FromHex(Global.ConfigurationData.QUALEDORClubsModuleNoDataMessageColour);
                    }
                    else if (groupType == 2)
                    {
                        lblEmpty.Text = Global.ConfigurationData.QUALEDORTripsModuleNoDataMessage;
                        lblEmpty.TextColor = Color.FromHex(Global.ConfigurationData.QUALEDORTripsModuleNoDataMessageColour);
                    }
                    else if (groupType == 3)
                    {
                        lblEmpty.Text = Global.ConfigurationData.QUALEDORWraparoundcareClubsModuleNoDataMessage;
                        lblEmpty.TextColor = Color.FromHex(Global.ConfigurationData.QUALEDORWraparoundcareClubsModuleNoDataMessageColour);
                    }
                    listViewAvailbleClubsAndTrips.IsVisible = false;
                    lblEmpty.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // The label's text is not set here, so the message shown is whatever the label
                // already held.
                listViewAvailbleClubsAndTrips.IsVisible = false;
                lblEmpty.IsVisible = true;
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        async void ItemSelected(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                // The handler expects a Button whose CommandParameter is an
                // AvailableClubsAndTripsModel. Any other sender makes the cast throw, and a
                // different parameter makes selectedModel null. Either way the catch shows the
                // load-failure alert.
                var xButton = (Button)sender;
                var selectedModel = xButton.CommandParameter as AvailableClubsAndTripsModel;

                var xAvailableClubsAndTripsContentPage = new AvailableClubsAndTripsContentPage(groupType, false);
                var result = new AvailableClubsAndTripsDetailModel();
                var xClubAndTripsDataAccess = new ClubsAndTripsDataAccess();
                result = await xClubAndTripsDataAccess.GetAvailableClubsListingDetail(selectedModel.ClubID.ToString(), false);

              


                // The exact string "Full" marks a full item. A full item is still opened when its
                // detail has IsWaitingListEnabled set to true.
                if (selectedModel.SpacesAvailable == "Full"&&!result.IsWaitingListEnabled)
                {
                    // Type 1 maps to "Club" and type 2 to "Trip". Every other value, including 3,
                    // maps to "Wraparound Club".
                    string optionType = groupType == 1 ? "Club" : groupType == 2 ? "Trip" : "Wraparound Club";

                    await Application.Current.MainPage.DisplayAlert(" ", string.Format("Selected {0} cannot be added as there is not enough space.", optionType), Constant.OK_Message);
                }
                else
                {

                    // ClubID is set on the page before GetDetails runs, and the page is pushed
                    // only after GetDetails completes.
                    xAvailableClubsAndTripsContentPage.ClubID = selectedModel.ClubID;

                    var xResult = await xAvailableClubsAndTripsContentPage.GetDetails(selectedModel.ClubID.ToString());

                    Application.Current.MainPage.Navigation.PushModalAsync(xAvailableClubsAndTripsContentPage);
                }

               
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(" ", "Unable to load details. Please try again.", Constant.OK_Message);
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        async void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {

        }
    }
}
