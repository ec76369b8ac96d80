/*
 * Loads the signed-in student's exam results into a list and opens a detail page for a tapped
 * result. The constructor sets the initial title and label state, then starts loading without
 * awaiting it. Start checks connectivity, swaps in the configured title and calls
 * AssignExamResultList. That method shows a progress indicator, gets a token, records the data
 * request, fetches the results and then either binds them or shows the empty label.
 */
using System;
using Xamarin.Forms;
using BrabeBex.Models;
using BrabeBex.DataAccess;
using System.Collections.Generic;

namespace BrabeBex.Presentation.DashBoardPages
{
    public partial class DashboardExamResultsPage : ContentPage
    {

        async void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            try
            {
                // Detaching the handler while the push runs stops repeated taps from opening
                // several detail pages; the finally block reattaches it even if navigation throws.
                listViewStudentExamsResult.ItemTapped -= Handle_ItemTapped;
                var details = e.Item as ExamResultModel;
                var pushPage = new DashboardExamResultsDetailPage(details);
                await Navigation.PushAsync(pushPage);
            }
            catch (Exception ex)
            {

            }
            finally
            {
                listViewStudentExamsResult.ItemTapped += Handle_ItemTapped;
            }
        }

        public DashboardExamResultsPage()
        {
            InitializeComponent();
            listViewStudentExamsResult.IsVisible = true;
            listViewStudentExamsResult.ItemSelected += ListViewStudentExamResult_ItemSelected;
            // This title is replaced by the configured one in Start only when a connection is
            // available.
            this.Title = Global.GetDynamicDashboardPageTitle("ExamResults");
            lblEmpty.IsVisible = false;
            Start();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // leave this page.
            return true;
        }

        async void Start()
        {
            if (DataAccess.DataAccess.CheckConnection())
            {
                this.Title = Global.ConfigurationData.ExamResultsTitle;
                AssignExamResultList();
            }
            else
            {
                await DisplayAlert("", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
            }
        }
        async void ListViewStudentExamResult_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }
        public async void AssignExamResultList()
        {
            try
            {
                if (DataAccess.DataAccess.CheckConnection())
                {
                    List<ExamResultModel> examResultData = new List<ExamResultModel>();
                    DependencyService.Get<IProgressInterface>().Show("Loading...");
                    string token = await BrabeBex.DataAccess.DataAccess.GetToken(false);
                    // With an empty token no request is made and examResultData stays empty, so
                    // the page shows lblEmpty instead of an error.
                    if (!string.IsNullOrEmpty(token))
                    {
                        await SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST, Constant.EXAM_RESULTS_MESSAGE, token, null, null);
                        examResultData = await new ExamResultDataAccess().GetExamResults(token);
                    }
                    if (examResultData.Count == 0)
                    {
                        listViewStudentExamsResult.IsVisible = false;
                        lblEmpty.IsVisible = true;
                    }
                    else
                    {
                        listViewStudentExamsResult.ItemsSource = examResultData;
                    }
                    // The progress indicator is hidden on each path: loaded, offline, or
                    // exception.
                    DependencyService.Get<IProgressInterface>().Hide();
                }
                else
                {

                    DependencyService.Get<IProgressInterface>().Hide();
                    await App.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                }
            }
            catch (Exception ex)
            {
                // The exception is otherwise ignored, so the list and empty label keep whatever
                // state they had.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }
}
