/*
 * Shows a student's timetable for one day: on first appearance the page sets the shared
 * Global.SelectedDate to today, writes the date heading and loads that day's entries for the
 * selected child, then shows either the list or an empty label. A calendar popup changes
 * Global.SelectedDate, and when it closes the page reloads only if the date differs from OldDate.
 * The static shouldDisplayPage flag is set by the constructor and cleared on first appearance, so
 * later appearances keep the data already shown. A progress overlay covers each load.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.MenuItems;
using BrabeBex.Models;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardTimetablePage : ContentPage
    {
        List<StudentTimeTableModel> _studentTimeTableList;
        /// <summary>
        /// Static, so it is shared by every instance of this page; constructing a new page turns
        /// the first-appearance load back on.
        /// </summary>
        public static bool shouldDisplayPage = true;

        public DashboardTimetablePage()
        {
            InitializeComponent();
            Title = Global.GetDynamicDashboardPageTitle("Timetable");
            shouldDisplayPage = true;
        }

        protected override async void OnAppearing()
        {
            // Only the first appearance after construction loads data; coming back from the popup
            // or another page shows the existing list.
            if (shouldDisplayPage)
            {
                base.OnAppearing();
                shouldDisplayPage = false;
                Global.SelectedDate = DateTime.Today;
                await SetDateAsync();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            isCalenderButtonEnabled = true;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so it does not pop this page.
            return true;
        }

        public bool IsCalenderOpen { get; set; }
        public SelectChildModel SelectedChildInfo { get; set; }
        MasterPageItem masterPageObject = new MasterPageItem();
        bool isCalenderButtonEnabled = true;
        public DateTime OldDate = DateTime.Today;

        async void CalenderButtonClickedAsync(object sender, EventArgs e)
        {
            if (isCalenderButtonEnabled)
            {
                try
                {
                    // Stops a second popup from being pushed while one is open; the disappearing
                    // handler clears the flag.
                    if (IsCalenderOpen)
                        return;

                    // The date from before the popup is kept so the handler can tell whether a new
                    // day was picked.
                    OldDate = Global.SelectedDate;
                    var CalenderPopUpPage = new BrabeBex.Presentation.Calenders.TimetableCalender();
                    CalenderPopUpPage.Disappearing += CalenderPopUpPage_DisappearingAsync;
                    IsCalenderOpen = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PopupNavigation.PushAsync(CalenderPopUpPage);
                    });
                }
                catch (Exception)
                {

                }
            }
        }

        async void CalenderPopUpPage_DisappearingAsync(object sender, EventArgs e)
        {
            IsCalenderOpen = false;

            // Closing the popup without choosing a different day skips the reload and its network
            // call.
            if (OldDate != Global.SelectedDate)
            {
                OldDate = Global.SelectedDate;
                await SetDateAsync();
            }
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps a tapped row from staying highlighted.
            listView.SelectedItem = null;
        }

        async Task SetDateAsync()
        {
            try
            {
                string day = Global.SelectedDate.Day.ToString();
                // Suffix by day number: 22 gives "22nd", 31 gives "31st", and 11, 12 and 13 fall
                // to the default and get "th".
                switch (Global.SelectedDate.Day)
                {
                    case 1: day += "st"; break;
                    case 2: day += "nd"; break;
                    case 3: day += "rd"; break;
                    case 21: day += "st"; break;
                    case 22: day += "nd"; break;
                    case 23: day += "rd"; break;
                    case 31: day += "st"; break;
                    default: day += "th"; break;
                }

                // Day 3 of month 5, for example, gives "3rd", then the current culture's name for
                // month 5, then the four-digit year.
                btnDate.Text = day + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Global.SelectedDate.Month) + " " + Global.SelectedDate.ToString("yyyy");
                // Comparing day-month-year strings ignores the time of day, so any time on today's
                // date counts as today.
                string currentDateString1 = DateTime.Today.ToString("dd MM yyyy");
                string currentDateString2 = Global.SelectedDate.ToString("dd MM yyyy");
                if (currentDateString2 == currentDateString1)
                {
                    dayLabel.Text = "Today";
                }
                else
                {
                    dayLabel.Text = "";
                }
                this.Title = Global.ConfigurationData.TimetableTitle;
                await SetTimeTableData();
                Global.GetDynamicDashboardPageTitle("Timetable");
            }
            catch (Exception)
            {
            }
        }

        public async Task SetTimeTableData()
        {
            try
            {
                _studentTimeTableList = new List<StudentTimeTableModel>();
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var ob = new StudentTimeTableDataAccess();
                // The selected child is read from JSON kept in Settings; if that fails, the catch
                // shows the empty state.
                SelectedChildInfo = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                // The day's query is built by appending studentid, year, month and date (the day
                // number) to Constant.TIME_TABLE.
                var endPoint = Constant.TIME_TABLE + "studentid=" + SelectedChildInfo.studentID + "&year=" + Global.SelectedDate.Year.ToString() + "&month=" + Global.SelectedDate.Month.ToString() + "&date=" + Global.SelectedDate.Day.ToString();

                var Token = await DataAccess.DataAccess.GetToken(false);
                // With no token, no request is made and the new empty list leads to the empty
                // label.
                if (!string.IsNullOrEmpty(Token))
                {
                    await SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST, Constant.TIMETABLE_MESSAGE, Token, null, null);
                    _studentTimeTableList = await ob.GetTimeTableData(endPoint);

                }
                if (_studentTimeTableList.Count == 0)
                {
                    emptyLabel.IsVisible = true;
                    listView.IsVisible = false;
                }
                else
                {
                    emptyLabel.IsVisible = false;
                    listView.IsVisible = true;
                    listView.ItemsSource = _studentTimeTableList;
                    listView.ItemSelected += ListView_ItemSelected;
                }
            }
            catch (Exception)
            {
                // Any failure, whether deserialization, token or fetch, leaves the page in its
                // empty state.
                emptyLabel.IsVisible = true;
                listView.IsVisible = false;
            }
            finally
            {
                // Hide runs in finally, so the overlay is removed whether the load succeeds or
                // throws.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }
}
