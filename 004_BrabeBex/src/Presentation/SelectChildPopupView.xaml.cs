/*
 * Shows a popup list of students grouped by school, lets the user tap one, and on the select
 * button switches the app's active account profile to that student. The constructor flattens the
 * grouped collections into an observable list that the list view groups by school id. The tap
 * handler records the chosen model in _selectStudentModelSelected, which the button handler reads
 * to decide whether to close, warn, confirm a user change or open a contact picker.
 * ExecuteSwitchStudentAsync performs the switch, closes popups and broadcasts a message telling
 * other screens what changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BrabeBex.Models.Store;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Framework.Business.Parent.Contracts.Environment;
using Framework.Business.Parent.Entities.Environment;
using Framework.Business.Parent.Exceptions.Environment;
using Rg.Plugins.Popup.Services;
using AccountProfile = Framework.Business.Parent.Entities.Environment.AccountProfile;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectChildPopUpView
    {
        /// <summary>
        /// Null until a row is tapped; while null, the select button only closes the popup.
        /// </summary>
        private SelectStudentModel _selectStudentModelSelected;
        /// <summary>
        /// Bound as the list view's items source before rows are added, so the additions in the
        /// constructor reach the list through collection change notifications.
        /// </summary>
        private ObservableCollection<SelectStudentModel> Students { get; set; } = new ObservableCollection<SelectStudentModel>();
        IAppEnvironment _appEnvironment;
        bool _isBusy = false;

        public SelectChildPopUpView(IEnumerable<GroupedStudentCollection> groupedStudentCollections)
        {
            InitializeComponent();
            _appEnvironment = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();
            SfListViewStudents.ItemsSource = Students;
            // The key selector casts each item without a null check, so every entry in Students
            // must be a SelectStudentModel; the key is the school id passed as the model's third
            // constructor argument.
            SfListViewStudents.DataSource.GroupDescriptors.Add(new GroupDescriptor()
            {
                PropertyName = "SchoolId",
                KeySelector = (object obj1) =>
                {
                    var item = (obj1 as SelectStudentModel);
                    return item.SchoolId;
                }
            });
            foreach (var students in groupedStudentCollections)
            {
                foreach (var student in students)
                {
                    // The lambda builds a new stream over the image bytes each time the source is
                    // read, so a later read never gets a stream already consumed.
                    var studentImageSource = ImageSource.FromStream(() => new System.IO.MemoryStream(student.StudentImage));
                    Students.Add(new SelectStudentModel(student, studentImageSource, students.SchoolId));
                }
            }
        }

        /// <summary>
        /// Builds a profile from the chosen contact's e-mail, school and contact id plus the
        /// student id, switches to it behind a progress indicator, then closes the top popup.
        /// </summary>
        async Task ExecuteSwitchStudentAsync(GroupedStudentContact groupedStudentContact, int studentId)
        {
            try
            {
                var appEnvironment = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();
                // Read before the switch, so the school comparison below tests the previous
                // profile against the new contact's school.
                var currentProfile = appEnvironment.SelectedAccountProfile;
                var accountProfile = new AccountProfile(groupedStudentContact.ContactEMail, groupedStudentContact.SchoolId, groupedStudentContact.ContactId, studentId);
                Xamarin.Forms.DependencyService.Get<IProgressInterface>().Show("Loading...");
                await appEnvironment.SwitchStudentAsync(accountProfile);
                DependencyService.Get<IProgressInterface>().Hide();

                if (PopupNavigation.PopupStack != null && PopupNavigation.PopupStack.Count > 0)
                {
                    await PopupNavigation.PopAsync(false);
                }

                if (currentProfile.SchoolId.Equals(groupedStudentContact.SchoolId))
                {
                    // Same school: the cart is kept and only the student list is told to refresh.
                    MessagingCenter.Send<object>(this, "UpdateSwitchStudentList");
                }
                else
                {
                    // Different school: the cart is emptied, matching the warning the select
                    // button shows when the cart has items.
                    Global.cartListing.Clear();
                    MessagingCenter.Send<object>(this, "UpdateAccountsList");
                }

            }
            catch (SelectedUserNotAvailableException ex)
            {
                // The three catch blocks for unavailable user, student or profile behave the same:
                // log, hide progress, alert, then send the user to add an account.
                Serilog.Log.Logger.Error(ex, "Switch Student failed!");
                DependencyService.Get<IProgressInterface>().Hide();
                await Application.Current.MainPage.DisplayAlert("", Constant.INVALID_CREDENTIALS, Constant.OK_Message);
                await Navigation.PushModalAsync(new AddAccountPage(true));
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    // Clears every popup, not just this one, so the modal page pushed above is not
                    // left behind open popups.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
                }
            }
            catch (SelectedStudentNotAvailableException ex)
            {
                Serilog.Log.Logger.Error(ex, "Switch Student failed!");
                DependencyService.Get<IProgressInterface>().Hide();
                await Application.Current.MainPage.DisplayAlert("", Constant.INVALID_CREDENTIALS, Constant.OK_Message);

                await Navigation.PushModalAsync(new AddAccountPage(true));
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
                }
            }
            catch (AccountProfileNotExistsException ex)
            {
                Serilog.Log.Logger.Error(ex, "Switch Student failed!");
                DependencyService.Get<IProgressInterface>().Hide();
                await Application.Current.MainPage.DisplayAlert("", Constant.INVALID_CREDENTIALS, Constant.OK_Message);
                await Navigation.PushModalAsync(new AddAccountPage(true));
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
                }
            }
            catch (Exception ex)
            {
                // Any other failure shows no alert; it logs, hides the progress indicator and
                // closes only the top popup.
                Serilog.Log.Logger.Error(ex, "Switch Student failed!");
                DependencyService.Get<IProgressInterface>().Hide();

                if (PopupNavigation.PopupStack != null && PopupNavigation.PopupStack.Count > 0)
                {
                    await PopupNavigation.PopAsync(false);
                }
            }
        }

        /// <summary>
        /// Decides how to switch to the tapped student, stopping early when nothing is selected or
        /// the selection is already the active profile.
        /// </summary>
        private async void SelectButtonClicked(object sender, EventArgs e)
        {
            if (_isBusy)
            {
                return;
            }

            if (_selectStudentModelSelected == null)
            {
                if (PopupNavigation.PopupStack != null && PopupNavigation.PopupStack.Count > 0)
                {
                    await PopupNavigation.PopAsync(false);
                }

                return;
            }

            var appEnvironment = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();
            var currentProfile = appEnvironment.SelectedAccountProfile;

            // Both student id and school id must match; the same student under a different school
            // still goes on to a switch.
            if (_selectStudentModelSelected.GroupedStudent.StudentId == currentProfile.StudentId &&
                _selectStudentModelSelected.SchoolId == currentProfile.SchoolId)
            {
                if (PopupNavigation.PopupStack != null && PopupNavigation.PopupStack.Count > 0)
                {
                    await PopupNavigation.PopAsync(false);
                }

                return;
            }

            // The cart warning appears only when the cart has items and the school would change;
            // answering No leaves the popup open with the selection kept.
            if (Global.cartListing.Any() && currentProfile.SchoolId != _selectStudentModelSelected.SchoolId)
            {
                var answer = await DisplayAlert(" ", "Changing school will clear your basket. Do you wish to continue?", "Yes", "No");
                if (!answer)
                {
                    return;
                }
            }

            // A contact matching the active contact id and school switches straight away with no
            // prompt. Example: active profile contact 7 at school 3, and the student lists contact
            // 7 at school 3, so that contact is used.
            var oldGroupedStudentContact = _selectStudentModelSelected.GroupedStudent.Contacts.FirstOrDefault(c => c.ContactId == currentProfile.ContactId && c.SchoolId == currentProfile.SchoolId);

            if (oldGroupedStudentContact != null)
            {
                await ExecuteSwitchStudentAsync(oldGroupedStudentContact, _selectStudentModelSelected.GroupedStudent.StudentId);
                return;
            }

            // With exactly one contact the user must confirm the change of user; any other count,
            // zero included, opens SwitchStudentProfilePopup to choose.
            if (_selectStudentModelSelected.GroupedStudent.Contacts.Count == 1)
            {
                var contact = _selectStudentModelSelected.GroupedStudent.Contacts.First();
                var answer = await DisplayAlert("", "User profile will change to user '" + contact.FullName + "'" + ", do you want to continue?", "Yes", "No");
                if (answer)
                {
                    await ExecuteSwitchStudentAsync(contact, _selectStudentModelSelected.GroupedStudent.StudentId);
                }
            }
            else
            {
                await PopupNavigation.PushAsync(new SwitchStudentProfilePopup(_selectStudentModelSelected.GroupedStudent));
            }
        }

        /// <summary>
        /// Ignores taps whose item is not a SelectStudentModel, so the current selection stays as
        /// it was.
        /// </summary>
        private void SfListViewStudents_OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var selectModel = (e.ItemData as SelectStudentModel);
            if (selectModel != null)
            {
                if (_selectStudentModelSelected != null)
                    _selectStudentModelSelected.IsSelected = false;

                // Also clears the first other model still flagged, so a flag set outside this
                // handler does not leave two rows shown as selected.
                var oldModel = Students.FirstOrDefault(s => s.IsSelected);
                if (oldModel != null)
                    oldModel.IsSelected = false;

                _selectStudentModelSelected = selectModel;
                _selectStudentModelSelected.IsSelected = true;
            }
        }
    }
}
