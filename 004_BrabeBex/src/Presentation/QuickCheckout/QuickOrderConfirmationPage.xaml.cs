/*
 * When the page appears, it saves whichever pending order is held in the shared Global state:
 * dinner menu selections through DinnerMenuDataAccess, or otherwise a club and trip schedule
 * through ClubsAndTripsDataAccess. Both saves report failure the same way, whether by a false
 * result or an exception, with one alert, and exceptions are also logged. Global must be filled
 * before this page is shown.
 */
using BrabeBex.DataAccess;
using Serilog;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.QuickCheckout
{
    public partial class QuickOrderConfirmationPage : ContentPage
    {
        public QuickOrderConfirmationPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This runs on every appearance, so returning to the page repeats the save with whatever
        /// Global still holds.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if ( Global.StudentMenuSelections != null)
            {
                try
                {
                     DependencyService.Get<IProgressInterface>().Show("Loading...");
                    var objDinnerMenuDataAccess = new DinnerMenuDataAccess();
                    if (!await objDinnerMenuDataAccess.SaveStudentMenuSelections(Global.StudentMenuSelections))
                    {
                        DependencyService.Get<IProgressInterface>().Hide();
                        await DisplayAlert("Error", "Your order could not be saved. Please try again.", "OK");
                    }
                    // Returning here, on success or failure, means a pending club schedule is not
                    // saved while menu selections exist.
                    return;
                }
                catch (Exception ex)
                {
                     DependencyService.Get<IProgressInterface>().Hide();
                      Log.Logger.Error(ex, "QuickOrderConfirmationPage - Save Dinner Menu Selection Failed!!!");
                    await DisplayAlert("Error", "Your order could not be saved. Please try again.", "OK");

                    return;
                }
                finally
                {
                     // This runs after either return, so the indicator is hidden on success too,
                     // while the failure paths have already hidden it before their alert.
                     DependencyService.Get<IProgressInterface>().Hide();
                }
            }

            // This save runs without the progress indicator.
            if( Global.StudentClubsAndTripsSchedule != null)
            {
                try
                {
                    var objClubsAndTripsDeviceStorageInterface = new ClubsAndTripsDataAccess();
                    var boolSaveClubsAndTripsSchedule  = await objClubsAndTripsDeviceStorageInterface.SaveStudentClubSchedule(Global.StudentClubsAndTripsSchedule);
                    if (!boolSaveClubsAndTripsSchedule)
                    {
                        await DisplayAlert("Error", "Your order could not be saved. Please try again.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger.Error(ex, "QuickOrderConfirmationPage - Save Club Schedule Failed!!!");
                    await DisplayAlert("Error", "Your order could not be saved. Please try again.", "OK");
                }
            }
        }
    }
}
