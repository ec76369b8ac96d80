/*
 * Shows a popup that lists the contacts linked to one account, lets the user mark one, and
 * switches the app to it. The constructor wraps each linked contact in a list model. OnAppearing
 * then fetches one token and loads each contact's photo in turn through GetUserPhotoAsync. A tap
 * stores the chosen item and flags the matching row. The select button passes that item's school
 * and contact ids to the app environment, then closes all popups and sends a refresh message.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Framework.Business.Parent.Contracts.Environment;
using Framework.Business.Parent.Entities.Environment;
using Framework.Business.Parent.Exceptions.Environment;
using Framework.Logging.Contracts;
using Framework.WebServices.Contracts.Authentication;
using Framework.WebServices.Contracts.WebServices.Framework;
using Framework.WebServices.Models.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using BrabeBex.Helpers;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace BrabeBex.Presentation
{
    public partial class SwitchAccountProfilePopup : PopupPage
    {
        /// <summary>
        /// Stays null until the first tap on a row, and the select button uses this to refuse an
        /// empty choice.
        /// </summary>
        private SwitchAccountProfileModel _selectedListItem;
        private readonly SelectAccountModel _selectAccountModel;

        /// <summary>
        /// This collection is bound as the list's item source before it is filled, which works
        /// because the observable collection reports each later Add to the list view.
        /// </summary>
        readonly ObservableCollection<SwitchAccountProfileModel>
            _studentContacts = new ObservableCollection<SwitchAccountProfileModel>();

        public SwitchAccountProfilePopup(SelectAccountModel selectAccountModel)
        {
            _selectAccountModel = selectAccountModel;

            InitializeComponent();
            ListViewProfiles.ItemsSource = _studentContacts;

            foreach (var selectAccountContactModel in selectAccountModel.LinkedContacts)
            {
                _studentContacts.Add(new SwitchAccountProfileModel(selectAccountContactModel));
            }
        }

        /// <summary>
        /// This is async void, so an exception here cannot reach a caller, and the catch below logs
        /// it instead. One token for the account's selected profile is reused for every contact,
        /// and each photo download finishes before the next contact starts.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                var accountStore = AppContainer.ServiceProvider.GetRequiredService<IAccountStore>();
                var baseAddressProvider = AppContainer.ServiceProvider.GetRequiredService<IBaseAddressProvider>();
                var personWebServices = AppContainer.ServiceProvider.GetRequiredService<IPersonWebServices>();
                var serviceTokenProvider = AppContainer.ServiceProvider.GetRequiredService<IServiceTokenProvider>();

                var accountProfile = accountStore.GetSelectedAccountProfile(_selectAccountModel.Account);

                var serviceToken = await serviceTokenProvider.GetTokenAsync(_selectAccountModel.Account, accountProfile, false);

                foreach (var studentContact in _studentContacts)
                {
                    var userPhoto = await GetUserPhotoAsync(serviceToken,
                        studentContact.SelectAccountContactModel.SchoolId,
                        studentContact.SelectAccountContactModel.ContactId, baseAddressProvider,
                        personWebServices);

                    // The factory wraps the downloaded bytes in a new memory stream each time the
                    // image source asks for a stream.
                    studentContact.ContactPhotoImageSource =
                        ImageSource.FromStream(() => new System.IO.MemoryStream(userPhoto));
                }
            }
            catch (Exception ex)
            {
                // Without a token the photos are not loaded and the list shows without them.
                Serilog.Log.Logger.Error(ex, "Loading the profile photos failed!");
            }
        }

        private void SfListView_OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // The cast is unchecked, so every item in the list must be a
            // SwitchAccountProfileModel.
            _selectedListItem = (SwitchAccountProfileModel) e.ItemData;

            // A row counts as selected only when both its school id and its contact id match the
            // tapped item. For example, tapping school A, contact 5 leaves school B, contact 5
            // unselected, and every other row is reset to false.
            foreach (var studentContact in _studentContacts)
            {
                studentContact.IsSelected = _selectedListItem.SelectAccountContactModel.SchoolId
                                                .Equals(studentContact.SelectAccountContactModel.SchoolId)
                                            && _selectedListItem.SelectAccountContactModel.ContactId ==
                                            studentContact.SelectAccountContactModel.ContactId;
            }
        }

        /// <summary>
        /// Builds a token for one contact from the shared token, the contact's school, that
        /// school's parent base address and the contact id, then downloads the raw photo bytes. Any
        /// exception is swallowed and null is returned, so a failing contact does not end the loop
        /// in OnAppearing.
        /// </summary>
        private async Task<byte[]> GetUserPhotoAsync(ServiceToken serviceToken, string schoolId, int contactId, IBaseAddressProvider baseAddressProvider, IPersonWebServices personWebServices)
        {
            try
            {
                var baseAddress =
                    await baseAddressProvider.GetBaseAddressAsync(schoolId, Framework.WebServices.Enums.UserType.Parent);

                var token = new ServiceToken(serviceToken, schoolId, baseAddress, contactId);

                var userPhoto = await personWebServices.GetPersonRawPhotoAsync(contactId, token);

                return userPhoto;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        private async void BtnSelect_OnClicked(object sender, EventArgs e)
        {
            if (_selectedListItem == null)
            {
                await DisplayAlert(" ", "Please select a profile to continue.", "OK");
                return;
            }

            var profileModel = _selectedListItem;
            if (profileModel != null)
            {
                try
                {
                    var appEnvironment = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();

                    // The indicator is hidden on success and in both catch blocks, so it is not
                    // left on screen when SwitchAccountAsync throws.
                    DependencyService.Get<IProgressInterface>().Show("Loading...");

                    await appEnvironment.SwitchAccountAsync(_selectAccountModel.Account,
                        new LinkedContact(profileModel.SelectAccountContactModel.SchoolId,
                            profileModel.SelectAccountContactModel.ContactId));

                    DependencyService.Get<IProgressInterface>().Hide();

                    EventSender.SendSwitchAccountEvent(true, true, "");

                    // Update AppCenter SetUserDetails
                    var appLogger = AppContainer.ServiceProvider.GetRequiredService<IAppLogger>();
                    appLogger.SetAppCenterUserDetails();

                    // Pops every popup, this one included, without animation, and only when the
                    // stack is not empty.
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAllAsync(false);
                    }

                    MessagingCenter.Send<object>(this, "UpdateAccountsList");
                }
                catch (SwitchAccountException ex)
                {
                    // A rejected switch reports failure, shows the invalid-credentials alert and
                    // opens the add-account page modally. On this path the popups are cleared only
                    // after that page has been pushed.
                    DependencyService.Get<IProgressInterface>().Hide();
                    EventSender.SendSwitchAccountEvent(false, true,
                        "Selected contact is not available, may be deleted or no linked student available");
                    Serilog.Log.Logger.Error(ex, "Switch Account failed!");

                    await Application.Current.MainPage.DisplayAlert("", Constant.INVALID_CREDENTIALS, Constant.OK_Message);
                    await Navigation.PushModalAsync(new AddAccountPage(true));

                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAllAsync(false);
                    }
                }
                catch (Exception ex)
                {
                    // Any other error only hides the indicator, reports the failure and logs it,
                    // and this popup is not closed.
                    DependencyService.Get<IProgressInterface>().Hide();
                    EventSender.SendSwitchAccountEvent(false, true, "Unknown");
                    Serilog.Log.Logger.Error(ex, "Switch Account failed!");
                }
            }
        }
    }
}
