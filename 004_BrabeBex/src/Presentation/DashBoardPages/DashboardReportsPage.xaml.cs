/*
 * Lists student reports and opens a tapped report as a document. OnAppearing checks a static flag,
 * clears it and calls AssignReportsListing, which checks connectivity and then hands off to
 * AddReportAsync. AddReportAsync logs the request, fetches the reports and either binds them to
 * the list or shows the empty label. Tapping an item fetches the report file and tries the
 * platform document opener, falling back to pushing a viewer page. Exceptions in the constructor,
 * loading and tap handling are caught and ignored.
 */
using System;
using System.Collections.ObjectModel;
using BrabeBex.DataAccess;
using BrabeBex.Interfaces;
using BrabeBex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class DashboardReportsPage : ContentPage
    {
        /// <summary>
        /// The constructor sets this true and OnAppearing clears it, so the list loads on the first
        /// appearance of each new page, not when returning from a pushed viewer. Being public and
        /// static, other code can set it to force a reload.
        /// </summary>
        public static bool shouldDisplayPage = true;
        private StudentReportDataAccess _studentReportDA = new StudentReportDataAccess();

        public DashboardReportsPage()
        {
            try
            {
                InitializeComponent();
                Title = Global.GetDynamicDashboardPageTitle("Reports");
                shouldDisplayPage = true;
                // On iOS the app's main page is replaced with Global.bottomBarPage while this page
                // is being built.
                if (Device.RuntimePlatform == "iOS")
                {
                    Application.Current.MainPage = Global.bottomBarPage;
                }
                // Selection is cleared right away in ReportListView_ItemSelected, so a row never
                // stays highlighted.
                reportListView.ItemSelected += ReportListView_ItemSelected;

            }
            catch (Exception)
            {

            }
        }

        protected override async void OnAppearing()
        {
            if (shouldDisplayPage)
            {
                base.OnAppearing();
                shouldDisplayPage = false;
                await AssignReportsListing();
            }
        }

        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The handler is detached while a report opens so repeated taps cannot start a
                // second open. The finally block reattaches it, even on an early return or an
                // exception.
                reportListView.ItemTapped -= Handle_ItemTapped;

                if (e.Item == null)
                {
                    return;
                }

                Global.Permission();
                StudentReportModel reportInfo = e.Item as StudentReportModel;
                string token = await DataAccess.DataAccess.GetToken(false);
                // Without a token nothing opens and the user gets no message.
                if (token != null)
                {
                    string scanFileName = await _studentReportDA.LoadReportDetailsAsync(reportInfo.DMSPath, reportInfo.FormatType,reportInfo.IsEncrypted);

                    // Display name plus the format as extension, e.g. "Term1" and "pdf" give
                    // "Term1.pdf".
                    string filename = reportInfo.PublishedDocumentName + "." + reportInfo.FormatType;

                    try
                    {
                        DependencyService.Get<IDocumentOpener>().OpenDocument(scanFileName, filename);
                    }
                    catch (Exception)
                    {
                        // Used when the platform opener throws, showing the file inside the app
                        // instead.
                        await Navigation.PushAsync(new ViewDocumentContentPage(scanFileName, filename, false));
                    }
                  
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                reportListView.ItemTapped += Handle_ItemTapped;
            }
        }

        async void ReportListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            reportListView.SelectedItem = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button never
            // leaves this page.
            return true;
        }

        #region Assign Report Listing

        // It use to assign list of Report
        private async System.Threading.Tasks.Task AssignReportsListing()
        {
            // The list is shown again first, so an empty state from an earlier load does not
            // stick.
            lblEmpty.IsVisible = false;
            reportListView.IsVisible = true;

            if (DataAccess.DataAccess.CheckConnection())
            {
                await AddReportAsync();
            }
            else
            {
                // Hides any progress indicator still on screen before the offline alert.
                DependencyService.Get<IProgressInterface>().Hide();
                await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
            }
        }


        private async System.Threading.Tasks.Task AddReportAsync()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // Clears old items so stale reports are not shown while loading.
                reportListView.ItemsSource = null;
                string token = await DataAccess.DataAccess.GetToken(false);

                if (!string.IsNullOrEmpty(token))
                {
                    // The logging result is not checked; reports load either way.
                    bool isUserActivitySaved = await SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST, Constant.REPORTS_MESSAGE, token);

                    //Student Report Access
                    ObservableCollection<StudentReportModel> observableCollection = await _studentReportDA.LoadReportListing();

                    // With no reports (or a failed load), the empty label replaces the list and the
                    // method returns before the list source is assigned.
                    if (observableCollection == null || observableCollection.Count == 0)
                    {
                        lblEmpty.IsVisible = true;
                        reportListView.IsVisible = false;
                        return;
                    }
                    reportListView.ItemsSource = observableCollection;
                }
                else
                {
                    // A null or empty token is treated the same as having no reports.
                    lblEmpty.IsVisible = true;
                    reportListView.IsVisible = false;

                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs on every exit path, including the early return for an empty list.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
        #endregion

    }
}
