/*
 * Fetches a student's on-report records once, when the view is built, then shows the first live
 * record in a summary grid and the past records in a list. The shared _OnReportData field is
 * filled by LoadData and read by both tap handlers. Each tap handler gathers every record with the
 * tapped student ID, newest date first, and pushes a detail page with that list.
 */
using BrabeBex.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DashboardOnReportContentView : ContentView
	{
		/// <summary>
		/// Replaced by the fetched collection; the tap handlers read whatever it holds when they
		/// run.
		/// </summary>
		ObservableCollection<OnReportModel> _OnReportData = new ObservableCollection<OnReportModel>();
		public DashboardOnReportContentView()
		{
			InitializeComponent();
			// LoadData is async void, so the constructor returns before the labels and list are
			// filled.
			LoadData();
		}

		private async void LoadData()
		{
			try
			{
				DependencyService.Get<IProgressInterface>().Show("Loading...");
				var dataAccess = new DataAccess.StudentReportDataAccess();
				_OnReportData = await dataAccess.GetOnReportData();
				if (_OnReportData != null)
				{
					int liveReportCount = _OnReportData.Where(x => x.IsLive == 1).Count();
					int previousReportCount = _OnReportData.Where(x => x.IsLive == 0).Count();

					if (liveReportCount > 0)
					{
						var liveReportData = _OnReportData.Where(z => z.IsLive == 1).FirstOrDefault();
						lblReportText.Text = liveReportData.ReportTextString;
						lblReportDate.Text = liveReportData.ReportDateString;
						lblReason.Text = "Reason: " + liveReportData.Reason;
						lblOnReportStudentID.Text = liveReportData.OnReportStudentID.ToString();
						gridLiveReports.IsVisible = true;
					}
					if (previousReportCount > 0)
					{
						// Keeps only the first record per student ID, and then drops it if that
						// record is live. Example: records for ID 7 ordered [live, past] leave no
						// list row for ID 7.
						var groupList = _OnReportData.GroupBy(x => x.OnReportStudentID).Select(y => y.First()).Where(z => z.IsLive == 0);
						if (groupList.Count() > 4 && Device.RuntimePlatform == "iOS")
						{
							// Only on iOS, and only with five or more rows.
							groupList.Last().ShouldShowBlankLabel = true;
						}
						listviewOnReport.ItemsSource = groupList;
						// One list row per past report.
						listviewOnReport.HeightRequest = (groupList.Count() * 90) + 10;

						gridPreviousReports.IsVisible = true;
						listviewOnReport.IsVisible = true;
					}
				}
				else
				{
					// Only a null result shows this label; an empty collection leaves everything
					// hidden.
					lblEmpty.IsVisible = true;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			finally
			{
				DependencyService.Get<IProgressInterface>().Hide();
			}
		}

		private async void ListviewOnReport_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			try
			{
				// Blocks repeat taps until the finally block re-enables the list.
				listviewOnReport.IsEnabled = false;
				var selectedItem = e.Item as OnReportModel;
				ObservableCollection<OnReportModel> promotedList = new ObservableCollection<OnReportModel>();
				foreach (var item in _OnReportData.OrderByDescending(x => x.Date))
				{
					if (item.OnReportStudentID == selectedItem.OnReportStudentID)
					{
						promotedList.Add(item);
					}
				}
				await Navigation.PushAsync(new DashboardOnReportDetailPage(promotedList));
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			finally
			{
				listviewOnReport.IsEnabled = true;
			}
		}

		private async void GridLiveReport_ItemTapped(object sender, EventArgs e)
		{
			try
			{
				ObservableCollection<OnReportModel> promotedList = new ObservableCollection<OnReportModel>();
				foreach (var item in _OnReportData.OrderByDescending(x => x.Date))
				{
					// The label holds the live record's ID, written by LoadData.
					if (item.OnReportStudentID.ToString() == lblOnReportStudentID.Text)
					{
						promotedList.Add(item);
					}
				}
				await Navigation.PushAsync(new DashboardOnReportDetailPage(promotedList));
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			finally
			{
				listviewOnReport.IsEnabled = true;
			}
		}
	}
}
