/*
 * Loads a student's behaviour points once, when the view is built, and fills the XAML controls
 * from them. The constructor starts an async fetch that it does not wait for, with a progress
 * indicator shown meanwhile. On a non-null result, configuration flags choose which year-to-date
 * and all-time totals appear, a pie chart is shown when there are chart points, and one row is
 * added per behaviour action.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrabeBex.Models;
using BrabeBex.DataAccess;

namespace BrabeBex.Presentation.DashBoardPages.Messgaes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DashboardBehaviourPointsPage : ContentView
	{
		/// <summary>
		/// Replaced by the fetched result, which may be null.
		/// </summary>
		StudentBehaviourPoints _behaviourPoints = new StudentBehaviourPoints();

		public DashboardBehaviourPointsPage()
		{
			InitializeComponent();
			// Not awaited, so the constructor returns before the data arrives and the labels fill
			// in later.
			GetBehaviourData();
		}

		private async void GetBehaviourData()
		{
			try
			{
				DependencyService.Get<IProgressInterface>().Show("Loading...");
				_behaviourPoints = await new StudentBehaviourDataAccess().GetBehaviourEventPointsData();
				// A null result leaves the controls as the XAML defines them.
				if (_behaviourPoints != null)
				{
					AssignData();
				}
			}
			catch (Exception ex)
			{
				// Any exception thrown in AssignData also ends up here, because it runs inside
				// this try.
				Console.WriteLine(ex);
			}
			finally
			{
				// Runs in finally, so the indicator is hidden even when the fetch or the
				// assignment throws.
				DependencyService.Get<IProgressInterface>().Hide();
			}
		}

		private void AssignData()
		{
			// Index 0 drives the positive labels and index 1 the negative ones. The list needs at
			// least two entries.
			bool posEventVisibility = Convert.ToBoolean(Global.ConfigurationData.MCASBehaviourModuleVisibleEvents[0]);
			bool negEventVisibility = Convert.ToBoolean(Global.ConfigurationData.MCASBehaviourModuleVisibleEvents[1]);
			stackYTD.IsVisible = Global.ConfigurationData.MCASBehaviourShowTotalPointsYTD;
			stackAllTime.IsVisible = Global.ConfigurationData.MCASBehaviourShowTotalPointsAllTime;

			if (stackYTD.IsVisible)
			{
				// A zero total shows as "N/A": 0 becomes "N/A" and 12 becomes "12".
				lblOverallValueYTD.Text = _behaviourPoints.OverallPointsYTD == 0 ? "N/A" : _behaviourPoints.OverallPointsYTD.ToString();
				lblPositiveYTD.IsVisible = posEventVisibility;
				lblPositiveValueYTD.IsVisible = posEventVisibility;
				lblPositiveValueYTD.Text = _behaviourPoints.PositivePointsYTD == 0 ? "N/A" : _behaviourPoints.PositivePointsYTD.ToString();
				lblNegativeYTD.IsVisible = negEventVisibility;
				lblNegativeValueYTD.IsVisible = negEventVisibility;
				lblNegativeValueYTD.Text = _behaviourPoints.NegativePointsYTD == 0 ? "N/A" : _behaviourPoints.NegativePointsYTD.ToString();
			}
			if (stackAllTime.IsVisible)
			{
				lblOverallValueAllTime.Text = _behaviourPoints.OverallPointsAllTime == 0 ? "N/A" : _behaviourPoints.OverallPointsAllTime.ToString();
				lblPositiveAllTime.IsVisible = posEventVisibility;
				lblPositiveValueAllTime.IsVisible = posEventVisibility;
				lblPositiveValueAllTime.Text = _behaviourPoints.PositivePointsAllTime == 0 ? "N/A" : _behaviourPoints.PositivePointsAllTime.ToString();
				lblNegativeAllTime.IsVisible = negEventVisibility;
				lblNegativeValueAllTime.IsVisible = negEventVisibility;
				lblNegativeValueAllTime.Text = _behaviourPoints.NegativePointsAllTime == 0 ? "N/A" : _behaviourPoints.NegativePointsAllTime.ToString();
			}
			// The chart appears only when the three counts do not add up to zero. For example,
			// 0+0+0 leaves myPresenter as it was.
			if ((_behaviourPoints.PositivePointsPieChart + _behaviourPoints.NegativePointsPieChart + _behaviourPoints.NeutralPointsPieChart) != 0)
			{
				var _pieChart = new PieChartView(_behaviourPoints.PositivePointsPieChart, 0, _behaviourPoints.NegativePointsPieChart, _behaviourPoints.NeutralPointsPieChart, 0, 1);
				myPresenter.Content = _pieChart;
				myPresenter.IsVisible = true;
			}

			// The header's visibility depends only on the configuration string, not on whether any
			// rows follow.
			LabelActionTotals.IsVisible = !string.IsNullOrEmpty(Global.ConfigurationData.MCASBehaviourShowSelectedActionIDs);
			// Rows are appended without clearing StackEvents first.
			foreach (BehaviourAction _action in _behaviourPoints.BehaviourActions)
			{
				StackLayout _stack = new StackLayout() { Orientation = StackOrientation.Horizontal };
				Label _lblName = new Label
				{
					Text = _action.FormattedName,
					TextColor = Color.FromHex("4E4E4E"),
					FontSize = 16,
					VerticalOptions = LayoutOptions.Center
				};
				Label _lblValue = new Label
				{
					Text = _action.Points.ToString(),
					HorizontalOptions = LayoutOptions.EndAndExpand,
					TextColor = Color.Black,
					FontSize = 14,
					FontFamily = "Inter-600",
					MinimumWidthRequest = 120,
					VerticalOptions = LayoutOptions.Center
				};
				_stack.Children.Add(_lblName);
				_stack.Children.Add(_lblValue);
				StackEvents.Children.Add(_stack);
			}
		}
	}
}
