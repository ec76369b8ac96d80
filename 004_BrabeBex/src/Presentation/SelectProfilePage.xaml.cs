/*
 * Lets the user choose one of the contacts offered by a sign-in that has already started, then
 * completes the sign-in for that contact. The constructor fills Profiles, which is bound to the
 * list, and tapping a row marks only that profile as selected. The continue button completes
 * sign-in through the app environment and, unless the page was opened from the PIN page, resets
 * the cached global state that belongs to each account. It then starts device registration without
 * waiting for it and goes to the home page. The logger gains context properties as the flow goes
 * on: first the login email, then the selected school and user ids.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using BottomBar.XamarinForms;
using Framework.Business.Contracts.Environment;
using Framework.Business.Parent.Contracts.Environment;
using Framework.Business.Parent.Entities.Environment;
using Framework.WebServices.Models.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using BrabeBex.Helpers;
using BrabeBex.Models.Store;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    public partial class SelectProfilePage : ContentPage
    {
        /// <summary>
        /// The list view is bound to this same collection instance, so the contacts added in the
        /// constructor and the changes to IsSelected are seen by the list.
        /// </summary>
        public ObservableCollection<SelectProfilePresentationModel> Profiles { get; set; } = new ObservableCollection<SelectProfilePresentationModel>();

        private readonly StartSignInResult _startSignInResult;

        private readonly bool _isFromPinPage;

        private SelectProfilePresentationModel _selectedListItem;

        /// <summary>
        /// Not readonly because each ForContext call returns a new, enriched logger that replaces
        /// this one.
        /// </summary>
        private ILogger _logger;

        public SelectProfilePage(StartSignInResult startSignInResult, bool isFromPinPage)
        {
            _startSignInResult = startSignInResult;

            _isFromPinPage = isFromPinPage;

            _logger = Log.ForContext<SelectProfilePage>();
            // Tags every later log event from this page with the sign-in username.
            _logger = _logger.ForContext("LoginEmail", _startSignInResult.ServiceToken.Username);

            InitializeComponent();
            SetPlatformSpecificAppearance();

            ListViewProfiles.ItemsSource = Profiles;

            foreach (var contact in _startSignInResult.AvailableContacts)
            {
                var item = new SelectProfilePresentationModel(contact);

                Profiles.Add(item);
            }
        }

        private void SetPlatformSpecificAppearance()
        {
            // iOS gets a 44-high light bar with a centred red heading. Other platforms get a
            // 56-high red bar with a white heading aligned to the start.
            if (Device.RuntimePlatform == Device.iOS)
            {
                navigationGrid.HeightRequest = 44;
                navigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                headingLabel.TextColor = Color.FromHex("#E75158");
                headingLabel.HorizontalOptions = LayoutOptions.Center;
            }
            else
            {
                navigationGrid.HeightRequest = 56;
                navigationGrid.BackgroundColor = Color.FromHex("#E75158");
                headingLabel.TextColor = Color.White;
                headingLabel.Margin = new Thickness(0, 10, 0, 0);
                btnBack.Margin = new Thickness(0, 8, 0, 0);
                headingLabel.HorizontalOptions = LayoutOptions.Start;
                headingLabel.VerticalOptions = LayoutOptions.Center;
            }
        }

        private async void BtnBack_OnClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private async void Button_OnClicked(object sender, EventArgs e)
        {
            // The tap handler keeps at most one profile selected, so this picks up the current
            // choice or null if none was tapped.
            var selectedProfile = Profiles.FirstOrDefault(p => p.IsSelected);

            if (selectedProfile == null)
            {
                await DisplayAlert(" ", "Please select a profile to continue.", "OK");
                return;
            }

            _logger = _logger.ForContext("SelectedProfileSchoolId", selectedProfile.SchoolId);
            _logger = _logger.ForContext("SelectedProfileUserId", selectedProfile.UserId);
            _logger.Information("Profile selected with SchoolId: {SelectedProfileSchoolId} - UserId: {SelectedProfileUserId}",
                selectedProfile.SchoolId, selectedProfile.UserId);

            try
            {
                var appEnvironment = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();

                // The progress indicator is shown inside the try so that both the catch and the
                // finally hide it. On failure Hide is called twice.
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                await appEnvironment.CompleteSignInAsync(_startSignInResult, selectedProfile.UserId, selectedProfile.SchoolId);

                _logger.Information("Profile selected, add account completed");

                // On success the event reports how many contacts were offered. The failure path
                // below passes 1 instead.
                EventSender.SendAddAccountEvent(true, true, "", _startSignInResult.AvailableContacts.Count());

                // On a fresh account switch, the cached attendance, message count, products,
                // categories and cart are reset. The badge on the third bottom tab (index 2) is
                // set back to zero.
                if(!_isFromPinPage)
                {
                    Global.AttendanceList = new System.Collections.Generic.List<System.Collections.Generic.List<Models.SubjectWiseAttendaceModel>>();
                    Global.myCollection = new ObservableCollection<Models.SubjectWiseAttendaceModel>();
                    Global.numberOfUnreadMessages = 0;
                    Global.productCollection = new ObservableCollection<ProductDetailListingModel>();
                    Global.CategoryCollection = new ObservableCollection<ProductCategotyModel>();
                    LogHelper.LogCartListWillClear("AccountListingScreen - SwitchAccountAsync");
                    Global.cartListing.Clear();
                    ((BottomBar.XamarinForms.BottomBarPage)Global.bottomBarPage).Children[2].SetBadgeCount(0);
                }

                // This is not awaited, so navigation goes ahead at once. RegisterUserDeviceAsync
                // logs its own failures, and this handler logs any exception that gets past it.
                RegisterUserDeviceAsync().SafeFireAndForget(ex =>
                {
                    _logger.Error(ex, "RegisterUserDeviceAsync() - unhandled exception");
                });

                // Navigation is inside the try, so an exception here also goes to the catch and
                // sends the failure event.
                await Global.NavigateHomeAsync();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IProgressInterface>().Hide();
                await DisplayAlert(" ", Constant.SOMETHING_WENT_WRONG, "OK");
                _logger.Error(ex, "Add account with select profile failed");
                EventSender.SendAddAccountEvent(true, false, "Add account with select profile failed", 1);
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        private async Task RegisterUserDeviceAsync()
        {
            try
            {
                // Global.RegisterDeviceAsync makes one registration per linked account of the
                // token itself, each with that school's base address and its contact id.
                await Global.RegisterDeviceAsync(_startSignInResult.ServiceToken);

                _logger.Information("User device registered");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Register user device failed");
            }
        }

        private void SfListView_OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // The continue button stays disabled until the first tap. Nothing here disables it
            // again.
            AddButton.IsEnabled = true;

            _selectedListItem = (SelectProfilePresentationModel) e.ItemData;

            foreach (var profile in Profiles)
            {
                // A profile is identified by its UserId and SchoolId together, so the same user at
                // two schools shows up as two separate rows.
                profile.IsSelected = _selectedListItem.UserId == profile.UserId && _selectedListItem.SchoolId == profile.SchoolId;
            }
        }
    }
}
