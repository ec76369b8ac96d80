/*
 * Loads the user's waiting-list entries for one group type and shows them in a list view, or shows
 * a configured empty message and colour when none come back. The constructor that takes a type
 * stores it and starts loading at once. The parameterless constructor only builds the UI, so the
 * type stays 1 and nothing loads. Tapping an entry's image asks for confirmation, removes that
 * entry and reloads the list with the stored type.
 */
namespace BrabeBex.Presentation.ClubsAndTrips 
{
	using System;
	using System.Linq;
	using BrabeBex.DataAccess;
	using BrabeBex.Models.ClubsAndTrips;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WaitingListClubsAndTripsContentView : global::Xamarin.Forms.ContentView 
	{
		/// <summary>
		/// Values 1, 2 and 3 pick the clubs, trips or wraparound-care empty message.
		/// </summary>
		int groupType = 1;
		
		
		public WaitingListClubsAndTripsContentView () 
		{
			InitializeComponent ();
		}
		
		public WaitingListClubsAndTripsContentView (int type) 
		{
			InitializeComponent ();
			
			groupType = type;
			// The load is async void, so the constructor returns before the data arrives.
			GetWaitingListClubsAndTRipsListing();
		}
		async void GetWaitingListClubsAndTRipsListing()
		{
			try 
			{
			DependencyService.Get<IProgressInterface>().Show("Loading...");
			ClubsAndTripsDataAccess ClubsandTripsDataaccess = new ClubsAndTripsDataAccess();
			var response = await ClubsandTripsDataaccess.GetClubWaitingList(groupType);
			if(response!=null && response.Count > 0)
			{
				
				// Entries are shown sorted by club name.
				listViewWaitingListClubsAndTrips.ItemsSource = response.OrderBy(x => x.ClubName);
				listViewWaitingListClubsAndTrips.IsVisible=true;
				lblEmpty.IsVisible = false;
				
			}
			else
			{
				// Any other type keeps the label's existing text and colour but still shows it.
				if(groupType==1)
				{
				lblEmpty.Text = Global.ConfigurationData.MCASClubsModuleNoDataMessage;
				lblEmpty.TextColor=Color.FromHex(Global.ConfigurationData.MCASClubsModuleNoDataMessageColour); 
				}	
				else if(groupType == 2)
				{
				lblEmpty.Text = Global.ConfigurationData.MCASTripsModuleNoDataMessage;
				lblEmpty.TextColor=Color.FromHex(Global.ConfigurationData.MCASTripsModuleNoDataMessageColour);
				}
				else if(groupType == 3)
				{
				lblEmpty.Text = Global.ConfigurationData.MCASWraparoundcareClubsModuleNoDataMessage;
				lblEmpty.TextColor=Color.FromHex(Global.ConfigurationData.MCASWraparoundcareClubsModuleNoDataMessageColour);
				
				}
				listViewWaitingListClubsAndTrips.IsVisible = false;
				lblEmpty.IsVisible = true;
				
				
			}
			}
			finally 
			{
				DependencyService.Get<IProgressInterface>().Hide();
			}
		}
		
		async void OnTapImage(object sender, EventArgs e)
		{
			var tappedElement = (Image)sender;
            // The tapped image's binding context is the row's entry.
            var club = tappedElement.BindingContext as StudentsClubsAndTrips;
            var result = await Application.Current.MainPage.DisplayAlert("", "Please confirm you want to be removed from the waiting list for " + club.ClubName + " ?", "Yes", "No");
            if (result)
			{
				DependencyService.Get<IProgressInterface>().Show("Loading...");
				ClubsAndTripsDataAccess ClubsandTripsDataaccess = new ClubsAndTripsDataAccess();
				var removeResponse = await ClubsandTripsDataaccess.RemoveFromClubWaitingList(club.ClubID);
				if(removeResponse)
				{
					// After a successful removal, the reload's finally block hides the progress
					// indicator. A failed removal hides it in the else branch instead.
					GetWaitingListClubsAndTRipsListing();
				}
				else
				{
					DependencyService.Get<IProgressInterface>().Hide();
				}
				
				return;
			}	
		}
	}
}
