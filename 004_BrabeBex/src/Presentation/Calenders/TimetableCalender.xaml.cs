/*
 * A popup page that builds a calendar in code each time it appears and lets the user choose a
 * date, which it stores in Global.SelectedDate. OnAppearing calls Calender, which sets up a
 * multi-select calendar opening at the current Global.SelectedDate, highlights today, and adds it
 * to gridBackground on the main thread. When a date is clicked and no school-year record is
 * stored, the handler first fetches student behaviour data. It then closes the popup if the date
 * is unchanged or passes CheckDateAsync, and shows an alert otherwise. Handle_Clicked closes the
 * popup from the background button.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using SuaveControls.DynamicStackLayout;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using XamForms.Controls;

namespace BrabeBex.Presentation.Calenders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimetableCalender : PopupPage
    {           
        /// <summary>
        /// Reassigned on every appearance, and the click handler is attached to each new instance.
        /// </summary>
        Calendar myCalender;
        public TimetableCalender()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The calendar is rebuilt every time the popup appears, so each showing adds a new
            // grid to gridBackground.
            Calender();
        }
        

        private void Calender()
        {

            Grid gd = new Grid();
            gd.BackgroundColor = Color.White;
            gd.HorizontalOptions = LayoutOptions.Fill;
            gd.VerticalOptions = LayoutOptions.Center;

            // StartDate uses Global.SelectedDate so the calendar opens on the month of the date
            // already chosen.
            myCalender = new Calendar
            { 
                
                BackgroundColor = Color.Transparent,
                SelectedBackgroundColor = Color.Red,
                DisabledBackgroundColor = Color.LightGray,
                DisabledTextColor = Color.Gray,
                SelectedDate = Global.SelectedDate,
                StartDate = Global.SelectedDate,
                SelectedBorderWidth = 0,
                BorderWidth = 0
            };

            // On Android the arrow text and borders are made transparent so that only the arrow
            // images show.
            if (Device.RuntimePlatform == "Android")
            {
                myCalender.TitleLeftArrowTextColor = Color.Transparent;
                myCalender.TitleLeftArrowBorderColor = Color.Transparent;
                myCalender.TitleLeftArrowImage = "left_arrow.png";
                myCalender.TitleRightArrowImage = "right_arrow.png";
                myCalender.TitleRightArrowTextColor = Color.Transparent;
                myCalender.TitleRightArrowBorderColor = Color.Transparent;

            }

            myCalender.SpecialDates.Clear();
            // Multi-select lets today stay highlighted in SelectedDates alongside the chosen
            // SelectedDate.
            myCalender.MultiSelectDates = true;
            myCalender.SelectedDates.Add(DateTime.Now);
            myCalender.DisableDatesLimitToMaxMinRange = true;

            myCalender.HorizontalOptions = LayoutOptions.Fill;
            myCalender.VerticalOptions = LayoutOptions.Center;

            myCalender.DateClicked += Cc_DateClickedAsync;
            myCalender.SelectedTextColor = Color.White;

            gd.Children.Add(myCalender);

            // The grid is added through the main-thread dispatcher and placed in cell 0,0 of the
            // XAML gridBackground.
            Device.BeginInvokeOnMainThread(() =>
            {
                gridBackground.Children.Add(gd, 0, 0);
            });
            
        }
        async void Cc_DateClickedAsync(object sender, DateTimeEventArgs e)
        {
            try
            {
                // With no stored school-year record, the behaviour listing is requested for the
                // stored student, with the URL formed by appending studentID to the listing
                // constant.
                if (string.IsNullOrEmpty(Settings.SelectedYearRecord))
                {
                    var selectedChildInfo = JsonConvert.DeserializeObject<Models.SelectChildModel>(Settings.SelectedStudentInformation);

                    var token = await DataAccess.DataAccess.GetToken();

                    StudentBehaviourDataAccess studentBehaviourDataAccess = new StudentBehaviourDataAccess();
                    if (studentBehaviourDataAccess != null)
                    {
                        await studentBehaviourDataAccess.GetStudentBehaviorByToken(Constant.STUDENT_BEHAVIOUR_LISTING + selectedChildInfo.studentID, token);
                    }
                }
                // Only the date parts are compared, so clicking the same day at any time of day
                // just closes the popup.
                if (Global.SelectedDate.Date == e.DateTime.Date)
                {
                    //no need to do any thing if selected previous selected date
                    await PopupNavigation.PopAsync();
                }
                else
                {
                    bool IsValidDate = CheckDateAsync(e.DateTime);

                    if (IsValidDate)
                    {
                        Global.SelectedDate = e.DateTime;
                        await PopupNavigation.PopAsync();
                    }
                    else
                    {
                        // The popup stays open after the alert, so the user can pick another day.
                        await DisplayAlert("", Constant.INVALID_DATE_SELECTED, Constant.OK_Message);
                    }
                }

            }
            catch (Exception EX)
            {
            }
        }


        async void Handle_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The button is disabled while the pop runs so repeated taps cannot start a second
                // pop, and finally re-enables it even if the pop throws.
                btnBackground.IsEnabled = false;
                await PopupNavigation.PopAsync();
            }
            catch (Exception) { }
            finally
            {
                btnBackground.IsEnabled = true;
            }
        }

        /// <summary>
        /// Accepts any date on or after YearStartDate from Settings.SelectedYearRecord, with no
        /// upper limit; for example, the day before the year start returns false.
        /// </summary>
        private bool CheckDateAsync(DateTime selectedDate)
        {
            int CurrentYear = selectedDate.Year;

             var SchoolYearInfo = JsonConvert.DeserializeObject<Models.OverallStudentAttendanceModel>(Settings.SelectedYearRecord);

            //compare start date
            if (selectedDate.Date < SchoolYearInfo.YearStartDate)
            {
                return false;
            }
            
            return true;
        }

    }
}
