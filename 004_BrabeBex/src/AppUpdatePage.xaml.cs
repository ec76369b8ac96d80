/*
 * Acts as a blocking splash page. Each time it appears, it checks the minimum app version behind a
 * progress indicator, then replaces the application root with a navigation stack starting at
 * FirstPinPage. When the version is too old, it stays here after opening the store.
 */
using System;
using Plugin.LatestVersion;
using BrabeBex.Presentation;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppUpdatePage : ContentPage
    {
        public AppUpdatePage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the user cannot leave before the
            // check finishes.
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var isMinimumVersionOk = await Global.CheckParentAppMinimumVersion();

                // The indicator is hidden before any alert is shown, so it does not cover the
                // dialog.
                DependencyService.Get<IProgressInterface>().Hide();
                if (!isMinimumVersionOk)
                {
                    await Application.Current.MainPage.DisplayAlert("", Constant.MINIMUM_APP_VERSION_MESSAGE, Constant.OK_Message);
                    await CrossLatestVersion.Current.OpenAppInStore();
                    return;
                }
                Application.Current.MainPage = new NavigationPage(new FirstPinPage());
            }
            catch (Exception ex)
            {
                // If the check fails, the app proceeds to the PIN page rather than blocking the
                // user.
                Log.Logger.Error(ex, "Splash - Check minimum app version failed!");
                DependencyService.Get<IProgressInterface>().Hide();
                Application.Current.MainPage = new NavigationPage(new FirstPinPage());
            }
        }
    }
}
