/*
 * Shows a popup that lists the contacts grouped under one student, lets the user mark one, and
 * switches the app to that student through that contact. The constructor puts the student's name
 * in the header and wraps each contact in a list model. OnAppearing fetches one token and loads
 * the photos one by one through GetUserPhotoAsync. A tap stores the chosen item and flags the
 * matching row. The select button builds an account profile from that contact and the student's
 * id, switches to it, closes all popups, and sends one of two refresh messages depending on
 * whether the school changed.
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
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Environment = System.Environment;

namespace BrabeBex.Presentation
{
    public partial class SwitchStudentProfilePopup : PopupPage
    {
        /// <summary>
        /// Supplies the student id that is added to the profile built in the select handler.
        /// </summary>
        private readonly GroupedStudent _groupedStudent;
        /// <summary>
        /// Stays null until a row is tapped, and the select button checks this before doing
        /// anything.
        /// </summary>
        private SwitchStudentProfileModel _selectedListItem;

        readonly ObservableCollection<SwitchStudentProfileModel>
            _studentContacts = new ObservableCollection<SwitchStudentProfileModel>();

        public SwitchStudentProfilePopup(GroupedStudent groupedStudent)
        {
            _groupedStudent = groupedStudent;

            InitializeComponent();
            SpanName.Text = groupedStudent.StudentName;
            // The observable collection reports each Add in the loop below, so the list does not
            // need rebinding after it is filled.
            ListViewProfiles.ItemsSource = _studentContacts;

            foreach (var groupedStudentContact in groupedStudent.Contacts)
            {
                _studentContacts.Add(new SwitchStudentProfileModel(groupedStudentContact));
            }
        }

        /// <summary>
        /// This is async void, so failures are caught and logged here rather than surfacing. The
        /// token comes from the overload that takes only the flag, with no account or profile
        /// passed, and one token serves every contact in sequence.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                var appEnvironment = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();
                var baseAddressProvider = AppContainer.ServiceProvider.GetRequiredService<IBaseAddressProvider>();
                var personWebServices = AppContainer.ServiceProvider.GetRequiredService<IPersonWebServices>();
                var serviceTokenProvider = AppContainer.ServiceProvider.GetRequiredService<IServiceTokenProvider>();

                var serviceToken = await serviceTokenProvider.GetTokenAsync(false);

                foreach (var studentContact in _studentContacts)
                {
                    var userPhoto = await GetUserPhotoAsync(serviceToken,
                        studentContact.GroupedStudentContact.SchoolId,
                        studentContact.GroupedStudentContact.ContactId, baseAddressProvider,
                        personWebServices);

                    // Each time the image source requests a stream, a fresh memory stream is
                    // created over the downloaded bytes.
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
            // SwitchStudentProfileModel.
            _selectedListItem = (SwitchStudentProfileModel) e.ItemData;

            foreach (var studentContact in _studentContacts)
            {
                // Both the school id and the contact id must match for a row to be flagged. For
                // example, tapping school A, contact 5 leaves school B, contact 5 unselected, and
                // all other rows are cleared.
                studentContact.IsSelected = _selectedListItem.GroupedStudentContact.SchoolId
                                                .Equals(studentContact.GroupedStudentContact.SchoolId)
                                            && _selectedListItem.GroupedStudentContact.ContactId ==
                                            studentContact.GroupedStudentContact.ContactId;
            }
        }

        /// <summary>
        /// Derives a per-contact token from the shared token, the contact's school, that school's
        /// parent base address and the contact id, then fetches the raw photo bytes. Exceptions are
        /// swallowed and null is returned, so the loop in OnAppearing continues with the next
        /// contact.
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

                    // Read before SwitchStudentAsync, so the school comparison further down uses
                    // the profile that was active when the button was pressed.
                    var currentProfile = appEnvironment.SelectedAccountProfile;

                    // Combines the chosen contact's e-mail, school id and contact id with the
                    // grouped student's id.
                    var accountProfile = new AccountProfile(profileModel.GroupedStudentContact.ContactEMail,
                        profileModel.GroupedStudentContact.SchoolId,
                        profileModel.GroupedStudentContact.ContactId, _groupedStudent.StudentId);

                    // Shown just before the switch and hidden on success and in every catch block,
                    // so a throwing switch does not leave the indicator on screen.
                    DependencyService.Get<IProgressInterface>().Show("Loading...");

                    await appEnvironment.SwitchStudentAsync(accountProfile);
                    
                    DependencyService.Get<IProgressInterface>().Hide();

                    // Here the popups are closed before the refresh message is sent, and in the
                    // catch blocks before the alert is shown.
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAllAsync(false);
                    }

                    // If the school is unchanged, only the student-list message is sent. If the
                    // school differs, the global cart is emptied first and the accounts-list
                    // message is sent instead. For example, moving to another contact at the same
                    // school A sends only the student-list message.
                    if (currentProfile.SchoolId.Equals(profileModel.GroupedStudentContact.SchoolId))
                    {
                        Xamarin.Forms.MessagingCenter.Send<object>(this, "UpdateSwitchStudentList");
                    }
                    else
                    {
                        Global.cartListing.Clear();
                        Xamarin.Forms.MessagingCenter.Send<object>(this, "UpdateAccountsList");
                    }
                }
                catch (Framework.Business.Parent.Exceptions.Environment.SelectedUserNotAvailableException ex)
                {
                    // All three specific exceptions are handled alike: hide the indicator, log,
                    // close all popups, show the invalid-credentials alert, and then push the
                    // add-account page modally.
                    DependencyService.Get<IProgressInterface>().Hide();
                    Serilog.Log.Logger.Error(ex, "Switch Student failed!");

                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAllAsync(false);
                    }

                    await Application.Current.MainPage.DisplayAlert("", Constant.INVALID_CREDENTIALS,
                        Constant.OK_Message);

                    await Navigation.PushModalAsync(new AddAccountPage(true));
                }
                catch (Framework.Business.Parent.Exceptions.Environment.SelectedStudentNotAvailableException ex)
                {
                    DependencyService.Get<IProgressInterface>().Hide();
                    Serilog.Log.Logger.Error(ex, "Switch Student failed!");

                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAllAsync(false);
                    }

                    await Application.Current.MainPage.DisplayAlert("", Constant.INVALID_CREDENTIALS,
                        Constant.OK_Message);

                    await Navigation.PushModalAsync(new AddAccountPage(true));
                }
                catch (Framework.Business.Parent.Exceptions.Environment.AccountProfileNotExistsException ex)
                {
                    DependencyService.Get<IProgressInterface>().Hide();
                    Serilog.Log.Logger.Error(ex, "Switch Student failed!");

                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAllAsync(false);
                    }

                    await Application.Current.MainPage.DisplayAlert("", Constant.INVALID_CREDENTIALS, Constant.OK_Message);

                    await Navigation.PushModalAsync(new AddAccountPage(true));
                }
                catch (Exception ex)
                {
                    // Any other failure only hides the indicator and logs, so the popup stays open
                    // and no refresh message is sent.
                    DependencyService.Get<IProgressInterface>().Hide();
                    Serilog.Log.Logger.Error(ex, "Switch Student failed!");
                }
            }
        }
    }
}
