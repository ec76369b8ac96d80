/*
 * Loads a student's exam timetable once, when the page is built, and shows it in a list. The
 * constructor sets up the list and the empty label, then starts an async load. The load checks
 * connectivity, gets a token, logs the request as user activity and fetches the timetable. It then
 * either binds the rows or swaps the list for the empty label, with a progress overlay shown
 * during the work.
 */
using System;
using System.Collections.ObjectModel;
using BrabeBex.DataAccess;
using BrabeBex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardExamsTimetablePage : ContentPage
    {
        public DashboardExamsTimetablePage()
        {
            InitializeComponent();
            Title = Global.GetDynamicDashboardPageTitle("ExamTimetable");
            listViewStudentExamsTimeTable.IsVisible = true;
            listViewStudentExamsTimeTable.ItemSelected += ListViewStudentExamsTimeTable_ItemSelected;
            emptyLabel.IsVisible = false;
            // This async void call isn't awaited, so the constructor returns before any data
            // arrives.
            this.AssignExamsTimeTableList();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void ListViewStudentExamsTimeTable_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection stops a tapped row from staying highlighted.
            this.listViewStudentExamsTimeTable.SelectedItem = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page is not popped.
            return true;
        }

        private async void AssignExamsTimeTableList()
        {
            try
            {
                if (DataAccess.DataAccess.CheckConnection())
                {
                    var timeTableCollection = new ObservableCollection<StudentExamTimeTableModel>();
                    DependencyService.Get<IProgressInterface>().Show("Loading...");

                    string token;
                    if (!string.IsNullOrEmpty(token = await DataAccess.DataAccess.GetToken()))
                    {
                        await SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST, Constant.EXAM_TIMETABLE_TAPPED_MESSAGE, token);
                        timeTableCollection = await new StudentExamsTimeTableDataAccess().FetchStudentTimeTableList();
                    }

                    // With an empty token nothing is fetched, so the collection stays empty and
                    // the empty label is shown.
                    if (timeTableCollection.Count == 0)
                    {
                        this.listViewStudentExamsTimeTable.IsVisible = false;
                        this.emptyLabel.IsVisible = true;
                    }
                    else
                    {
                        this.listViewStudentExamsTimeTable.ItemsSource = timeTableCollection;
                    }

                    // The overlay is hidden here because the return skips the hide below, which
                    // serves only the offline path.
                    DependencyService.Get<IProgressInterface>().Hide();
                    return;
                }

                DependencyService.Get<IProgressInterface>().Hide();
                await App.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
            }
            catch (Exception)
            {
                // Any failure only hides the overlay, leaving the list visible with no items and
                // no message.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }
}
