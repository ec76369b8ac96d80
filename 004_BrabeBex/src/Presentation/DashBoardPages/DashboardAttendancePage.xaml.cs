/*
 * Shows a selected student's attendance for one chosen day, together with a year-to-date pie
 * chart. On first appearance, when a student is stored in settings, it resets Global.SelectedDate
 * to today and runs SetDateAsync. A calendar popup can change Global.SelectedDate, and
 * SetDateAsync runs again when the popup closes with a different date. SetDateAsync awaits
 * GetAttendanceData (the chart) and then SetSubjectWiseAttendanceListAsync (the per-subject list),
 * and uses their two results to choose which empty-state views to show. The "Loading..." indicator
 * shown by the first method is hidden in the second method's finally block, so the two must run in
 * that order.
 */
using CustomEntryPCL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using BrabeBex.DataAccess;
using BrabeBex.Models;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardAttendancePage : ContentPage
    {
        /// <summary>
        /// Set when the calendar popup is pushed and cleared in its Disappearing handler, so a
        /// second popup cannot be opened on top of the first.
        /// </summary>
        public bool IsCalenderOpen { get; set; }
        public SelectChildModel SelectedChildInfo { get; set; }
        private StudentBehaviourDataAccess _studentBehaviorDA = new StudentBehaviourDataAccess();
        private YearWiseStudentRecordDataAccess _attendanceDetailDA = new YearWiseStudentRecordDataAccess();

        ObservableCollection<SubjectwiseStudentAttendanceModel> _studentAttendanceCollection;
        /// <summary>
        /// Cleared in the finally block after any tap that gets past this check, and set back to
        /// true only when the popup disappears.
        /// </summary>
        private bool IsCalenderButtonEnable = true;
        /// <summary>
        /// Holds the date as it was before the calendar opened; the Disappearing handler compares
        /// against it to decide whether to reload.
        /// </summary>
        public DateTime OldDate = DateTime.Today;
        /// <summary>
        /// Static, so every instance shares it. The constructor sets it and the first OnAppearing
        /// clears it, so later OnAppearing calls skip the reload until a new page is constructed or
        /// other code resets it.
        /// </summary>
        public static bool shouldDisplayPage = true;
        public DashboardAttendancePage()
        {
            InitializeComponent();
            shouldDisplayPage = true;
            
            Title= Global.GetDynamicDashboardPageTitle("Attendance") ;
         
            Global.SelectedDate = DateTime.Today;
        }

        protected async override void OnAppearing()
        {
            try
            {
                if (shouldDisplayPage)
                {
                    // base.OnAppearing is only reached on the guarded first appearance.
                    base.OnAppearing();
                    shouldDisplayPage = false;
                    if (!string.IsNullOrEmpty(BrabeBex.Helpers.Settings.SelectedStudentInformation))
                    {
                        Global.SelectedDate = DateTime.Today;
                        await SetDateAsync();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Returning true tells Xamarin.Forms the hardware back press was handled, so the page is
        /// never popped by it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        private async void CalenderButtonClickedAsync(object sender, EventArgs e)
        {
            if (IsCalenderButtonEnable)
            {
                try
                {
                    if (IsCalenderOpen)
                        return;
                    OldDate = Global.SelectedDate;
                    CalenderContentPage CalenderPopUpPage = new CalenderContentPage();
                    CalenderPopUpPage.Disappearing += CalenderPopUpPage_DisappearingAsync;
                    IsCalenderOpen = true;
                    // The push is queued on the main thread, so this handler returns before the
                    // popup is actually shown.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.PushAsync(CalenderPopUpPage);
                    });
                }
                catch (Exception ex)
                {

                }
                finally
                {
                    IsCalenderButtonEnable = false;
                }
            }
        }
        /// <summary>
        /// Re-enables the calendar button on every close but reloads only when the date changed.
        /// For example, if the 5th was shown and the 5th is picked again, nothing is fetched.
        /// </summary>
        private async void CalenderPopUpPage_DisappearingAsync(object sender, EventArgs e)
        {
            IsCalenderOpen = false; IsCalenderButtonEnable = true;
            if (OldDate != Global.SelectedDate)
            {
                OldDate = Global.SelectedDate;
                await SetDateAsync();
            }
        }
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps rows from staying highlighted. This raises ItemSelected
            // again with a null item, and that call just sets null again.
            listView.SelectedItem = null;
        }
        private async Task SetDateAsync()
        {
            string d = Global.SelectedDate.Day.ToString(); ;
            // Only 1, 2, 3, 21, 22, 23 and 31 get a special suffix, so 11, 12 and 13 fall to the
            // default. For example, 22 becomes "22nd" and 12 becomes "12th".
            switch (Global.SelectedDate.Day)
            {
                case 1: d = d + "st"; break;
                case 2: d = d + "nd"; break;
                case 3: d = d + "rd"; break;
                case 21: d = d + "st"; break;
                case 22: d = d + "nd"; break;
                case 23: d = d + "rd"; break;
                case 31: d = d + "st"; break;
                default: d = d + "th"; break;
            }
            // The month name comes from the device's current culture, while the ordinal suffix is
            // always English.
            btnDate.Text = d + " " + CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Global.SelectedDate.Month) + " " + Global.SelectedDate.ToString("yyyy"); ;
            // Comparing "dd MM yyyy" strings matches on the calendar day only, ignoring the time
            // of day.
            string today = DateTime.Today.ToString("dd MM yyyy");
            string newDate = Global.SelectedDate.ToString("dd MM yyyy");

            if (newDate == today)
            {
                dayLabel.Text = "Today";
            }

            else
            {
                dayLabel.Text = "";
            }
            bool isWholeYearAttendanceAvailable = await GetAttendanceData();
            bool isDataAvailable = await SetSubjectWiseAttendanceListAsync();

            // When both results are true, no branch runs, and visibility stays as the two loader
            // methods left it.
            if (isDataAvailable == false && isWholeYearAttendanceAvailable == true)
            {
                emptyLabel.IsVisible = true;
                gridParent.IsVisible = true;
            }
            else if (isDataAvailable == true && isWholeYearAttendanceAvailable == false)
            {
                emptyLabel.IsVisible = false;
                grid2.IsVisible = true;
                lblEmpty2.IsVisible = true;
            }
            else if(isDataAvailable == false && isWholeYearAttendanceAvailable == false)
            {
                emptyLabel.IsVisible = false;
                grid2.IsVisible = false;
                lblEmpty2.IsVisible = false;
                emptyLabel3.IsVisible = true;
            }
        }

        public async Task<bool> GetAttendanceData()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // When the connection check fails, the code skips to the hide-and-alert path below
                // and returns false.
                if (BrabeBex.DataAccess.DataAccess.CheckConnection())
                {
                    SelectedChildInfo = JsonConvert.DeserializeObject<SelectChildModel>(BrabeBex.Helpers.Settings.SelectedStudentInformation);
                    // The previous chart and list are cleared before fetching, so a failed load
                    // does not leave the old day's data on screen.
                    myPresenter.Content = null;
              
                    listView.ItemsSource = null;
                    emptyLabel.IsVisible = false;
                    var token = await BrabeBex.DataAccess.DataAccess.GetToken(false);
                    if (!string.IsNullOrEmpty(token))
                    {
                        // The user activity is recorded before any attendance request is made.
                        await SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST, Constant.ATTENDANCE_TAPPED_MESSAGE, token);
                        _studentBehaviorDA = new StudentBehaviourDataAccess();
                        var busesInfo = await _studentBehaviorDA.GetStudentBehaviorByToken(Constant.STUDENT_BEHAVIOUR_LISTING + SelectedChildInfo.studentID, token);
                        _attendanceDetailDA = new YearWiseStudentRecordDataAccess();
                        // The stored year record supplies the YearID that is placed in the request
                        // path, followed by "/-1".
                        var yearRecord = JsonConvert.DeserializeObject<OverallStudentAttendanceModel>(BrabeBex.Helpers.Settings.SelectedYearRecord);

                        var yearToDateAttendanceData = await _attendanceDetailDA.GetAttendanceDetail(Constant.STUDENT_ATTENDANCEDETAIL + SelectedChildInfo.studentID + "/" + yearRecord.YearID + "/-1", token);
                        // The chart values are read from Global.yearToDateAttendanceData after the
                        // request has completed.
                        if (Global.yearToDateAttendanceData != null)
                        {
                            double presentCount = Global.yearToDateAttendanceData.Present_Percentage;
                            double absentAuthorizedCount = Global.yearToDateAttendanceData.Authorized_Absent_Percentage;
                            double absentunAuthorizedCount = Global.yearToDateAttendanceData.Unauthorized_Absent_Percentage;
                            double NotTakenAttendanceCount = Global.yearToDateAttendanceData.NotTaken_Percentage;
                            double lateArrivalCount = Global.yearToDateAttendanceData.Late_Percentage;

                            // When all five percentages are zero, the method treats it as no data
                            // and returns false, leaving the chart area empty.
                            if (presentCount == 0 && absentAuthorizedCount == 0 && absentunAuthorizedCount == 0 && NotTakenAttendanceCount == 0 && lateArrivalCount == 0)
                            {
                                return false;
                            }

                            grid2.IsVisible = false;
                            lblEmpty2.IsVisible = false;
                            emptyLabel3.IsVisible = false;
                            // The five percentages go to the chart in this order, with a trailing
                            // 0 as the sixth argument.
                            PieChartView p = new PieChartView(presentCount, absentAuthorizedCount, absentunAuthorizedCount, NotTakenAttendanceCount, lateArrivalCount, 0);
                            myPresenter.Content = p;

                            return true;
                        }
                        return false;
                    }
                    return false;
                }

                // The indicator is hidden here only on the offline path; on the connected path it
                // stays up until SetSubjectWiseAttendanceListAsync hides it.
                DependencyService.Get<IProgressInterface>().Hide();
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                return false;
            }

            catch (Exception ex)
            {
                DependencyService.Get<IProgressInterface>().Hide();
                return false;
            }
            finally
            {
                // Whatever the outcome, this only ever sets Global.IsAppLoaded to true, because
                // the toggle runs only while it is false.
                if (!Global.IsAppLoaded)
                {
                    Global.IsAppLoaded = !Global.IsAppLoaded;
                }
            }
        }
        /// <summary>
        /// Returns true when the data access returns any collection, even an empty one, and false
        /// on null or on an exception.
        /// </summary>
        public async Task<bool> SetSubjectWiseAttendanceListAsync()
        {
            try
            {
                _studentAttendanceCollection = new ObservableCollection<SubjectwiseStudentAttendanceModel>();
                SubjectwiseStudentAttendanceDataAccess _attendanceDataAccess = new SubjectwiseStudentAttendanceDataAccess();
                _studentAttendanceCollection = await _attendanceDataAccess.GetAttendanceOnSelectedDate(Global.SelectedDate);
              
                if (_studentAttendanceCollection == null)
                {
                    // Hiding the list on null lets SetDateAsync's empty-state views take its
                    // place.
                    listView.IsVisible = false;
                    return false;
                }
                emptyLabel.IsVisible = false;
                emptyLabel3.IsVisible = false;
                listView.IsVisible = true;
                // Each row is allotted 110 units plus 10 of padding. For example, 3 subjects give
                // 340, and an empty collection gives 10.
                listView.HeightRequest = 110 * _studentAttendanceCollection.Count + 10;
              
                listView.ItemsSource = _studentAttendanceCollection;
                listView.ItemSelected += ListView_ItemSelected;
              
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                // Runs on every path, closing the indicator that GetAttendanceData opened.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }
}
