/*
 * Builds a small pie chart with a colour legend, for either attendance percentages or behaviour
 * counts, choosing which one at construction. Each value is cut to an int for its slice, but any
 * fraction strictly between 0 and 1 becomes 1 so that it still gets a slice. Colours and label
 * text come from Global.ConfigurationData. Any exception during setup is sent to App Center
 * Crashes along with a snapshot of the configuration it read. If building that report also throws,
 * a second report carries both exception messages.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PieChartView : ContentView
    {
        /// <summary>
        /// Only behaviour == 0 draws the attendance chart. Any other value draws the behaviour
        /// chart, reusing present as positive, unauthorised as negative and nottaken as neutral,
        /// and authorised and late are then ignored.
        /// </summary>
        public PieChartView(double present = 0, double authorised = 0, double unauthorised = 0, double nottaken = 0, double late = 0, int behaviour = 0)
        {
            // This must run before either setup method, because both write to elements named in
            // the XAML.
            InitializeComponent();
            if (behaviour == 0)
                SetUpPieChart(present, authorised, unauthorised, nottaken, late);
            else
                SetUpBHVPieChart(present, unauthorised, nottaken);
        }

        /// <summary>
        /// The method is public and can be called again. Each call builds a fresh chart and
        /// replaces the previous one in contentViewForPieChart.
        /// </summary>
        public void SetUpPieChart(double present = 0, double authorised = 0, double unauthorised = 0, double nottaken = 0, double late = 0)
        {
	        try
	        {
		        #region Error Checking
		        // The cast truncates toward zero, so 12.7 gives 12 and 0.4 gives 0, and the check
		        // below lifts 0.4 to 1. Exactly 0 and negatives such as -0.5 stay at 0.
		        int fPresent = (int) present;
		        if (present < 1 && present > 0)
			        fPresent = 1;

		        int fAuthorised = (int) authorised;
		        if (authorised < 1 && authorised > 0)
			        fAuthorised = 1;

		        int fUnAuthorised = (int) unauthorised;
		        if (unauthorised < 1 && unauthorised > 0)
			        fUnAuthorised = 1;

		        int fNotTaken = (int) nottaken;
		        if (nottaken < 1 && nottaken > 0)
			        fNotTaken = 1;

		        // Late follows the same floor-to-1 rule even when its slice is left out below.
		        int fLate = (int) late;

		        if (late < 1 && late > 0)
			        fLate = 1;

		        #endregion

		        // The size is fixed at 140 by 140.
		        SfChart _chart = new SfChart();
		        _chart.HorizontalOptions = LayoutOptions.CenterAndExpand;
		        _chart.VerticalOptions = LayoutOptions.CenterAndExpand;
		        _chart.HeightRequest = 140;
		        _chart.WidthRequest = 140;

		        PieSeries series = new PieSeries();
		        // The custom palette below is paired with these points by position, so this order
		        // (present, authorised, unauthorised, not taken, late) must match the order in
		        // which brushes are added.
		        var data = new List<ChartDataPoint>()
		        {
			        new ChartDataPoint("", fPresent),
			        new ChartDataPoint("", fAuthorised),
			        new ChartDataPoint("", fUnAuthorised),
			        new ChartDataPoint("", fNotTaken)
		        };

		        // IncludeLateIntoPresentFigure also decides whether the late brush, legend colour
		        // and label are set, and all four checks must stay in step. If only the data point
		        // were added, the late slice would have no brush of its own.
		        if (!Global.ConfigurationData.IncludeLateIntoPresentFigure)
			        data.Add(new ChartDataPoint("", fLate));

		        series.ItemsSource = data;

		        ChartColorModel chartColorModel = new ChartColorModel();
		        chartColorModel.Palette = ChartColorPalette.Custom;
		        // Index 1 of each configuration array holds the colour and index 0 holds the label
		        // text. Here the colour is passed as stored, while the legend boxes below prefix
		        // "#".
		        chartColorModel.CustomBrushes.Add(Color.FromHex(Global.ConfigurationData.MCASAttendanceModulePresentAttendance[1]));
		        chartColorModel.CustomBrushes.Add(Color.FromHex(Global.ConfigurationData.MCASAttendanceModuleAuthorisedAbsentAttendance[1]));
		        chartColorModel.CustomBrushes.Add(Color.FromHex(Global.ConfigurationData.MCASAttendanceModuleUnauthorisedAbsentAttendance[1]));
		        chartColorModel.CustomBrushes.Add(Color.FromHex(Global.ConfigurationData.MCASAttendanceModuleNotTakenAttendance[1]));

		        if (!Global.ConfigurationData.IncludeLateIntoPresentFigure)
			        chartColorModel.CustomBrushes.Add(Color.FromHex(Global.ConfigurationData.MCASAttendanceModuleLateAttendance[1]));

		        series.ColorModel = chartColorModel;

		        _chart.Series.Add(series);

		        // This replaces whatever the placeholder view held before.
		        contentViewForPieChart.Content = _chart;

		        boxViewPresent.BackgroundColor = Color.FromHex("#" + Global.ConfigurationData.MCASAttendanceModulePresentAttendance[1]);
		        boxViewAuthorized.BackgroundColor = Color.FromHex("#" + Global.ConfigurationData.MCASAttendanceModuleAuthorisedAbsentAttendance[1]);
		        boxViewUnAuthorized.BackgroundColor = Color.FromHex("#" + Global.ConfigurationData.MCASAttendanceModuleUnauthorisedAbsentAttendance[1]);
		        boxViewNotTaken.BackgroundColor = Color.FromHex("#" + Global.ConfigurationData.MCASAttendanceModuleNotTakenAttendance[1]);
		        if (!Global.ConfigurationData.IncludeLateIntoPresentFigure)
			        boxViewLate.BackgroundColor = Color.FromHex("#" + Global.ConfigurationData.MCASAttendanceModuleLateAttendance[1]);

		        // The labels show the original doubles, not the floored slice values, so 0.4 shows
		        // as "0.40" while its slice is drawn as 1. The format follows the current culture,
		        // so the decimal separator may be a comma.
		        string p1 = present.ToString("0.00");
		        string p2 = authorised.ToString("0.00");
		        string p3 = unauthorised.ToString("0.00");
		        string p4 = nottaken.ToString("0.00");
		        string p5 = late.ToString("0.00");

		        // With a value of 87.5, this gives the label text from index 0, a space, then
		        // "87.50%".
		        lblPresent.Text = Global.ConfigurationData.MCASAttendanceModulePresentAttendance[0] + " " + p1 + "%";
		        lblAuthorised.Text = Global.ConfigurationData.MCASAttendanceModuleAuthorisedAbsentAttendance[0] + " " + p2 + "%";
		        lblUnauthorised.Text = Global.ConfigurationData.MCASAttendanceModuleUnauthorisedAbsentAttendance[0] + " " + p3 + "%";
		        lblNottaken.Text = Global.ConfigurationData.MCASAttendanceModuleNotTakenAttendance[0] + " " + p4 + "%";
		        // When late is folded into present, lblLate is not touched and keeps the text it
		        // already had.
		        if (!Global.ConfigurationData.IncludeLateIntoPresentFigure)
			        lblLate.Text = Global.ConfigurationData.MCASAttendanceModuleLateAttendance[0] + " " + p5 + "%";

		        // The grid is shown only as the last step, so an exception anywhere above leaves
		        // its visibility unchanged.
		        gridAttendance.IsVisible = true;
	        }
	        catch (Exception e)
	        {
		        // Building the report reads the configuration again, and that can itself throw,
		        // hence this inner try.
		        try
		        {
			        var customProperties = new Dictionary<string, string>();
			        customProperties["PieChartType"] = "Attendance";
			        // A null configuration is recorded as a property instead of being
			        // dereferenced.
			        if (Global.ConfigurationData != null)
			        {
				        customProperties["IncludeLateIntoPresentFigure"] = Global.ConfigurationData.IncludeLateIntoPresentFigure.ToString();
				        // The length check guards the reads of index 0 and index 1. An array that
				        // is null or too short is left out of the report.
				        if (Global.ConfigurationData.MCASAttendanceModulePresentAttendance != null && Global.ConfigurationData.MCASAttendanceModulePresentAttendance.Length >= 2)
				        {
					        customProperties["MCASAttendanceModulePresentAttendance-0"] = Global.ConfigurationData.MCASAttendanceModulePresentAttendance[0];
					        customProperties["MCASAttendanceModulePresentAttendance-1"] = Global.ConfigurationData.MCASAttendanceModulePresentAttendance[1];
				        }
				        if (Global.ConfigurationData.MCASAttendanceModuleAuthorisedAbsentAttendance != null && Global.ConfigurationData.MCASAttendanceModuleAuthorisedAbsentAttendance.Length >= 2)
				        {
					        customProperties["MCASAttendanceModuleAuthorisedAbsentAttendance-0"] = Global.ConfigurationData.MCASAttendanceModuleAuthorisedAbsentAttendance[0];
					        customProperties["MCASAttendanceModuleAuthorisedAbsentAttendance-1"] = Global.ConfigurationData.MCASAttendanceModuleAuthorisedAbsentAttendance[1];
				        }
				        if (Global.ConfigurationData.MCASAttendanceModuleUnauthorisedAbsentAttendance != null && Global.ConfigurationData.MCASAttendanceModuleUnauthorisedAbsentAttendance.Length >= 2)
				        {
					        customProperties["MCASAttendanceModuleUnauthorisedAbsentAttendance-0"] = Global.ConfigurationData.MCASAttendanceModuleUnauthorisedAbsentAttendance[0];
					        customProperties["MCASAttendanceModuleUnauthorisedAbsentAttendance-1"] = Global.ConfigurationData.MCASAttendanceModuleUnauthorisedAbsentAttendance[1];
				        }
				        if (Global.ConfigurationData.MCASAttendanceModuleNotTakenAttendance != null && Global.ConfigurationData.MCASAttendanceModuleNotTakenAttendance.Length >= 2)
				        {
					        customProperties["MCASAttendanceModuleNotTakenAttendance-0"] = Global.ConfigurationData.MCASAttendanceModuleNotTakenAttendance[0];
					        customProperties["MCASAttendanceModuleNotTakenAttendance-1"] = Global.ConfigurationData.MCASAttendanceModuleNotTakenAttendance[1];
				        }
				        if (Global.ConfigurationData.MCASAttendanceModuleLateAttendance != null && Global.ConfigurationData.MCASAttendanceModuleLateAttendance.Length >= 2)
				        {
					        customProperties["MCASAttendanceModuleLateAttendance-0"] = Global.ConfigurationData.MCASAttendanceModuleLateAttendance[0];
					        customProperties["MCASAttendanceModuleLateAttendance-1"] = Global.ConfigurationData.MCASAttendanceModuleLateAttendance[1];
				        }
			        }
			        else
			        {
				        customProperties["Global.ConfigurationData"] = "Null";
			        }
			        // The original exception is reported together with the configuration values
			        // captured above.
			        Crashes.TrackError(e, customProperties);
		        }
		        catch (Exception exc)
		        {
			        // The logging failure is reported on its own first. A synthetic exception then
			        // carries both messages, so the original error is not lost.
			        Crashes.TrackError(exc);
			        var properties = new Dictionary<string, string>
			        {
				        {"PieChartType", "Attendance"},
				        {"OriginalExceptionMessage", e.Message},
				        {"LogExceptionMessage", exc.Message}
			        };
			        var exception = new Exception("Log Operation Failed");
			        Crashes.TrackError(exception, properties);
		        }
	        }
	        
        }

		/// <summary>
		/// This follows the same flow as the attendance chart, but with three fixed slices and no
		/// late toggle. Colours and texts here are single configuration strings, not two-element
		/// arrays.
		/// </summary>
		public void SetUpBHVPieChart(double positive = 0, double negative = 0, double neutral = 0)
        {
	        try
	        {
		        #region Error Checking
		        // The same floor rule applies: a fraction such as 0.3 becomes 1 and 5.9 becomes 5.
		        int fPositive = (int)positive;
		        if (positive < 1 && positive > 0)
			        fPositive = 1;
                
		        int fNegative = (int)negative;
		        if (negative < 1 && negative > 0)
			        fNegative = 1;
                
		        int fNeutral = (int)neutral;
		        if (neutral < 1 && neutral > 0)
			        fNeutral = 1;
		        #endregion

		        SfChart _chart = new SfChart();
		        _chart.HorizontalOptions = LayoutOptions.CenterAndExpand;
		        _chart.VerticalOptions = LayoutOptions.CenterAndExpand;
		        _chart.HeightRequest = 140;
		        _chart.WidthRequest = 140;

		        PieSeries series = new PieSeries();
		        // This order (positive, negative, neutral) must match the three brushes added
		        // below, since they are paired by position.
		        var data = new List<ChartDataPoint>()
		        {
			        new ChartDataPoint("", fPositive),
			        new ChartDataPoint("", fNegative),
			        new ChartDataPoint("", fNeutral)
		        };

		        series.ItemsSource = data;

		        ChartColorModel chartColorModel = new ChartColorModel();
		        chartColorModel.Palette = ChartColorPalette.Custom;
		        // The colour strings are passed as stored. Unlike the attendance legend, no "#" is
		        // added anywhere in this method.
		        chartColorModel.CustomBrushes.Add(Color.FromHex(Global.ConfigurationData.MCASBehaviourModuleEventTypesPositiveColor));
		        chartColorModel.CustomBrushes.Add(Color.FromHex(Global.ConfigurationData.MCASBehaviourModuleEventTypesNegativeColor));
		        chartColorModel.CustomBrushes.Add(Color.FromHex(Global.ConfigurationData.MCASBehaviourModuleEventTypesNaturalColor));

		        series.ColorModel = chartColorModel;

		        _chart.Series.Add(series);

		        contentViewForPieChartBHV.Content = _chart;

		        boxViewPositive.BackgroundColor = Color.FromHex(Global.ConfigurationData.MCASBehaviourModuleEventTypesPositiveColor);
		        boxViewNegative.BackgroundColor = Color.FromHex(Global.ConfigurationData.MCASBehaviourModuleEventTypesNegativeColor);
		        boxViewNeutral.BackgroundColor = Color.FromHex(Global.ConfigurationData.MCASBehaviourModuleEventTypesNaturalColor);

		        // With no format string, a whole count such as 3.0 prints as "3" and fractions
		        // print at full precision, using the current culture.
		        string p1 = positive.ToString();
		        string p2 = negative.ToString();
		        string p3 = neutral.ToString();

		        lblPositive.Text = Global.ConfigurationData.MCASBehaviourModuleEventTypesPositiveText + " " + p1;
		        lblNegative.Text = Global.ConfigurationData.MCASBehaviourModuleEventTypesNegativeText + " " + p2;
		        lblNeutral.Text = Global.ConfigurationData.MCASBehaviourModuleEventTypesNaturalText + " " + p3;

		        // As with the attendance chart, the grid is shown only once every earlier step has
		        // succeeded.
		        gridBehaviour.IsVisible = true;
	        }
	        catch (Exception e)
	        {
		        try
		        {
			        var customProperties = new Dictionary<string, string>();
			        customProperties["PieChartType"] = "Behaviour";
			        if (Global.ConfigurationData != null)
			        {
				        // The "Null" fallback keeps null values out of the property dictionary.
				        // Both colours and texts are captured, since any of them may have caused
				        // the failure.
				        customProperties["MCASBehaviourModuleEventTypesPositiveColor"] = Global.ConfigurationData.MCASBehaviourModuleEventTypesPositiveColor ?? "Null";
				        customProperties["MCASBehaviourModuleEventTypesNegativeColor"] = Global.ConfigurationData.MCASBehaviourModuleEventTypesNegativeColor ?? "Null";
				        customProperties["MCASBehaviourModuleEventTypesNaturalColor"] = Global.ConfigurationData.MCASBehaviourModuleEventTypesNaturalColor ?? "Null";
				        customProperties["MCASBehaviourModuleEventTypesPositiveText"] = Global.ConfigurationData.MCASBehaviourModuleEventTypesPositiveText ?? "Null";
				        customProperties["MCASBehaviourModuleEventTypesNegativeText"] = Global.ConfigurationData.MCASBehaviourModuleEventTypesNegativeText ?? "Null";
				        customProperties["MCASBehaviourModuleEventTypesNaturalText"] = Global.ConfigurationData.MCASBehaviourModuleEventTypesNaturalText ?? "Null";
			        }
			        else
			        {
				        customProperties["Global.ConfigurationData"] = "Null";
			        }
			        Crashes.TrackError(e, customProperties);
		        }
		        catch (Exception exc)
		        {
			        // This mirrors the attendance fallback: the logging exception is reported,
			        // then a synthetic exception carries both messages.
			        Crashes.TrackError(exc);
			        var properties = new Dictionary<string, string>
			        {
				        {"PieChartType", "Behaviour"},
				        {"OriginalExceptionMessage", e.Message},
				        {"LogExceptionMessage", exc.Message}
			        };
			        var exception = new Exception("Log Operation Failed");
			        Crashes.TrackError(exception, properties);
		        }
	        }
	        
        }
    }
}
