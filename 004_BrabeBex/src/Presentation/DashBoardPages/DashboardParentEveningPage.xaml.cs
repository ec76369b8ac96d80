/*
 * Shows a parent's appointments for one parents' evening as a single list, with booked slots first
 * and then, while the booking deadline has not passed, the teachers still open for booking.
 * OnAppearing checks connectivity and calls FetchBookedDetails, which builds row models from the
 * shared Global booked and unbooked collections and sets which buttons each row shows. Row buttons
 * find their data through CommandParameter: booked rows use the plain index and unbooked rows use
 * the index plus 1000. Booking and cancelling call the data access layer and then refresh through
 * FetchBookedDetails, while quick-book and messaging move on to other pages.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrabeBex.Models.ParentsEvening;
using BrabeBex.DataAccess;
using BrabeBex.Models;
using BrabeBex.Helpers;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Newtonsoft.Json;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardParentEveningPage : ContentPage
    {
        #region private Variables

        ObservableCollection<ParentsEveningModel> _parentEveningCollection = new ObservableCollection<ParentsEveningModel>();
        public ParentsEveningModel _selectedParentModel = new ParentsEveningModel();
        /// <summary>
        /// The evening this page shows. Its ID, BookingDeadline, IsViewOnly and StartDate drive the
        /// fetch and every button rule below. It is null when the constructor gets no argument, and
        /// each later use of it then throws inside a try block and is caught.
        /// </summary>
        ParentsEveningModel _selectedParentEveningObject = new ParentsEveningModel();
        /// <summary>
        /// Replaced with a new instance on each successful fetch rather than cleared, then handed
        /// to the list as its ItemsSource.
        /// </summary>
        ObservableCollection<ParentsEveningCommonInfoModel> commonParentsEveningCollection = new ObservableCollection<ParentsEveningCommonInfoModel>();
        ParentsEveningDataAccess ob = new ParentsEveningDataAccess();

        #endregion

        #region Constructors
        public DashboardParentEveningPage(ParentsEveningModel selectedParentEvening = null)
        {
            InitializeComponent();
            this.Title = Global.GetDynamicDashboardPageTitle("ParentEvening");
            _selectedParentEveningObject = selectedParentEvening;
            if (selectedParentEvening != null)
            {
                // A deadline earlier than now means booking has closed. For example, a deadline of
                // 18:00 checked at 18:05 hides quick-book from the start, as view-only does.
                if (_selectedParentEveningObject.IsViewOnly == true || (_selectedParentEveningObject.BookingDeadline) < DateTime.Now)
                {
                    GridQuickBook.IsVisible = false;
                }
            }
        }

        #endregion

        #region List View Events

        void Handle_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            base.OnAppearing();
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at once stops rows from staying selected. Actions run from
            // the row buttons, not from selection.
            listViewBooked.SelectedItem = null;
        }

        #endregion

        #region Base Method Override

       protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Resets to the list view before fetching. FetchBookedDetails shows the empty
                // label only after a successful response that yields no rows.
                listViewBooked.IsVisible = true;
                lblNoAppointmentsFound.IsVisible = false;

                bool isConnected = DataAccess.DataAccess.CheckConnection();
                if (isConnected)
                {
                    DependencyService.Get<IProgressInterface>().Show("Loading...");
                    await FetchBookedDetails();
                }
                else
                {
                    await DisplayAlert("", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                }
            }
            catch (Exception ex)
            {
                // Any failure ends quietly here. The finally block still hides the progress
                // indicator.
                return;
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        #endregion

        #region Button Methods
        async void BookButtonClicked(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            try
            {
               
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // Stays disabled until finally re-enables it, so a second tap cannot start another
                // slot lookup while this one runs.
                btn.IsEnabled = false;
                // Unbooked rows carry their index plus 1000, so CommandParameter 1003 selects
                // unbooked item 3.
                var listRowIndex = Convert.ToInt32(((Button)sender).CommandParameter) - 1000;
                var obj = Global.ParentsEveningUnBookedCollection.ElementAt(listRowIndex);
                var employeeID = obj.EmployeeID;
                var studentID = Settings.userID;
                var parentsEveningId = obj.ParentsEveningID;

                // These values are stored as shared Global state before the time-slot popup is
                // created.
                Global.collectionId = obj.CollectionID;
                Global.description = obj.Description;
                // The path is evening ID / employee ID / Settings.userID. For example, evening 12,
                // employee 40 and user 7 give a suffix of 12/40/7.
                var URL = Constant.FIND_PARENTS_EVENING_TIME_SLOTS + parentsEveningId + "/" + employeeID + "/" + studentID;
                {


                ObservableCollection<ParentsEveningTimeSlotsModel> timeSlotsCollection = await ob.FindTimeSlots(URL);
                Global.objectPage = this;
                    var SelectTimePopUpViewObj = new SelectTimePopUpView(timeSlotsCollection,_selectedParentEveningObject);
                // Hidden before the popup is pushed so the indicator does not sit over it.
                DependencyService.Get<IProgressInterface>().Hide();
                    await PopupNavigation.PushAsync(SelectTimePopUpViewObj, true);
                    // Refreshes the list right after the push returns.
                    await FetchBookedDetails();

                }
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
                btn.IsEnabled = true;
            }
        }

        async void CancelButton_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                Button btn = (Button)sender;
                // Booked rows use the plain index with no 1000 offset.
                int listRowIndex = Convert.ToInt32(((Button)sender).CommandParameter);
                ParentsEveningBookedAppointmentsModel obj = Global.ParentsEveningAppointmentCollection.ElementAt(listRowIndex);
                var parentsEveningappointmentId = obj.ParentsEveningAppointmentID;

                var URL = Constant.DELETE_TIME_SLOTS;

                var body = new ParentsEveningDeleteBookingModel
                {
                    parentsEveningAppointmentID = parentsEveningappointmentId.ToString()
                };
                    // Only a true status refreshes the list and shows the confirmation. A false
                    // status leaves the list as it was and shows no message.
                    var apiStatus = await ob.ParentsEveningDeleteBookingWebService(URL, body);
                    if (apiStatus)
                    {
                        await FetchBookedDetails();
                   
                    var totalCount = Global.ParentsEveningAppointmentCollection.Count;
                    // Hidden before the alert is awaited, so the indicator is gone while the
                    // confirmation is on screen.
                    DependencyService.Get<IProgressInterface>().Hide();
                    await DisplayAlert("", Constant.CANCEL_SUCCESSFULLY, Constant.OK_Message);
                }

            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
        #endregion

        #region Popup Page Methods

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so this page cannot be left with
            // it.
            return true;
        }
        #endregion

        #region Local Methods

        public async Task FetchBookedDetails()
        {
            try
            {
                // The student ID comes from the stored selected-student JSON, while
                // Settings.userID is sent as the last path part.
                SelectChildModel selectedStudentJSON = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                var studentId = selectedStudentJSON.studentID;
                bool isBookingUnderDeadline = false;
                bool isViewOnly = false;

                string URL = Constant.FIND_PARENTS_EVENING_APPOINTMENTS + _selectedParentEveningObject.ParentsEveningID.ToString() + "/" + studentId + "/" + Settings.userID;

                // True while the deadline still lies ahead. For example, a deadline of 18:00 at
                // 17:30 keeps booking open and at 18:05 closes it.
                if (_selectedParentEveningObject.BookingDeadline < DateTime.Now)
                {
                    isBookingUnderDeadline = false;
                }
                else
                {
                    isBookingUnderDeadline = true;
                }

                isViewOnly = _selectedParentEveningObject.IsViewOnly;


                // A false status leaves the list, the labels and the quick-book grid as they were.
                bool status = await ob.GetAppointments(URL);
                if (status)
                {
                    commonParentsEveningCollection = new ObservableCollection<ParentsEveningCommonInfoModel>();
                    foreach (var bookedEvent in Global.ParentsEveningAppointmentCollection)
                    {
                        // Booked rows never show Book. Cancel is hidden once the evening is
                        // view-only or the deadline has passed.
                        ParentsEveningCommonInfoModel obj = new ParentsEveningCommonInfoModel(bookedEvent, true);
                        obj.ShouldShowBookButton = false;
                        if (isViewOnly || isBookingUnderDeadline == false)
                        {
                            obj.shouldShowCancelButton = false;
                        }

                        commonParentsEveningCollection.Add(obj);
                    }
                    // Unbooked teachers are listed only while booking is open. After the deadline
                    // the list holds booked rows only.
                    if (isBookingUnderDeadline)
                    {
                        foreach (var unBookedEvent in Global.ParentsEveningUnBookedCollection)
                        {
                            ParentsEveningCommonInfoModel obj = new ParentsEveningCommonInfoModel(unBookedEvent, false);
                            if (isViewOnly)
                            {
                                obj.ShouldShowBookButton = false;
                            }
                            else
                            {
                                obj.ShouldShowBookButton = isBookingUnderDeadline;
                            }
                            commonParentsEveningCollection.Add(obj);
                        }
                    }

                    if (commonParentsEveningCollection.Count >= 1)
                    {
                        listViewBooked.IsVisible = true;
                        lblNoAppointmentsFound.IsVisible = false;
                        // Only the last row gets the spacer flag. Because of the count check, an
                        // empty collection never reaches index -1.
                        commonParentsEveningCollection[commonParentsEveningCollection.Count - 1].ShouldDisplaySpaceLabel = true;
                        listViewBooked.ItemsSource = commonParentsEveningCollection;
                    }
                    else
                    {
                        listViewBooked.IsVisible = false;
                        lblNoAppointmentsFound.IsVisible = true;
                    }

                    // Checked only while visible, and no code here sets it back to true, so once
                    // hidden it stays hidden. With no unbooked rows left, for example after the
                    // deadline or once every teacher is booked, quick-book disappears.
                    if (GridQuickBook.IsVisible)
                    {
                        int countOfUnbooked = commonParentsEveningCollection.Count(i => i.IsBookedParentsEvening == false);
                        GridQuickBook.IsVisible = (countOfUnbooked != 0);
                    }

                    // Messaging needs both the configuration flag and an evening that has not yet
                    // started. The flag is set on rows already bound as ItemsSource.
                    foreach (ParentsEveningCommonInfoModel ParentsEveningInformation in commonParentsEveningCollection)
                    {
                        ParentsEveningInformation.IsMessagingEnabled = Global.ConfigurationData.MCASParentsEveningSettingsAllowParentTeacherCommunication && _selectedParentEveningObject.StartDate >= System.DateTime.Now;
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        private async void BtnQuickBook_OnClicked(object sender, EventArgs e)
        {
            // The handler is subscribed before the popup is pushed, so a message sent from the
            // popup is not missed.
            MessagingCenter.Subscribe<SelectArrivalTimePopUpView, string>(this, "Arrival_Time_Selected", async (sender2, arg) =>
            {
                // Unsubscribes first so that a repeated message cannot run the auto-booking a
                // second time.
                MessagingCenter.Unsubscribe<SelectArrivalTimePopUpView, string>(this, "Arrival_Time_Selected");
                await PopupNavigation.PopAsync(true);
                try
                {
                    var selectedStudentJSON = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);

                    // arg is the arrival-time string sent by the popup and is passed straight to
                    // the slot search.
                    List<AutoBookedAppointmentModel> autoBookedAppointments = await new ParentsEveningDataAccess().AutoBookingFindSlots(_selectedParentEveningObject.ParentsEveningID, selectedStudentJSON.studentID, Settings.userID, arg);

                    if (autoBookedAppointments.Count == 0)
                    {
                        await DisplayAlert("", "No appointments are available. Please try to book manually or contact the school.", "OK");
                    }
                    else
                    {
                        // int.Parse throws on non-numeric IDs. The catch below writes the
                        // exception to the console and no page opens.
                        int parentId = int.Parse(Settings.userID);
                        int studentId = int.Parse(selectedStudentJSON.studentID);
                        await Navigation.PushModalAsync(new PEAutoBookingListPage(autoBookedAppointments, _selectedParentEveningObject.ParentsEveningID, parentId, studentId));
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex);
                }
            });

            var SelectArrivalTimePopupView = new SelectArrivalTimePopUpView(_selectedParentEveningObject);
            await PopupNavigation.PushAsync(SelectArrivalTimePopupView, true);
        }

        private async void ButtonSendMessage_OnClicked(object sender, EventArgs e)
        {
            try
        {
                Button senderButton = (Button)sender;
                string empID = "";
                string studentID = Settings.userID;
                int listRowIndex = Convert.ToInt32(senderButton.CommandParameter);
                // Values of 1000 and above belong to unbooked rows and lower values to booked
                // rows. For example, 1002 reads unbooked item 2 and 2 reads booked item 2.
                if (listRowIndex >= 1000)
                {
                    var indexForUnbooked = Convert.ToInt32(senderButton.CommandParameter) - 1000;
                    var objUnbooked = Global.ParentsEveningUnBookedCollection.ElementAt(indexForUnbooked);
                     empID = objUnbooked.EmployeeID;
                }
                else
                {
                    var objBooked = Global.ParentsEveningAppointmentCollection.ElementAt(listRowIndex);
                     empID = objBooked.EmployeeID.ToString();
                }

                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // GetStaffListing gives null while the cached people list is current.
                ObservableCollection<TeacherListingModel> oTeacherListingCollection = await new MessageDataAccess().GetStaffListing()
                    ?? new ObservableCollection<TeacherListingModel>(Global.CachedListOfPeople.SelectMany(p => p));
                DependencyService.Get<IProgressInterface>().Hide();
                // FirstOrDefault gives null when no teacher matches empID. The next line then
                // throws, and the catch hides the progress indicator and logs the exception.
                TeacherListingModel teacherInformation = oTeacherListingCollection.FirstOrDefault(s => s.TeacherID == empID);

               var obj = new BrabeBex.Presentation.DashBoardPages.Messgaes.DashboardMessageDetailPage(teacherInformation.NameOnly, teacherInformation.TeacherID,true);
                await Navigation.PushAsync(obj);

            }
            catch (Exception ex)
        {
            // With no finally block, the indicator shown before the staff lookup has to be hidden
            // here on failure.
            DependencyService.Get<IProgressInterface>().Hide();
            Console.WriteLine(ex);
        }

        }
    }
}
