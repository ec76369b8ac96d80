/*
 * Drives the account list tab. On every appearance it asks the app environment for the switchable
 * accounts, binds them to the list and reports the outcome as a tracking event. A tap opens either
 * the child-switch popup or an account-switch popup. Those popups publish messages that this page
 * handles by resetting the per-child global caches and rebuilding the tabs through
 * Global.NavigateHomeAsync. Removing an account first unregisters the device for each linked
 * school, then signs the account out and reloads the list. The progress indicator is shown around
 * each remote step and hidden in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.Store;
using Framework.Business.Contracts.Environment;
using Framework.Business.Entities.Environment;
using Framework.Business.Parent.Contracts.Environment;
using Framework.Business.Parent.Entities.Environment;
using Framework.Business.Parent.Exceptions.Environment;
using Framework.Logging.Contracts;
using Framework.WebServices.Models.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Rg.Plugins.Popup.Services;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    /// <summary>
    /// The Accounts tab: every signed-in account with its selected contact. Tapping the account in
    /// use switches child, tapping another switches to it; after any switch the tabs are rebuilt.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountListingScreen : ContentPage
    {
        /// <summary>
        /// Resolved once from the container. Every load, in-use check and sign-out goes through
        /// this instance.
        /// </summary>
        readonly IAppEnvironment _appEnvironment;

        public AccountListingScreen()
        {
            InitializeComponent();
            _appEnvironment = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();
            SetPlatformSpecificAppearance();
            // Sent by the switch popups: a new account or school, or another child of the same school.
            MessagingCenter.Subscribe<object>(this, "UpdateAccountsList", async sender => await SwitchAccountAsync(true));
            // Both messages run SwitchAccountAsync, and only the account message clears the
            // basket. The subscriptions last as long as this page instance, until
            // SwitchAccountAsync finds the page outside the current tab bar and removes them.
            MessagingCenter.Subscribe<object>(this, "UpdateSwitchStudentList", async sender => await SwitchAccountAsync(false));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The list reloads on every appearance, so returning from the add-account page or a
            // switch popup shows current data.
            await LoadAccountsAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button, so this tab cannot be left that
            // way.
            return true;
        }

        /// <summary>
        /// On iOS the bar is 44 high and light, with a coloured heading. On other platforms it is
        /// 56 high and coloured, with a white, left-aligned heading.
        /// </summary>
        void SetPlatformSpecificAppearance()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                navigationGrid.HeightRequest = 44;
                navigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                headingLabel.TextColor = Color.FromHex("#E75158");
            }
            else
            {
                navigationGrid.HeightRequest = 56;
                navigationGrid.BackgroundColor = Color.FromHex("#E75158");
                headingLabel.TextColor = Color.White;
                headingLabel.HorizontalTextAlignment = TextAlignment.Start;
            }
        }

        /// <summary>
        /// Accounts whose sign-in no longer works are dropped by the environment. When the account
        /// in use is gone, or none is left, the user signs in again.
        /// </summary>
        async Task LoadAccountsAsync()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // ToList reads the sequence once, so the bound list and the count come from the
                // same snapshot.
                var accounts = (await _appEnvironment.GetSwitchAccountSelectionList()).ToList();
                listViewAccounts.ItemsSource = accounts;
                SendDisplayAccountsEvent(true, "", accounts.Count);
                // With no accounts left the user must add one. AddAccountPage gets true here and
                // in the unavailable-account case, while the Add button passes false.
                if (accounts.Count == 0)
                {
                    // Hidden before the modal push so the spinner does not sit over the
                    // add-account page. The finally block hides it again.
                    DependencyService.Get<IProgressInterface>().Hide();
                    await Navigation.PushModalAsync(new AddAccountPage(true));
                }
            }
            catch (SelectedUserNotAvailableException ex)
            {
                Log.Logger.Error(ex, "AccountListingScreen - selected account is not available");
                SendDisplayAccountsEvent(false, "Selected user is not available", 0);
                DependencyService.Get<IProgressInterface>().Hide();
                // The user is told the sign-in no longer works and is sent to add an account.
                await DisplayAlert("", Constant.INVALID_CREDENTIALS, Constant.OK_Message);
                await Navigation.PushModalAsync(new AddAccountPage(true));
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "AccountListingScreen - load accounts failed!");
                SendDisplayAccountsEvent(false, "Unknown", 0);
                DependencyService.Get<IProgressInterface>().Hide();
                // The alert text depends on connectivity when the failure happens: the generic
                // error when online, the lost-connectivity message otherwise.
                await DisplayAlert("", DataAccess.DataAccess.CheckConnection() ? Constant.SOMETHING_WENT_WRONG : Constant.LOST_CONNECTIVITY, Constant.OK_Message);
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        /// <summary>
        /// Sends one tracking event per load. Success, Reason and AccountCount are all sent as
        /// strings, with an empty reason on success and a count of 0 on failure.
        /// </summary>
        static void SendDisplayAccountsEvent(bool success, string reason, int accountCount)
        {
            var appLogger = AppContainer.ServiceProvider.GetRequiredService<IAppLogger>();
            appLogger.TrackEvent(Constant.DisplayAccountsEvent, new Dictionary<string, string>
            {
                { "Success", success.ToString() },
                { "Reason", reason },
                { "AccountCount", accountCount.ToString() }
            });
        }

        bool IsAccountInUse(SelectAccountModel selectAccountModel)
        {
            // Compares usernames with case-sensitive string Equals. When no account is selected
            // the argument is null and Equals returns false, so no row counts as in use.
            return selectAccountModel.Account.Username.Equals(_appEnvironment.SelectedAccount?.Username);
        }

        async void ListViewAccounts_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection keeps no row highlighted and lets the same row be tapped
            // again.
            listViewAccounts.SelectedItem = null;
            if (e.Item is SelectAccountModel selectAccountModel)
            {
                if (IsAccountInUse(selectAccountModel))
                {
                    await DashboardMasterDetailPage.ShowSwitchChildPopupAsync();
                }
                else
                {
                    await PopupNavigation.PushAsync(new SwitchAccountProfilePopup(selectAccountModel));
                }
            }
        }

        async void AddAccountClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new AddAccountPage(false));
        }

        /// <summary>
        /// Only an account not in use can be removed; its device registrations go first.
        /// </summary>
        async void RemoveAccountClicked(object sender, EventArgs e)
        {
            // Ignores clicks that do not come from a Button carrying a SelectAccountModel.
            if (!((sender as Button)?.CommandParameter is SelectAccountModel selectAccountModel))
            {
                return;
            }
            // The account in use is refused here; the user must switch to another account first.
            if (IsAccountInUse(selectAccountModel))
            {
                await DisplayAlert(" ", "The account in use can't be removed. Please switch to another account first.", Constant.OK_Message);
                return;
            }
            if (!await DisplayAlert(" ", "Do you want to remove the account " + selectAccountModel.Account.Username + "?", "Yes", "No"))
            {
                return;
            }
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // Deregistration runs first, while the account is still signed in, because it
                // fetches a service token for that account. It logs its own errors, so sign-out
                // still runs when it fails.
                await DeRegisterDeviceAsync(selectAccountModel.Account);
                await _appEnvironment.SignOutAsync(selectAccountModel.Account);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "AccountListingScreen - remove account failed!");
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
            // Runs whether or not removal succeeded, so the list shows what the environment now
            // holds.
            await LoadAccountsAsync();
        }

        /// <summary>
        /// Unregisters this device for every school linked to the account. Failures are only
        /// logged, so the account is still removed.
        /// </summary>
        static async Task DeRegisterDeviceAsync(Account account)
        {
            try
            {
                var accountStore = AppContainer.ServiceProvider.GetRequiredService<IAccountStore>();
                var baseAddressStore = AppContainer.ServiceProvider.GetRequiredService<IBaseAddressStore>();
                var serviceTokenProvider = AppContainer.ServiceProvider.GetRequiredService<IServiceTokenProvider>();
                // One token for the account lists all linked schools. Each school has its own base
                // address and contact ID, so a separate ServiceToken is built for each school.
                var token = await serviceTokenProvider.GetTokenAsync(account, accountStore.GetSelectedAccountProfile(account), false);
                foreach (var linkedAccount in token.AuthenticationToken.LinkedAccounts)
                {
                    var baseAddress = await baseAddressStore.GetBaseAddressAsync(linkedAccount.SchoolID, Framework.WebServices.Enums.UserType.Parent, false);
                    // int.Parse throws on a non-numeric ContactID. The catch below then ends the
                    // loop, and later schools are not unregistered.
                    await Global.DeRegisterDeviceAsync(new ServiceToken(token, linkedAccount.SchoolID, baseAddress, int.Parse(linkedAccount.ContactID)));
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "AccountListingScreen - DeRegisterDeviceAsync failed!");
            }
        }

        /// <summary>
        /// Runs after a switch of account, contact or child: data cached for the previous child is
        /// dropped, the basket too when the account or school changed, and the tabs are built
        /// again. Only the screen of the current tab bar reacts.
        /// </summary>
        async Task SwitchAccountAsync(bool isAccountChanged)
        {
            // MessagingCenter messages reach every subscribed instance, including pages from an
            // earlier tab bar. Such an instance unsubscribes itself and does nothing, so only the
            // page in the live tab bar rebuilds.
            if (Global.bottomBarPage == null || !Global.bottomBarPage.Children.Contains(this))
            {
                MessagingCenter.Unsubscribe<object>(this, "UpdateAccountsList");
                MessagingCenter.Unsubscribe<object>(this, "UpdateSwitchStudentList");
                return;
            }
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // Attendance, the unread count, products and categories all belong to the previous
                // child, so they are reset before the tabs reload.
                Global.AttendanceList = new List<List<SubjectWiseAttendaceModel>>();
                Global.myCollection = new ObservableCollection<SubjectWiseAttendaceModel>();
                Global.numberOfUnreadMessages = 0;
                Global.productCollection = new ObservableCollection<ProductDetailListingModel>();
                Global.CategoryCollection = new ObservableCollection<ProductCategotyModel>();
                // The basket survives a switch of child within the same school and is cleared only
                // when the account or school changed.
                if (isAccountChanged)
                {
                    LogHelper.LogCartListWillClear("AccountListingScreen - SwitchAccountAsync");
                    Global.cartListing.Clear();
                }
                // Called last, so the rebuilt tabs see the reset caches.
                await Global.NavigateHomeAsync();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "AccountListingScreen - SwitchAccountAsync failed!");
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }
}
