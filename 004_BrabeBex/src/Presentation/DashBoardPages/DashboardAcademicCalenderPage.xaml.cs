/*
 * Shows the academic-calendar entry for one selected date: a formatted date button, a status
 * description and colour, and a list of that day's diary events. On first appearance the page
 * resets to today and calls SetDate, which formats the date, then checks connectivity before
 * applying the configured title and loading data in BindEventData. BindEventData fetches the
 * calendar into Global.academicData and binds the first entry whose day matches
 * Global.SelectedDateAcadmicCalender. A popup calendar page is opened from a button and receives
 * this page as an argument, and IsCalenderOpen keeps a second popup from being pushed while one is
 * showing.
 */
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using BrabeBex.DataAccess;
using BrabeBex.Models;
using BrabeBex.Presentation.Calenders;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardAcademicCalenderPage : ContentPage
    {
        public bool isEventFind;

        /// <summary>
        /// Static, so it is shared by every instance; each constructor sets it back to true, and
        /// OnAppearing clears it after the first reset.
        /// </summary>
        public static bool shouldDisplayPage=true;
        /// <summary>
        /// Set when the popup is pushed and cleared by the popup's Disappearing handler.
        /// </summary>
        public bool IsCalenderOpen { get; set; }
        bool isCalenderButtonEnabled=true;

        public DashboardAcademicCalenderPage()
        {
            InitializeComponent();
            Title = Global.GetDynamicDashboardPageTitle ("AcademicCalendar");
            shouldDisplayPage = true;
            listView.ItemSelected += Handle_ItemSelected;
        }


        private System.Collections.ObjectModel.ObservableCollection<AcademicCalenderEventdescriptionModel> eventDescriptionCollection = new System.Collections.ObjectModel.ObservableCollection<AcademicCalenderEventdescriptionModel>();
        protected override void OnAppearing()
        {

			// Only the first appearance after this flag is set runs the reset; later appearances
			// skip everything, including base.OnAppearing.
			if (shouldDisplayPage)
			{
                base.OnAppearing();
                shouldDisplayPage = false;
				// This clears the collection currently held, but BindEventData assigns a fresh
				// collection on each load.
				eventDescriptionCollection.Clear();
                lblStatusDescription.Text = "";
                btnCustom.BackgroundColor = Color.Transparent;
                lblEmpty.IsVisible = false;
                Global.SelectedDate = DateTime.Today;
                Global.SelectedDateAcadmicCalender = DateTime.Today;
                SetDate();
                lblFirstLine.IsVisible = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            isCalenderButtonEnabled = true;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page is not popped by it.
            return true;
        }
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection removes the row highlight and lets the same row raise
            // ItemSelected again.
            listView.SelectedItem = null;
        }
       

        private async void CalenderButtonClickedAsync(object sender, EventArgs e)
        {
            if (isCalenderButtonEnabled)
            {
                // A second tap while the popup is open does nothing.
                if (IsCalenderOpen == true) { return; }

                try{
                // The progress indicator is shown here and is not hidden in this method.
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                    CalenderForAcademicCalenderPage CalenderPopUpPage = new CalenderForAcademicCalenderPage(this);
                // Subscribing before the push guarantees IsCalenderOpen is reset however the popup
                // is closed.
                CalenderPopUpPage.Disappearing += CalenderPopUpPage_DisappearingAsync;
                IsCalenderOpen = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopupNavigation.PushAsync(CalenderPopUpPage, true);
                });
                }catch(Exception){ }
            }
        }

        void CalenderPopUpPage_DisappearingAsync(object sender, EventArgs e)
        {
            IsCalenderOpen = false;
        }

        public void SetDate()
        {

            // The two dates are compared as formatted strings, so "Today" appears only when the
            // selected date is the current day.
            if (Global.SelectedDateAcadmicCalender.Date.ToString() != DateTime.Today.Date.ToString())
            {
                dayLabel.Text = "";
            }
            else
            {
                dayLabel.Text = "Today";
            }
            SetDateAsync();
            // Start runs after the button text is set, so the date shows even when the connection
            // check fails.
            Start();
        }

        async void Start()
        {
            if (DataAccess.DataAccess.CheckConnection())
            {
                ConfigurationCall();
                BindEventData();
            }
            else
            {
                await DisplayAlert("", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
            }
        }

        public void ConfigurationCall()
        {
            // This replaces the title set in the constructor once a connection is confirmed.
            Title = Global.ConfigurationData.AcademicCalenderTitle;
        }

        void SetDateAsync()
        {
            string daySuffix = Global.SelectedDateAcadmicCalender.Day.ToString();
            // Days 11, 12 and 13 fall through to "th", so 12 becomes "12th", while 22 becomes
            // "22nd".
            switch (Global.SelectedDateAcadmicCalender.Day)
            {
                case 1:                 
                case 21:
                case 31:
                    daySuffix += "st";
                    break;
                case 2:                
                case 22:
                    daySuffix += "nd";
                    break;
                case 3:
                case 23:
                    daySuffix += "rd";
                    break;
                default:
                    daySuffix += "th";
                    break;
            }
            // The month name comes from the current culture, so day 22 in June gives "22nd June"
            // plus the four-digit year in an English culture.
            btnDate.Text = daySuffix  + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Global.SelectedDateAcadmicCalender.Month) + " " + Global.SelectedDateAcadmicCalender.ToString("yyyy");
        }

        public async void BindEventData()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // Connectivity is checked again here because BindEventData is public and can be
                // called without going through Start.
                if (DataAccess.DataAccess.CheckConnection())
                {
                    string token = await DataAccess.DataAccess.GetToken(false);
                        if (!string.IsNullOrEmpty(token))
                        {

                        await SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST,
                                           Constant.ACADEMIC_CALENDER_MESSAGE, token, null, null);

                        DataAccess.AcademicCalenderDataAccess cal = new DataAccess.AcademicCalenderDataAccess();
                        // When this returns false, the description, colour and list keep whatever
                        // they showed before.
                        bool isAcademicCalendar = await cal.GetAcademicCalenderData();
						

						eventDescriptionCollection = new System.Collections.ObjectModel.ObservableCollection<AcademicCalenderEventdescriptionModel>();
						if (isAcademicCalendar)
						{
							bool found =false;
							for (int i = 0; i < Global.academicData.Count; i++)
							{

								// The scan stops at the first entry whose date matches; later
								// entries for the same day are ignored.
								if (Global.academicData[i].Day.Date == Global.SelectedDateAcadmicCalender.Date)
								{
                                  found = true;
									lblStatusDescription.Text = Global.academicData[i].DayStatusDescription;
									// BackgroundColor must be a hex string that Color.FromHex
									// accepts; a failure is caught below and only logged.
									btnCustom.BackgroundColor = Color.FromHex(Global.academicData[i].BackgroundColor);

									if (Global.academicData[i].HasDiaryEvents)
									{

										for (int j = 0; j < Global.academicData[i].eventdescriptionList.Count; j++)
										{
											eventDescriptionCollection.Add(Global.academicData[i].eventdescriptionList[j]);
										}
                                        lblFirstLine.IsVisible = true;

                                    }
									else
									{
										lblFirstLine.IsVisible = false;
									}
                                    break;
								}
							}
							if (found)
							{
							if (eventDescriptionCollection.Count >= 1)
							{
								// The last event's ShouldDisplayLine is cleared so no separator
								// follows the final row.
								eventDescriptionCollection[eventDescriptionCollection.Count - 1].ShouldDisplayLine = false;
							}
								// A matching day with no diary events still shows the list, now
								// empty, rather than the empty label.
								listView.ItemsSource = eventDescriptionCollection;
                                listView.IsVisible = true;
                                lblEmpty.IsVisible = false;
                            }  else
                                {
                                // The empty label appears only when no entry matches the selected
                                // date.
                                listView.IsVisible = false;
                                    lblEmpty.IsVisible = true;
                                        }

                            }
                        }
                    else
                        {
                        DependencyService.Get<IProgressInterface>().Hide();
                        await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                    }
                }
                else
                {
                    DependencyService.Get<IProgressInterface>().Hide();
                    await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
            finally
            {
                // Hide is called again here after the early Hide calls in the failure branches,
                // and it also runs after an exception is logged.
                DependencyService.Get<IProgressInterface>().Hide();
			}
        }
    }
}
