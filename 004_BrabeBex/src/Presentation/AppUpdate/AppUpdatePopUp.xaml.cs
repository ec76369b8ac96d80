/*
 * Shows a popup that asks the user to update the app, and its OK button opens the store listing.
 * Back presses are swallowed. When a forced update is on, Cancel is hidden, so the popup cannot be
 * dismissed.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Plugin.LatestVersion;

namespace BrabeBex.Presentation.AppUpdate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppUpdatePopUp : Rg.Plugins.Popup.Pages.PopupPage
	{

		public AppUpdatePopUp ()
		{
			InitializeComponent ();
			if (Global.IsForceUpdateEnabled)
				btnCancel.IsVisible = false;
		}
		
		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		async void BtnCancel_Clicked(object sender, EventArgs e)
		{
			try
			{
				// All popups are closed before the root page is replaced with the PIN page.
				await PopupNavigation.PopAllAsync(true);
                Application.Current.MainPage = new NavigationPage(new FirstPinPage());
            }
			catch (Exception ex)
			{
			}
		}

		async void BtnOk_Clicked(object sender, EventArgs e)
		{
			try
			{
				await CrossLatestVersion.Current.OpenAppInStore();
			}
			catch (Exception ex)
			{
			}
		}


	}

}
