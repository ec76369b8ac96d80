/*
 * Shows a popup with the calendar events for one chosen date. The constructor stores the caller's
 * calendar entries and the date. On the first appearance, EventData picks the entries that have
 * diary events on that day and puts their event texts, as HTML, into a web view. It also styles a
 * status label from the first matching entry. A static flag keeps the loading from running again
 * when the page reappears.
 */
using BrabeBex.Models;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardAcadmicCalenderEventPopUpView : Rg.Plugins.Popup.Pages.PopupPage
    {
		
		ObservableCollection<WholeAcademicYearCalendeModel> academicCalenderEventdescription = new ObservableCollection<WholeAcademicYearCalendeModel>();
		ObservableCollection<WholeAcademicYearCalendeModel> finalAcademicCalenderEventdescription = new ObservableCollection<WholeAcademicYearCalendeModel>();
		ObservableCollection<AcademicCalenderEventdescriptionModel> eventDescriptionData = new ObservableCollection<AcademicCalenderEventdescriptionModel>();
		string content = "<div>&nbsp</div>";
		/// <summary>
		/// Static, so every instance shares it. Each constructor sets it to true, and the first
		/// OnAppearing sets it to false, so later appearances skip both base.OnAppearing and the
		/// reload.
		/// </summary>
		public static bool shouldDispayPage = true;
		private DateTime date;
		
		

        public DashboardAcadmicCalenderEventPopUpView()
        {
            
			InitializeComponent();
			shouldDispayPage = true;
        }

		public DashboardAcadmicCalenderEventPopUpView(ObservableCollection<WholeAcademicYearCalendeModel> model, DateTime dt)
		{
			InitializeComponent();
			shouldDispayPage = true;
			academicCalenderEventdescription = model;
			date = dt;
		}
		protected override async void OnAppearing()
		{
			if (shouldDispayPage)
			{
				shouldDispayPage = false;
				base.OnAppearing();

				await EventData();
			}
		}

		/// <summary>
		/// Returning true consumes the hardware back press, so the back button does not close the
		/// popup.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		

public async Task EventData()
		{
			try
			{
				for (int i = 0; i < academicCalenderEventdescription.Count; i++)
				{
					if (academicCalenderEventdescription[i].HasDiaryEvents)
					{
						// Only the day of the month is compared, so an entry dated 5 March matches
						// a chosen date of 5 April.
						if (academicCalenderEventdescription[i].Day.Day.ToString() == date.Day.ToString())
						{
							finalAcademicCalenderEventdescription.Add(academicCalenderEventdescription[i]);

							for (int j = 0; j < academicCalenderEventdescription[i].eventdescriptionList.Count; j++)
							{
								eventDescriptionData.Add(academicCalenderEventdescription[i].eventdescriptionList[j]);
								string item = academicCalenderEventdescription[i].eventdescriptionList[j].EventDisplayText + "<div>&nbsp</div>";
								// The content keeps growing across all matching entries, so each
								// time the web view is set it shows every event gathered so far.
								content = content + item;
							}
							// The label always takes the first matched entry's description and
							// colours, even when more entries match.
							lblDayStatusDef.Text = finalAcademicCalenderEventdescription[0].DayStatusDescription;
							lblDayStatusDef.TextColor = Color.FromHex(finalAcademicCalenderEventdescription[0].AMTextColour);
							lblDayStatusDef.BackgroundColor = Color.FromHex(finalAcademicCalenderEventdescription[0].BackgroundColor);

							var client = new System.Net.WebClient();

							var html = @"<html><body> " + content + " </body></html>";

							var htmlSource = new HtmlWebViewSource();
							htmlSource.Html = html;
							webViewDisplayEvent.Source = htmlSource;
						}
					}
				}
			}
			catch (Exception ex)
			{

			}
		}
		
		
		
		
	}
}
