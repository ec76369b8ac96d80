/*
 * Shows a popup month calendar over the academic dashboard, colouring each school day from the
 * shared Global data and closing once the user picks a date. Each time the page appears, Calender
 * builds a fresh calendar whose range runs from the first to the last entry of
 * Global.academicData. Each day is coloured either by its status code or by the diary-event
 * colours. A date tap writes Global.SelectedDateAcadmicCalender, calls SetDate on the dashboard
 * passed to the constructor, and pops the popup. Colour strings pass through GetColor, which falls
 * back to white.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Serilog;
using BrabeBex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrabeBex.Presentation.DashBoardPages;
using XamForms.Controls;
using System.Collections.ObjectModel;

namespace BrabeBex.Presentation.Calenders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalenderForAcademicCalenderPage : PopupPage
    {
        /// <summary>
        /// Created anew on every Calender call; it holds the special dates and the click handlers
        /// for the current showing.
        /// </summary>
        XamForms.Controls.Calendar myCalender;
        /// <summary>
        /// Closes the popup when the background button is tapped. The button is disabled while
        /// PopAsync runs so a second tap cannot start another pop. Any exception is swallowed, and
        /// the finally block re-enables the button either way.
        /// </summary>
        async void Handle_BackgroundClicked(object sender, EventArgs e)
        {
            try
            {
                btnBackground.IsEnabled = false;
                await PopupNavigation.PopAsync(true);
            }
            catch (Exception) { }
            finally
            {
                btnBackground.IsEnabled = true;
            }
        }

        /// <summary>
        /// Dashboard that opened this popup; DateClicked calls its SetDate before closing.
        /// </summary>
        DashboardAcademicCalenderPage page;
        ObservableCollection<WholeAcademicYearCalendeModel> ob = new ObservableCollection<WholeAcademicYearCalendeModel>();



        AcademicCalenderEventdescriptionModel selectedDateCalenderEventData = new AcademicCalenderEventdescriptionModel();

        WholeAcademicYearCalendeModel wholeAcademicYearCalendeModel = new WholeAcademicYearCalendeModel();
        /// <summary>
        /// DateClicked refreshes the dashboard passed in.
        /// </summary>
        public CalenderForAcademicCalenderPage(DashboardAcademicCalenderPage ob)
        {

            InitializeComponent();
            this.page = ob;

        }

        /// <summary>
        /// Calender runs on every appearance, so each showing adds another Grid to gridBackground.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Calender();
        }

        /// <summary>
        /// Returning true lets the popup library treat a tap outside the content as a request to
        /// close the page.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        /// <summary>
        /// Builds the calendar and its special dates inside a try block, so any exception is logged
        /// and the popup stays without a calendar. The loading indicator shown first is hidden in
        /// the finally block on both paths.
        /// </summary>
        async void Calender()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // The range ends come from the first and last entries, so academicData must be in
                // ascending date order. If the collection is empty, the index becomes -1, and the
                // exception goes to the catch below.
                DateTime maxDateFromServer = Global.academicData[Global.academicData.Count - 1].Day;
                DateTime minDateFromServer = Global.academicData[0].Day;

                Grid gd = new Grid()
                {
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                };

                myCalender = new XamForms.Controls.Calendar
                {
                    BackgroundColor = Color.Transparent,
                    DatesTextColor = Color.Gray,
                    DisabledBackgroundColor = Color.White,
                    DisabledTextColor = Color.LightGray,
                    StartDate = Global.SelectedDateAcadmicCalender,
                    MinDate = minDateFromServer,
                    MaxDate = maxDateFromServer,
                    SelectedBorderWidth = 0,
                    SelectedDate = Global.SelectedDateAcadmicCalender,
                    BorderWidth = 0,

                };
                // Clears the special dates so the loops below start from an empty list.
                myCalender.SpecialDates.Clear();

                // On Android, the arrow text and borders are made transparent and image files draw
                // the arrows instead.
                if (Device.RuntimePlatform == Device.Android)
                {
                    myCalender.TitleLeftArrowTextColor = Color.Transparent;
                    myCalender.TitleLeftArrowBorderColor = Color.Transparent;
                    myCalender.TitleLeftArrowImage = (FileImageSource)"left_arrow.png";
                    myCalender.TitleRightArrowImage = (FileImageSource)"right_arrow.png";
                    myCalender.TitleRightArrowTextColor = Color.Transparent;
                    myCalender.TitleRightArrowBorderColor = Color.Transparent;
                }

                myCalender.Padding = 0;
                myCalender.RightArrowClicked += (new EventHandler<XamForms.Controls.DateTimeEventArgs>(this.RightArrowClickedEvent));
                myCalender.LeftArrowClicked += (new EventHandler<XamForms.Controls.DateTimeEventArgs>(this.LeftArrowClickedEvent));
                // The initializer sets SelectedDate so the shown month follows the stored date,
                // and this line then clears it so no day appears selected when the popup opens.
                myCalender.SelectedDate = null;
                myCalender.DisableDatesLimitToMaxMinRange = true;
                myCalender.HorizontalOptions = LayoutOptions.Fill;
                myCalender.VerticalOptions = LayoutOptions.Center;
                // Tapping any date, coloured or not, goes to DateClicked.
                myCalender.DateClicked += (new EventHandler<XamForms.Controls.DateTimeEventArgs>(this.DateClicked));
                gd.Children.Add(myCalender);
                // Colours for diary-event days, taken from the general entry with code SCHL. If
                // several entries match, the last one wins; if none does, the strings keep their
                // initial values and GetColor decides the colour.
                string bgHex = "";
                string textHex = "";
                for (int i = 0; i < Global.AcademicCalenderGeneralData.Count; i++)
                {

                    if (Global.AcademicCalenderGeneralData[i].DayStatusCode == "SCHL")
                    {
                        bgHex = Global.AcademicCalenderGeneralData[i].ColourCode;
                        textHex = Global.AcademicCalenderGeneralData[i].TextColour;
                    }
                }

                // Each day without diary events gets special dates for every general entry whose
                // DayStatusCode equals its own. It then gets one more entry in its own
                // BackgroundColor and AMTextColour. Example: a "$" day with one "$" general entry
                // receives two special dates for the same Day, the first in that entry's colours
                // and the second in the day's own.
                for (int i = 0; i < Global.academicData.Count; i++)
                {
                        if(Global.academicData[i].HasDiaryEvents == false)
                        {
                            // Only these seven codes are matched against the general data. A day
                            // with any other code gets only the unconditional entry added after
                            // this chain.
                            if(Global.academicData[i].DayStatusCode == "-")
                            {
                            for (int j = 0; j < Global.AcademicCalenderGeneralData.Count; j++)
                            {
                                if(Global.AcademicCalenderGeneralData[j].DayStatusCode == "-")
                                    myCalender.SpecialDates.Add(new XamForms.Controls.SpecialDate(Global.academicData[i].Day)
                                    {
                                        BackgroundColor = GetColor(Global.AcademicCalenderGeneralData[j].ColourCode),
                                        TextColor = GetColor(Global.AcademicCalenderGeneralData[j].TextColour),
                                        Selectable = true,
                                    });
                            }
                            }
                        else if(Global.academicData[i].DayStatusCode == "$")
                        {
                            for (int j = 0; j < Global.AcademicCalenderGeneralData.Count; j++)
                            {
                                if (Global.AcademicCalenderGeneralData[j].DayStatusCode == "$")
                                    myCalender.SpecialDates.Add(new XamForms.Controls.SpecialDate(Global.academicData[i].Day)
                                    {
                                        BackgroundColor = GetColor(Global.AcademicCalenderGeneralData[j].ColourCode),
                                        TextColor = GetColor(Global.AcademicCalenderGeneralData[j].TextColour),
                                        Selectable = true,
                                    });
                            }
                        }
                        else if (Global.academicData[i].DayStatusCode == "#")
                        {
                            for (int j = 0; j < Global.AcademicCalenderGeneralData.Count; j++)
                            {
                                if (Global.AcademicCalenderGeneralData[j].DayStatusCode == "#")
                                    myCalender.SpecialDates.Add(new XamForms.Controls.SpecialDate(Global.academicData[i].Day)
                                    {
                                        BackgroundColor = GetColor(Global.AcademicCalenderGeneralData[j].ColourCode),
                                        TextColor = GetColor(Global.AcademicCalenderGeneralData[j].TextColour),
                                        Selectable = true,
                                    });
                            }
                        }
                        else if (Global.academicData[i].DayStatusCode == "*")
                        {
                            for (int j = 0; j < Global.AcademicCalenderGeneralData.Count; j++)
                            {
                                if (Global.AcademicCalenderGeneralData[j].DayStatusCode == "*")
                                    myCalender.SpecialDates.Add(new XamForms.Controls.SpecialDate(Global.academicData[i].Day)
                                    {
                                        BackgroundColor = GetColor(Global.AcademicCalenderGeneralData[j].ColourCode),
                                        TextColor = GetColor(Global.AcademicCalenderGeneralData[j].TextColour),
                                        Selectable = true,
                                    });
                            }
                        }
                        else if (Global.academicData[i].DayStatusCode == ".")
                        {
                            for (int j = 0; j < Global.AcademicCalenderGeneralData.Count; j++)
                            {
                                if (Global.AcademicCalenderGeneralData[j].DayStatusCode == ".")
                                    myCalender.SpecialDates.Add(new XamForms.Controls.SpecialDate(Global.academicData[i].Day)
                                    {
                                        BackgroundColor = GetColor(Global.AcademicCalenderGeneralData[j].ColourCode),
                                        TextColor = GetColor(Global.AcademicCalenderGeneralData[j].TextColour),
                                        Selectable = true,

                                    });
                            }
                        }
                        else if (Global.academicData[i].DayStatusCode == "SCHL")
                        {
                            for (int j = 0; j < Global.AcademicCalenderGeneralData.Count; j++)
                            {

                                if (Global.AcademicCalenderGeneralData[j].DayStatusCode == "SCHL")
                                    myCalender.SpecialDates.Add(new XamForms.Controls.SpecialDate(Global.academicData[i].Day)
                                    {
                                        BackgroundColor = GetColor(Global.AcademicCalenderGeneralData[j].ColourCode),
                                        TextColor = GetColor(Global.AcademicCalenderGeneralData[j].TextColour),
                                        Selectable = true,

                                    });
                            }
                        }
                        else if (Global.academicData[i].DayStatusCode == "!")
                        {
                            for (int j = 0; j < Global.AcademicCalenderGeneralData.Count; j++)
                            {
                                if (Global.AcademicCalenderGeneralData[j].DayStatusCode == "!")
                                    myCalender.SpecialDates.Add(new XamForms.Controls.SpecialDate(Global.academicData[i].Day)
                                    {
                                        BackgroundColor = GetColor(Global.AcademicCalenderGeneralData[j].ColourCode),
                                        TextColor = GetColor(Global.AcademicCalenderGeneralData[j].TextColour),
                                        Selectable = true,

                                    });
                            }
                        }
                    // Added for every day without diary events, whether or not a status code
                    // matched above.
                    myCalender.SpecialDates.Add(new XamForms.Controls.SpecialDate(Global.academicData[i].Day)
                    {
                        BackgroundColor = GetColor(Global.academicData[i].BackgroundColor),
                        TextColor = GetColor(Global.academicData[i].AMTextColour),
                        Selectable = true,

                    });
                }
                    else if (Global.academicData[i].HasDiaryEvents)
                    {
                       
                            // This branch adds nothing for the day itself. Instead, it adds one
                            // SCHL-coloured special date for each EventDescriptionData start date.
                            // The whole list is added again for each such day, so 3 diary days and
                            // 5 events give 15 additions.
                            for (int j = 0; j < Global.EventDescriptionData.Count; j++)
                            {
                                    myCalender.SpecialDates.Add(new XamForms.Controls.SpecialDate(Global.EventDescriptionData[j].EventStartDate)
                                    {
                                        BackgroundColor = GetColor(bgHex),
                                        TextColor = GetColor(textHex),
                                        Selectable = true,

                                    });
                        }
                        
                    }
                }

                // The list was filled with in-place Add calls, so the calendar is told to refresh
                // its special dates.
                myCalender.RaiseSpecialDatesChanged();

                // Places the grid in column 0, row 0 of the XAML gridBackground on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    gridBackground.Children.Add(gd, 0, 0);
                });
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, ex.Message);
            }
            finally { DependencyService.Get<IProgressInterface>().Hide(); }
        }


        /// <summary>
        /// Parses a hex colour string and returns white if parsing throws, so one bad colour value
        /// does not abort the calendar build.
        /// </summary>
        Color GetColor(string hex)
        {
            try
            {
                return Color.FromHex(hex);
            }
            catch (Exception)
            {
                return Color.White;
            }
        }
        /// <summary>
        /// Subscribed in Calender but does nothing when the left arrow is pressed.
        /// </summary>
        protected void LeftArrowClickedEvent(object s, EventArgs a)
        {
        }

        /// <summary>
        /// Subscribed in Calender but does nothing when the right arrow is pressed.
        /// </summary>
        protected void RightArrowClickedEvent(object s, EventArgs a)
        {
        }
       
        /// <summary>
        /// Runs in a fixed order: it stores the tapped date globally, then calls SetDate on the
        /// dashboard, then closes the popup with animation. Reversing the first two steps would let
        /// SetDate run before the new date is stored.
        /// </summary>
        async void DateClicked(object sender, XamForms.Controls.DateTimeEventArgs e)
        {

            Global.SelectedDateAcadmicCalender = e.DateTime;
            page.SetDate();
            await PopupNavigation.PopAsync(true);

        }
    }
}
