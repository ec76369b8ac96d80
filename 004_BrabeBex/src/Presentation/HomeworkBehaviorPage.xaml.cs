using BrabeBex.DataAccess;
using BrabeBex.Models;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeworkBehaviorPage : ContentPage
    {
        /// <summary>
        /// The should display page
        /// </summary>
        public static bool shouldDisplayPage = true;
        /// <summary>
        /// The homework data collection
        /// </summary>
        ObservableCollection<HomeworkBehaviorModel> _homeworkDataCollection;
        /// <summary>
        /// The page no
        /// </summary>
        int pageNo = 1;
        /// <summary>
        /// The page size
        /// </summary>
        int pageSize = 10;
        /// <summary>
        /// Initializes a new instance of the <see cref="HomeworkBehaviorPage"/> class.
        /// </summary>
        public HomeworkBehaviorPage()
        {
            InitializeComponent();
            shouldDisplayPage = true;
            Title = Global.GetDynamicDashboardPageTitle("Homework");
            _homeworkDataCollection = new ObservableCollection<HomeworkBehaviorModel>();
            homeworksList.ItemAppearing += OnItemAppearing;
        }

        /// <summary>
        /// On appearing as an asynchronous operation.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (shouldDisplayPage)
            {
                base.OnAppearing();
                // The flag is static and is cleared before any await, so returning to this page
                // does not log or load again. The constructor sets it back to true for each new
                // page.
                shouldDisplayPage = false;
                var token = await DataAccess.DataAccess.GetToken(false);
                // Without a token, nothing is logged or loaded, and the empty notice stays hidden.
                if (!string.IsNullOrEmpty(token))
                {
                    await SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST, Constant.HOMEWORK_BEHAVIOUR_MESSGAE, token, null, null);
                    await SetHomeworkListAsync();
                }
            }
        }

        /// <summary>
        /// Called when [back button pressed].
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page is not popped.
            return true;
        }
        /// <summary>
        /// Lists the view item selected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectedItemChangedEventArgs"/> instance containing the event data.</param>
        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection stops a tapped row from staying highlighted.
            homeworksList.SelectedItem = null;
        }
        /// <summary>
        /// Called when [item appearing].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ItemVisibilityEventArgs"/> instance containing the event data.</param>
        async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                base.OnAppearing();
                // Only the last loaded entry triggers the next page, so scrolling within the
                // loaded rows never fetches again. This relies on the collection already holding
                // at least one entry, which is true once any row is visible.
                if (e.Item is HomeworkBehaviorModel obj && obj == _homeworkDataCollection[_homeworkDataCollection.Count - 1])
                {
                    pageNo = pageNo + 1;
                    // The page number keeps rising past the limit, so once every page is loaded,
                    // later scrolls to the end send no request.
                    if (pageNo <= Global.NumberOfHomeworkBehaviourPages)
                    {
                        await SetHomeworkListAsync();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Sets the homework list asynchronous.
        /// </summary>
        /// <returns></returns>
        public async Task SetHomeworkListAsync()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var dataAccess = new HomeworkBehaviorDataAccess();

                var homeworkDataCollection = await dataAccess.GetHomeworkBehaviorData(DateTime.Today, pageNo, pageSize);
                foreach (var homework in homeworkDataCollection)
                {
                    _homeworkDataCollection.Add(homework);
                }
                // This checks the accumulated collection rather than the page just fetched, so an
                // empty later page never hides entries that are already shown.
                if (_homeworkDataCollection.Count == 0)
                {
                    lblEmpty.IsVisible = true;
                    homeworksList.IsVisible = false;
                    return;
                }
                lblEmpty.IsVisible = false;
                homeworksList.IsVisible = true;
                // The same observable collection is assigned each time, so entries added on later
                // pages appear without rebuilding the list.
                homeworksList.ItemsSource = _homeworkDataCollection;
                homeworksList.ItemSelected += ListView_ItemSelected;
            }
            catch (Exception)
            {
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }
}
