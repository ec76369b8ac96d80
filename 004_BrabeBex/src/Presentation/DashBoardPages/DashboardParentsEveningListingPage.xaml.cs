/*
 * Lists parents evening entries and opens a detail page for one when its row is tapped or its
 * button is clicked. The constructor starts loading without waiting, so the page appears before
 * the data does. Loading shows a progress indicator, gets a token, records the request as user
 * activity, fetches the list, then shows either the list or a no-data label.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrabeBex.Models.ParentsEvening;
using System.Collections.ObjectModel;

namespace BrabeBex.Presentation.DashBoardPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DashboardParentsEveningListingPage : ContentPage
	{
		public DashboardParentsEveningListingPage ()
		{
			InitializeComponent ();			
			lblNodataFound.IsVisible = false;
			Title = Global.GetDynamicDashboardPageTitle("ParentEvening");
			LoadInformation();
		}

		/// <summary>
		/// Returning true swallows the hardware back press, so this page cannot be left that way.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		ObservableCollection<ParentsEveningModel> _parentEveningCollection = new ObservableCollection<ParentsEveningModel>();		

		/// <summary>
		/// This is async void so the constructor can start the load; nothing awaits it and its
		/// result is discarded.
		/// </summary>
		async void LoadInformation()
		{
			await FetchParentsEveningDetails();
		}

		async Task<bool> FetchParentsEveningDetails()
		{
			try
			{
				DependencyService.Get<IProgressInterface>().Show("Loading...");
				var parentsEvenigDataAccess = new DataAccess.ParentsEveningDataAccess();
				_parentEveningCollection = new ObservableCollection<ParentsEveningModel>();
				// If the token is empty, no request is made and the empty collection leads to the
				// no-data label.
				var token= await DataAccess.DataAccess.GetToken(false);
                if (!string.IsNullOrEmpty(token))
				{
					await DataAccess.SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST,
					Constant.PARENTS_EVENING_MESSAGE, token, null, null);
					_parentEveningCollection = await parentsEvenigDataAccess.GetParentsEvenings();
				}
				if (_parentEveningCollection == null || _parentEveningCollection.Count == 0)
				{
					lblNodataFound.IsVisible = true;
					listviewEvenings.IsVisible = false;
				}
				else
				{
					lblNodataFound.IsVisible = false;
					listviewEvenings.IsVisible = true;
				}
				listviewEvenings.ItemsSource = _parentEveningCollection;
				
				return true;

			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				DependencyService.Get<IProgressInterface>().Hide();
			}
		}

		async void ReportListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{ }
		void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var parentEveningItem = e.Item as ParentsEveningModel;
			Navigation.PushAsync(new DashboardParentEveningPage(parentEveningItem));			
		}
		
		void Handle_Clicked(object sender, EventArgs e)
		{
			Button button = (Button)sender;
			var parentEveningItem = button.CommandParameter as ParentsEveningModel;
			Navigation.PushAsync(new DashboardParentEveningPage(parentEveningItem));
		}
	}
}
