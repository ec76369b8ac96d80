/*
 * Shows a popup listing time slots for a parents evening and books the one the user picks. The
 * constructor fills the list or, when there are no slots, shows an empty-list message instead.
 * Tapping a slot's button records the chosen slot from the shared global slot collection and swaps
 * the row images to mark it. The Book button sends the booking built from that slot and stored
 * settings, then refreshes the booked details on the page held in Global.objectPage, then closes
 * the popup.
 */
#pragma warning disable CA1416,CS0414
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.ParentsEvening;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTimePopUpView : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// The same collection that feeds the list, so image changes made on its items show in the
        /// rows.
        /// </summary>
        ObservableCollection<ParentsEveningTimeSlotsModel> timeCollections;
        bool isAnySelected;
        private string endpoint = "";
        public string _selectedParentEveningId = "";
        ParentsEveningTimeSlotsModel modal;
        bool isAvailable;

        public SelectTimePopUpView(ObservableCollection<ParentsEveningTimeSlotsModel> data, ParentsEveningModel ob)
        {
            InitializeComponent();

            // With no slots, only the empty-list label and OK button are visible, and no source or
            // Book handler is attached.
            if (data.Count == 0)
            {
                lblWhenListIsEmpty.IsVisible = true;
                btnBook.IsVisible = false;
                btnOk.IsVisible = true;
                studentList.IsVisible = false;
            }
            else
            {
                lblWhenListIsEmpty.IsVisible = false;
                btnBook.IsVisible = true;
                btnOk.IsVisible = false;
                studentList.IsVisible = true;

                timeCollections = data;
                _selectedParentEveningId = ob.ParentsEveningID.ToString();
                studentList.ItemsSource = timeCollections;
                btnBook.Clicked += BookButtonClickedAsync;
                btnOk.Clicked += OkButtonClickedAsync;
            }
        }

        /// <summary>
        /// Leaves the list without a data source and attaches no button handlers.
        /// </summary>
        public SelectTimePopUpView()
        {
            InitializeComponent();
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the row selection keeps the rows from staying highlighted, since a slot is
            // chosen through its button.
            studentList.SelectedItem = null;
        }
        void Handle_Clicked(object sender, System.EventArgs e)
        {
            // The slot is looked up by position in the global collection, taken from the button's
            // CommandParameter. For example, a parameter of 2 takes the element at index 2 and
            // marks only rows whose CommandParameterForTime is 2. An index past the end makes
            // ElementAt throw.
            isAnySelected = true;
            var b = (Button)sender;
            var counter = Convert.ToInt32(b.CommandParameter);
            modal = Global.ParentsEveningTimeSlotCollection.ElementAt(counter);
            isAvailable = modal.IsAvailable;
            for (int i = 0; i < timeCollections.Count; i++)
            {
                if (timeCollections[i].CommandParameterForTime.ToString() == counter.ToString())
                {
                    timeCollections[i].Image = "Message_selected.png";
                }
                else
                {
                    timeCollections[i].Image = "Message_Deselected.png";
                }
            }
        }
        //Method of ok button
        private async void OkButtonClickedAsync(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
        }
        //Method of book click
        async void BookButtonClickedAsync(object sender, EventArgs e)
        {
            try
            {
                // Disabled while the request runs so repeated taps cannot send duplicate bookings.
                // The finally block turns it back on on every path.
                btnBook.IsEnabled = false;
                // With no slot tapped yet, the tap does nothing.
                if (isAnySelected)
                {
                    if (isAvailable)
                    {
                        ParentsEveningDataAccess dataAccess = new ParentsEveningDataAccess();
                        var getSelectedStudentInformation = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                        ParentsEveningBookingModel value = new ParentsEveningBookingModel
                        {
                            parentsEveningID = _selectedParentEveningId.ToString(),
                            employeeID = modal.EmployeeID.ToString(),
                            appointmentDate = modal.AppointmentDateNewString,
                            description = Global.description,
                            contactID = Settings.userID,
                            studentID = getSelectedStudentInformation.studentID,
                            subjectID = Global.collectionId
                        };
                        endpoint = Constant.BOOK_TIME_SLOTS;

                        // ConfigureAwait(true) resumes on the UI context, so the refresh, popup
                        // close and alerts that follow can touch the page.
                        var result = await dataAccess.ParentsEveningBookingWebService(endpoint, value).ConfigureAwait(true);
                        await Global.objectPage.FetchBookedDetails();
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
                        
                    }
                    else
                    {
                        await DisplayAlert("", "Evening is already booked", Constant.OK_Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including reading the stored student information, ends here and
                // leaves the popup open.
                await DisplayAlert("", "Unable to book the time slot. Please try again.", Constant.OK_Message);
            }
            finally
            {
                btnBook.IsEnabled = true;
            }
        }
    }
}
