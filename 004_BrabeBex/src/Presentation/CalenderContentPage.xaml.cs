/*
 * Shows a popup calendar for choosing a date no later than today, with days coloured from the
 * shared attendance data. Each time the page appears, Calender builds a new calendar control and
 * marks one coloured date per attendance group. It then adds the control to gridBackground on the
 * main thread. Tapping a day runs Cc_DateClickedAsync, which writes an accepted date back to
 * Global.SelectedDate and closes the popup. Global.SelectedDate is therefore both the date the
 * popup starts from and the result it hands back.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using BrabeBex.Models;
using System;
using System.Globalization;
using System.Linq;
using XamForms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalenderContentPage : PopupPage
    {
        /// <summary>
        /// Rebuilt by Calender on every appearance, so it always refers to the most recently
        /// created calendar control.
        /// </summary>
        private XamForms.Controls.Calendar myCalender;
        bool isFind;

        public CalenderContentPage()
        {
            InitializeComponent();
            var mainLayout = new Grid { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Building the calendar here rather than in the constructor means it reads the current
            // values of Global.SelectedDate and Global.AttendanceList every time the popup is
            // shown.
            Calender();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }    

        async void Handle_BackgroundClicked(object sender, System.EventArgs e)
        {
			try
			{
                // The button is disabled while the pop is awaited, so repeated taps on the
                // background cannot start another PopAsync. The finally block turns it back on
                // even when the pop throws.
                btnBackground.IsEnabled = false;
                await PopupNavigation.PopAsync(true);
            }
			catch(Exception ex)
			{

			}
			finally
			{
                btnBackground.IsEnabled = true;
            }
           
        }

        private void Calender()
        {
            try
            {
                  var gd = new Grid { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center };

            // Both SelectedDate and StartDate come from Global.SelectedDate, so the popup opens on
            // the month of the current choice. MaxDate is today, which bounds the selectable
            // range.
            myCalender = new XamForms.Controls.Calendar
                {
                   
                    BorderColor = Color.Transparent,
                    BackgroundColor = Color.Transparent,
                    SelectedBackgroundColor = Color.Red,
                    DisabledBackgroundColor = Color.LightGray,
                    DisabledTextColor = Color.Gray,
                    SelectedDate = Global.SelectedDate,
                    StartDate = Global.SelectedDate,
                    MaxDate = DateTime.Today,
                    SelectedBorderWidth = 0,
                    BorderWidth = 0 ,
                };

            // On Android only, the arrow text and borders are made transparent and the arrows are
            // drawn with image files instead.
            if (Device.RuntimePlatform == Device.Android)
            {
                myCalender.TitleLeftArrowTextColor = Color.Transparent;
                myCalender.TitleLeftArrowBorderColor = Color.Transparent;
                myCalender.TitleLeftArrowImage = (FileImageSource)"left_arrow.png";
                myCalender.TitleRightArrowImage = (FileImageSource)"right_arrow.png";
                myCalender.TitleRightArrowTextColor = Color.Transparent;
                myCalender.TitleRightArrowBorderColor = Color.Transparent;

            }

            myCalender.DateClicked += (sender, e) =>
            {
                var st = myCalender.SelectedDate;
            };
            
            // The list is cleared before refilling, so only dates from the current attendance data
            // are marked.
            myCalender.SpecialDates.Clear();
            myCalender.RightArrowClicked += RightArrowClickedEvent;
            myCalender.LeftArrowClicked += LeftArrowClickedEvent;
            // With this set, days after MaxDate are drawn with the Disabled colours set above.
            myCalender.DisableDatesLimitToMaxMinRange = true;

            myCalender.HorizontalOptions = LayoutOptions.Fill;
            myCalender.VerticalOptions = LayoutOptions.Center;
            myCalender.DateClicked += Cc_DateClickedAsync;

            myCalender.SelectedBorderColor = Color.White;
            myCalender.SelectedTextColor = Color.White;
            gd.Children.Add(myCalender);

            // Each AttendanceList entry is a collection of records, and each entry yields at most
            // one SpecialDate. Records are checked in a fixed priority: "U", then "A", then "L",
            // then "P", then "?". For example, an entry holding both a "P" and an "A" record is
            // marked at the "A" record's AttendanceDate, using its Colour and TextColour. An entry
            // with none of these signs adds nothing.
            for (int i = 0; i < Global.AttendanceList.Count; i++)
            {
                var absentAttendanceObj = Global.AttendanceList[i].Where(s => s.MarkSign == "A").FirstOrDefault();
                var labAttendanceObj = Global.AttendanceList[i].Where(s => s.MarkSign == "L").FirstOrDefault();
                var presentAttendanceObj = Global.AttendanceList[i].Where(s => s.MarkSign == "P").FirstOrDefault();
                var questionAttendanceObj = Global.AttendanceList[i].Where(s => s.MarkSign == "?").FirstOrDefault();
                var unMarkedAttendanceObj = Global.AttendanceList[i].Where(s => s.MarkSign == "U").FirstOrDefault();

                if (unMarkedAttendanceObj != null)
                {

                    var spicalDates = new SpecialDate(unMarkedAttendanceObj.AttendanceDate)
                    {
                        BackgroundColor = Color.FromHex(unMarkedAttendanceObj.Colour),
                        TextColor = Color.FromHex(unMarkedAttendanceObj.TextColour),
                        Selectable = true
                    };
                    myCalender.SpecialDates.Add(spicalDates);
                }
                else if (absentAttendanceObj != null)
                {
                    var spicalDates = new SpecialDate(absentAttendanceObj.AttendanceDate)
                    {
                        BackgroundColor = Color.FromHex(absentAttendanceObj.Colour),
                        TextColor = Color.FromHex(absentAttendanceObj.TextColour),
                        Selectable = true
                    };
                    myCalender.SpecialDates.Add(spicalDates);
                }
                else if (labAttendanceObj != null)
                {
                    var spicalDates = new SpecialDate(labAttendanceObj.AttendanceDate)
                    {
                        BackgroundColor = Color.FromHex(labAttendanceObj.Colour),
                        TextColor = Color.FromHex(labAttendanceObj.TextColour),
                        Selectable = true
                    };
                    myCalender.SpecialDates.Add(spicalDates);
                }
                else if (presentAttendanceObj != null)
                {
                    var spicalDates = new SpecialDate(presentAttendanceObj.AttendanceDate)
                    {
                        BackgroundColor = Color.FromHex(presentAttendanceObj.Colour),
                        TextColor = Color.FromHex(presentAttendanceObj.TextColour),
                        Selectable = true
                    };
                    myCalender.SpecialDates.Add(spicalDates);
                }
                else if (questionAttendanceObj != null)
                {
                    var spicalDates = new SpecialDate(questionAttendanceObj.AttendanceDate)
                    {
                        BackgroundColor = Color.FromHex(questionAttendanceObj.Colour),
                        TextColor = Color.FromHex(questionAttendanceObj.TextColour),
                        Selectable = true
                    };
                    myCalender.SpecialDates.Add(spicalDates);
                }
            }
            // Raised once, after all dates are added, so the calendar redraws with the new colours
            // in a single pass.
            myCalender.RaiseSpecialDatesChanged();
            // The grid is added to cell 0,0 of gridBackground through BeginInvokeOnMainThread, so
            // the visual tree is changed on the UI thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                gridBackground.Children.Add(gd, 0, 0);
            });
            }
            catch(Exception ex)
            {

            }
        }
        protected async void LeftArrowClickedEvent(object s, EventArgs a)
        {
        }
        protected void RightArrowClickedEvent(object s, EventArgs a)
        {
        }

        /// <summary>
        /// Tapping the day that is already selected closes the popup with no change. Otherwise the
        /// date is stored and the popup closed only when CheckDateAsync accepts it. For example,
        /// with today the 10th and the current choice the 5th: tapping the 8th stores the 8th and
        /// closes, while tapping the 12th leaves the popup open and Global unchanged.
        /// </summary>
        private async void Cc_DateClickedAsync(object sender, DateTimeEventArgs e)
        {
            try
            {
                // Only the date parts are compared, so any difference in time of day is ignored.
                if(Global.SelectedDate.Date == e.DateTime.Date)
                {
                    await PopupNavigation.PopAsync(true);
                    return;
                }
                var validdate = CheckDateAsync(e.DateTime);
                if(validdate)
                {
                    Global.SelectedDate = e.DateTime;
                    await PopupNavigation.PopAsync(true);
                }   
            }
            catch(Exception ex)
            {

            }  
        }

        /// <summary>
        /// Runs synchronously. Returns false only when the date part is after today, so today and
        /// every earlier day are accepted.
        /// </summary>
        private bool CheckDateAsync(DateTime selectedDate)
        {
            if (selectedDate.Date > DateTime.Today)
            {
                return false;
            }
            return true;
        }
    }
}
