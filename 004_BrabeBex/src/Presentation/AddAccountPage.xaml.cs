/*
 * Lets a user add an account by entering an email and password, either from the main navigation
 * or, when opened with the pin-page flag, with the navigation bar hidden. The constructor loads
 * saved push-notification account entries from settings and binds the page to itself. OnAppearing
 * can show a pending session-expired alert, runs one-time setup only while the static
 * shouldDisplayPage flag is set, and then checks the app's minimum version, sending the user to
 * the store if it is too old. Saving validates the fields and signs in through the app
 * environment. It then either opens profile selection for several contacts or resets shared global
 * state and goes home, and failures are sorted into three states, each with its own alert and
 * analytics event.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using Xamarin.Essentials;
using BrabeBex.Models;
using System.Collections.Generic;
using System.Net.Http;
using AsyncAwaitBestPractices;
using BottomBar.XamarinForms;
using Newtonsoft.Json;
using BrabeBex.Helpers;
using System.Linq;
using System.Net;
using Framework.Logging.Contracts;
using Framework.Business.Parent.Contracts.Environment;
using System.Security.Authentication;
using Framework.Business.Parent.Exceptions.Environment;
using LogHelper = BrabeBex.Helpers.LogHelper;
using Microsoft.Extensions.DependencyInjection;

namespace BrabeBex.Presentation
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddAccountPage : ContentPage
	{
        /// <summary>
        /// Kept so the save handler can pass the pin-page origin on to profile selection and skip
        /// the global reset when it is set.
        /// </summary>
        bool _isFromPinPage;
        /// <summary>
        /// Static, so it is shared by every instance; the constructor sets it to true and the first
        /// OnAppearing clears it, which limits focus, base.OnAppearing and platform styling to the
        /// first appearance after construction unless other code sets it again.
        /// </summary>
        public static bool shouldDisplayPage = true;
        /// <summary>
        /// Static flag that other code can set before this page appears; OnAppearing shows the
        /// invalid-credentials alert once and then clears it.
        /// </summary>
        public static bool shouldDisplaySessionExpiredAlert = false;
        /// <summary>
        /// Static guard so overlapping OnAppearing calls do not stack the session alert; it is set
        /// before the await and cleared after it.
        /// </summary>
        static bool isBusy = false;
		private bool isAddButtonEnable = true;
		/// <summary>
		/// Starts empty and is replaced only when the saved settings hold a non-empty JSON string.
		/// </summary>
		public List<PushNotificationModel> AccountList = new List<PushNotificationModel>();
		public AddAccountPage(bool isFromPinPage = false)
		{
			InitializeComponent ();
            shouldDisplayPage = true;
            if (isFromPinPage)
            {
                NavigationGrid.IsVisible = false;
            }
			if (!string.IsNullOrEmpty(Settings.PushNotificationAccountInfoList))
			{
				AccountList = JsonConvert.DeserializeObject<List<PushNotificationModel>>(Settings.PushNotificationAccountInfoList);
			}
            _isFromPinPage = isFromPinPage;
			// The page is its own binding context, so XAML bindings resolve against its public
			// members such as AccountList.
			BindingContext = this;
			Title = "Add Account";
		}
		protected override async void OnAppearing()
		{
            if(isBusy == false && shouldDisplaySessionExpiredAlert == true)
            {
                isBusy = true;
                // The alert is shown on the application's main page rather than on this page.
                await Application.Current.MainPage.DisplayAlert("", Constant.INVALID_CREDENTIALS, Constant.OK_Message);
                shouldDisplaySessionExpiredAlert = false;
                isBusy = false;
            }
            if (shouldDisplayPage == true)
            {
                // base.OnAppearing is called only on this first pass; later appearances skip it
                // along with the focus and styling steps.
                base.OnAppearing();
                shouldDisplayPage = false;
                userNameEntry.Focus();
                SetOSLevelProperties();
            }
            // The version check runs on every appearance, not only the first, under a progress
            // indicator that the finally block hides.
            DependencyService.Get<IProgressInterface>().Show("Loading...");
            try
            {
                var isUpdated = await Global.CheckParentAppMinimumVersion();
                // When the installed version is below the minimum, the user is told and taken to
                // the store; the return still runs the finally, so Hide is called a second time.
                if (!isUpdated)
                {
                    isAddButtonEnable = true;
                    DependencyService.Get<IProgressInterface>().Hide();
                    await Application.Current.MainPage.DisplayAlert("", Constant.MINIMUM_APP_VERSION_MESSAGE, Constant.OK_Message);
                    await Plugin.LatestVersion.CrossLatestVersion.Current.OpenAppInStore();
                    return;
                }
            }
            catch (Exception ex)
            {
                // A failed check is only logged, and the page stays usable.
                Serilog.Log.Logger.Error(ex, "AddAccountPage - CheckParentAppMinimumVersion failed!");
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
        private async void CancelButtonPressed(object sender, EventArgs e)
        {
            // Closes this page as a modal, returning to whatever pushed it.
            await Navigation.PopModalAsync();
        }
        /// <summary>
        /// Moves focus from the email field to the password field when its entry is completed;
        /// completion on any other entry does nothing here.
        /// </summary>
        void EntryTextCompleted(object sender, EventArgs e)
        {

            var entry = (Entry)sender;
            if (entry == userNameEntry)
            {
                passwordEntry.Focus();
            }
        }

        /// <summary>
        /// state records which catch ran: 0 means no exception, 1 wrong credentials, 2 an account
        /// with no students, 3 anything else. The switch after the inner try acts on it, so each
        /// failure's alert is awaited outside the catch blocks.
        /// </summary>
        async void SaveButtonClicked(object sender, EventArgs e)
        {
            Exception exception = null;
            int state = 0;
            var appLogger = AppContainer.ServiceProvider.GetRequiredService<IAppLogger>();
            // Every log entry from this attempt carries the typed email as a LoginEmail property.
            var logger = Serilog.Log.ForContext<AddAccountPage>().ForContext("LoginEmail", userNameEntry.Text);
            // isAddButtonEnable works as a re-entry guard, because an async void handler
            // can run again while an earlier tap is still awaiting. Every exit path after it must
            // set it back to true, and the outer finally makes sure of that.
            if (!isAddButtonEnable)
            {
                return;
            }
            try
            {
                try
                {
                    isAddButtonEnable = false;
                    // Validate returns null when both fields have text, which IsNullOrEmpty treats
                    // as passing.
                    var message = Validate();
                    if (!string.IsNullOrEmpty(message))
                    {
                        await DisplayAlert(" ", message, "OK");
                        isAddButtonEnable = true;
                        return;
                    }
                    logger.Information("Will add account");
                    var environment = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();
                    Xamarin.Forms.DependencyService.Get<IProgressInterface>().Show("Loading...");
                    var result = await environment.StartSignInAsync(userNameEntry.Text, passwordEntry.Text, false);
                    // Hide runs here only when sign-in returns; if it throws, each switch case
                    // hides the indicator itself.
                    Xamarin.Forms.DependencyService.Get<IProgressInterface>().Hide();
                    // More than one contact needs a choice, so the sign-in result goes to
                    // SelectProfilePage with the pin-page flag; one contact or none counts as a
                    // completed add.
                    if (result.AvailableContacts.Count() > 1)
                    {
                        logger.Information("Account is valid, select profile");
                        await Navigation.PushModalAsync(new SelectProfilePage(result, _isFromPinPage));
                    }
                    else
                    {
                        logger.Information("Account is valid with single profile, add account completed");
                        EventSender.SendAddAccountEvent(false, true, "", 1);

                        // Coming from the main flow, data cached for the previous account is
                        // reset: attendance, unread count, store products and categories, and the
                        // cart, whose badge on the third bottom-bar tab is set to zero.
                        if (!_isFromPinPage)
                        {
                            Global.AttendanceList = new List<List<SubjectWiseAttendaceModel>>();
                            Global.myCollection = new System.Collections.ObjectModel.ObservableCollection<SubjectWiseAttendaceModel>();
                            Global.numberOfUnreadMessages = 0;
                            Global.productCollection = new System.Collections.ObjectModel.ObservableCollection<Models.Store.ProductDetailListingModel>();
                            Global.CategoryCollection = new System.Collections.ObjectModel.ObservableCollection<Models.Store.ProductCategotyModel>();
                            LogHelper.LogCartListWillClear("AccountListingScreen - SwitchAccountAsync");
                            Global.cartListing.Clear();
                            Global.bottomBarPage.Children[2].SetBadgeCount(0);
                        }

                        // Device registration starts without being awaited, so navigation home is
                        // not held up; any exception it raises is only logged through this
                        // callback.
                        Global.RegisterDeviceAsync().SafeFireAndForget(ex =>
                        {
                            logger.Error(ex, "Global.RegisterDeviceAsync() - unhandled exception");
                        });
                        await Global.NavigateHomeAsync(false);
                    }
                }
                catch (InvalidCredentialException ex)
                {
                    exception = ex;
                    state = 1;
                }
                catch (AccountWithStudentNotFoundException ex)
                {
                    exception = ex;
                    state = 2;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    state = 3;
                }
                // State 0 matches no case, so a successful sign-in goes straight to the finally.
                switch (state)
                {
                    case 1:
                        Xamarin.Forms.DependencyService.Get<IProgressInterface>().Hide();
                        await DisplayAlert(" ", Constant.WRONG_USER_NAME_OR_PASSWORD, "OK");
                        logger.Warning("Incorrect email or password");
                        EventSender.SendAddAccountEvent(false, false, Constant.WRONG_USER_NAME_OR_PASSWORD, 1);
                        break;
                    case 2:
                        var accountWithStudentNotFoundException = exception as AccountWithStudentNotFoundException;
                        Xamarin.Forms.DependencyService.Get<IProgressInterface>().Hide();
                        await DisplayAlert(" ", Constant.NO_STUDENTS_ASSIGNED, "OK");
                        isAddButtonEnable = true;
                        logger.Error(accountWithStudentNotFoundException, "There are no students assigned to this account");
                        EventSender.SendAddAccountEvent(false, false, Constant.NO_STUDENTS_ASSIGNED, 1);
                        break;
                    case 3:
                        var eventException = exception as Exception;
                        var message = Constant.SOMETHING_WENT_WRONG;
                        // Connectivity is read only after the failure, to choose between the
                        // connectivity message and the generic one and to label the analytics
                        // event.
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            message = Constant.LOST_CONNECTIVITY;
                            logger.Error(eventException, "No internet connection");
                            EventSender.SendAddAccountEvent(false, false, "No internet connection", 1);
                        }
                        else
                        {
                            logger.Error(eventException, "Add account failed");
                            EventSender.SendAddAccountEvent(false, false, "Unknown", 1);
                        }
                        Xamarin.Forms.DependencyService.Get<IProgressInterface>().Hide();
                        await DisplayAlert(" ", message, "OK");
                        isAddButtonEnable = true;
                        break;
                }
            }
            finally
            {
                // This runs on every exit once the busy guard has passed, including the early
                // return for a validation failure, so the button can always be tapped again afterwards.
                isAddButtonEnable = true;
                // Called after every attempt that passed the busy guard, whether sign-in succeeded
                // or failed.
                appLogger.SetAppCenterUserDetails();
            }
        }
        /// <summary>
        /// Returning true consumes the hardware back button, so it does not close this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        private void HandleForgotPassword(object sender, System.EventArgs e)
        {

            // Opens Constant.FORGOT_PASSWORD_LINK through Device.OpenUri, outside this page's
            // navigation stack.
            Device.OpenUri(new Uri(Constant.FORGOT_PASSWORD_LINK));
        }
        /// <summary>
        /// Styles the custom navigation bar per platform: on iOS a light 44-unit bar with a centred
        /// red label, elsewhere a red 56-unit bar with a white label aligned to the start.
        /// </summary>
        void SetOSLevelProperties()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                NavigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                NavigationGrid.HeightRequest = 44;
                pinLabel.HorizontalOptions = LayoutOptions.Center;
                pinLabel.TextColor = Color.FromHex("#E75158");
            }
            else
            {
                NavigationGrid.BackgroundColor = Color.FromHex("#E75158");
                NavigationGrid.HeightRequest = 56;
                pinLabel.TextColor = Color.White;
                pinLabel.HorizontalOptions = LayoutOptions.Start;
            }
        }
        /// <summary>
        /// Checks the email before the password and returns only the first problem, or null when
        /// both have text; text made only of spaces passes.
        /// </summary>
        string Validate()
        {
            string message = null;
            if (string.IsNullOrEmpty(userNameEntry.Text))
            {
                message = "Email Address Field can't be blank";
            }
            else if (string.IsNullOrEmpty(passwordEntry.Text))
            {
                message = "Password Field can not be blank";
            }
            return message;
        }
        async void SignUpButton_OnClicked(System.Object sender, System.EventArgs e)
        {
            // The sign-up page receives the base URL joined with the parent sign-up page path.
            await Navigation.PushModalAsync(new SignUpPage(Constant.MCAS_BASE_URL + "/ParentSignUp.aspx"));
        }
    }
}
