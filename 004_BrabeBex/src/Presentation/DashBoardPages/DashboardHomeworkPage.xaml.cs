/*
 * Lists the selected student's homework and quizzes sorted by due date, and opens a detail page
 * when a row is tapped. OnAppearing loads only while the static shouldDisplayPage flag is true,
 * and it clears the flag first so later appearances keep the loaded list; the constructor sets the
 * flag back to true. Loading checks connectivity and fetches a token, then logs the activity and
 * stores three status colours in Global. It then merges homework with quizzes and sorts them, all
 * under a progress indicator that is hidden on every path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BrabeBex.Models;
using Xamarin.Forms;

namespace BrabeBex.Presentation.DashBoardPages {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DashboardHomeworkPage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Being public and static, it is shared by all instances, and any code can set it to true
        /// to make the next appearance reload.
        /// </summary>
        public static bool shouldDisplayPage = true;

        public DashboardHomeworkPage()
        {
            this.InitializeComponent();
            Title = Global.GetDynamicDashboardPageTitle("Homework");
            shouldDisplayPage = true;
            homeworksList.ItemSelected += HomeworksList_ItemSelectedAsync;
        }
        /// <summary>
        /// The null assignment clears the highlight and raises ItemSelected once more; that second
        /// call assigns null again, which changes nothing, so it does not loop.
        /// </summary>
        private async void HomeworksList_ItemSelectedAsync(object sender, SelectedItemChangedEventArgs e)
        {
            homeworksList.SelectedItem = null;
        }
      private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            try
            {
                // Detaching during navigation stops quick repeat taps from pushing several detail
                // pages; finally reattaches the handler on every exit.
                homeworksList.ItemTapped -= Handle_ItemTapped;


                Global.Permission();
                var homeWork = e.Item as HomeworkListingModel;
                // Navigation happens only when a student selection is stored; otherwise the tap
                // does nothing.
                if (!string.IsNullOrEmpty(Helpers.Settings.SelectedStudentInformation))
                {

                    var newPageDetails = new DashboardHomeworkDetailPage(homeWork);
                    await Navigation.PushAsync(newPageDetails);
                }

            }
            catch (Exception ex)
            {
                // Errors are swallowed here, and the finally block still reattaches the tap
                // handler.
                return;
            }
            finally
            {
                homeworksList.ItemTapped += Handle_ItemTapped;
            }
        }

        /// <summary>
        /// Returning true marks the back button as handled, so it never navigates back from this
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (shouldDisplayPage == true)
            {
                // The flag is cleared before the await, so an appearance during the load does not
                // start a second load.
                shouldDisplayPage = false;
                await BindAnnouncementListAsync();
            }
        }

        public async Task BindAnnouncementListAsync()
        {

            if (DataAccess.DataAccess.CheckConnection())
            {
                // This is async void and not awaited, so BindAnnouncementListAsync finishes before
                // the list arrives; load errors are logged inside AddHomeworkListAsync.
                AddHomeworkListAsync();
            }
            else
            {
                await App.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
            }
        }

        private async void AddHomeworkListAsync()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // Clears the previous items first so that stale rows are not shown while loading
                // or after a failure.
                homeworksList.ItemsSource = null;
                var persistentToken = await DataAccess.DataAccess.GetToken(false);
                // With an empty token nothing is fetched, and the finally block still hides the
                // progress indicator.
                if (!string.IsNullOrEmpty(persistentToken))
                {
                    await DataAccess.SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST, Constant.HOMEWORK_MESSAGE, persistentToken);
                    var getHomeworkList = new DataAccess.HomeworkListingDataAccess();
                    var homeworkCompletedColor = await getHomeworkList.GetHomeworkColorCodes("MCASHomeworkModule_HomeworkStatusType_Completed_BackgroundColour");
                    var homeworkNotCompletedColor = await getHomeworkList.GetHomeworkColorCodes("MCASHomeworkModule_HomeworkStatusType_NotCompleted_BackgroundColour");
                    var homeworkMissedColor = await getHomeworkList.GetHomeworkColorCodes("MCASHomeworkModule_HomeworkStatusType_Missed_BackgroundColour");

                    // Strips quotes and ensures a leading hash, for example "\"A1B2C3\"" becomes
                    // "#A1B2C3", while "#A1B2C3" is left unchanged.
                    homeworkCompletedColor = homeworkCompletedColor.Replace("\"", "");
                    if (!homeworkCompletedColor.StartsWith("#"))
                    {
                        homeworkCompletedColor = "#" + homeworkCompletedColor;
                    }
                    Global.homeworkCompletedColor = homeworkCompletedColor;
                    homeworkNotCompletedColor = homeworkNotCompletedColor.Replace("\"", "");
                    if (!homeworkNotCompletedColor.StartsWith("#"))
                    {
                        homeworkNotCompletedColor = "#" + homeworkNotCompletedColor;
                    }
                    Global.homeworkNotCompletedColor = homeworkNotCompletedColor;
                    homeworkMissedColor = homeworkMissedColor.Replace("\"", "");
                    if (!homeworkMissedColor.StartsWith("#"))
                    {
                        homeworkMissedColor = "#" + homeworkMissedColor;
                    }
                    Global.homeworkMissedColor = homeworkMissedColor;
                    var currentStudentInformation = JsonConvert.DeserializeObject<SelectChildModel>(Helpers.Settings.SelectedStudentInformation);
                    var homeworkData = await getHomeworkList.GetHomeworkList(persistentToken);
                    var quizList = await new DataAccess.HomeworkListingDataAccess().GetQuizList();
                    // Each quiz is wrapped as a HomeworkListingModel carrying its model, its due
                    // date and the Table2 resources with a matching QuizID; a quiz with no match
                    // gets an empty list.
                    foreach (var quizModel in quizList.Table)
                    {
                        var newHomeworkQuiz = new HomeworkListingModel();
                        newHomeworkQuiz.QuizModel = quizModel;

                        newHomeworkQuiz.DueDate = quizModel.DueDate;
                        newHomeworkQuiz.QuizResources = quizList.Table2.Where(x => x.QuizID == quizModel.QuizID).ToList();
                        homeworkData.Add(newHomeworkQuiz);
                    }
                    // OrderBy sorts ascending and is stable, so when due dates are equal, homework
                    // stays ahead of quizzes because the quizzes were appended after it.
                    homeworkData = homeworkData.OrderBy(h => h.DueDate).ToList();
                    // When there is neither homework nor a quiz, the empty label is shown instead
                    // of the list.
                    if (homeworkData.Count == 0)
                    {
                        lblEmpty.IsVisible = true;
                        homeworksList.IsVisible = false;
                    }
                    else
                    {
                        lblEmpty.IsVisible = false;
                        homeworksList.ItemsSource = homeworkData;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure, including a colour fetch, is logged and leaves the list cleared.
                Serilog.Log.Logger.Error(ex, "AddHomeworkListAsync() failed!");
            }
            finally {
                // Runs on success, failure and the empty-token path alike, so the indicator shown
                // at the start is always hidden.
                DependencyService.Get<IProgressInterface>().Hide();

            }


            

        }
    }
}
