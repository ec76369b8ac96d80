/*
 * Shows a student's behaviour records as a paged list and opens a detail page for a tapped record.
 * The constructor starts the first load through Start, which calls AssignBehaviorList. That method
 * gets an access token, logs the request, and fetches page pageNo through LoadItems. It then
 * labels and colours each record by the sign of its Adjustment and appends it to assignedList,
 * which is the list's item source. As rows appear, LoadMoreItems raises pageNo and repeats the
 * load when the last row of the newest page shows, and exceptions in each step are caught and
 * dropped.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using BrabeBex.DataAccess;
using BrabeBex.Models;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using BrabeBex.Helpers;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardBehaviourPage : ContentView
    {
        ObservableCollection<StudentBehaviourModel> totalBehavioutList = new ObservableCollection<StudentBehaviourModel>();
        public static bool shouldDisplayPage = true;
        /// <summary>
        /// One-based number of the page LoadItems requests from the service, raised by one for each
        /// extra page LoadMoreItems loads.
        /// </summary>
        int pageNo = 1;
        /// <summary>
        /// Holds every record fetched so far across all pages, in arrival order; AssignBehaviorList
        /// appends to it rather than replacing it.
        /// </summary>
        ObservableCollection<StudentBehaviourModel> assignedList;
        public DashboardBehaviourPage()
        {
            InitializeComponent();
            shouldDisplayPage = true;
            // Start is async void and is not awaited, so the constructor carries on while the
            // first page is still loading.
            Start();
            emptyLabel.IsVisible = false;
            listViewStudentBehavior.IsVisible = true;
            listViewStudentBehavior.ItemTapped += BehaviourItemTapped;
            listViewStudentBehavior.ItemSelected += BehaviourList_ItemSelectedAsync;
            this.listViewStudentBehavior.ItemAppearing += OnItemAppearing;
            assignedList = new ObservableCollection<StudentBehaviourModel>();
        }

        private void Handle_ScrollToRequested(object sender, ScrollToRequestedEventArgs e)
        {
        }

        //Function to navigate to detailed page when any of the listitem is tapped
        private async void BehaviourItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The list stays disabled while the push is awaited and is re-enabled in finally,
                // even when the push throws.
                listViewStudentBehavior.IsEnabled = false;
                // The as-cast yields null for an item of another type, and that null is what the
                // detail page receives.
                var dashboardbehdetailspageitems = e.Item as StudentBehaviourModel;
                var dashboardbehdetailspage = new DashboardBehaviorDetailPage(dashboardbehdetailspageitems);
                await Navigation.PushAsync(dashboardbehdetailspage);
            }
            catch (Exception)
            {

            }
            finally
            {
                listViewStudentBehavior.IsEnabled = true;
            }
        }

        public async void Start()
        {
            try
            {
                // AssignBehaviorList(true) also shows the loader, and each of the two finally
                // blocks calls Hide.
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                await AssignBehaviorList(true);
            }
            catch (Exception)
            {
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        // Event to load more items when last item is visible on the screen.
        private async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                var data = e.Item as StudentBehaviourModel;
                // Not awaited, so exceptions inside LoadMoreItems are handled by its own catch,
                // not this one.
                LoadMoreItems(data);
            }
            catch (Exception)
            {
            }
        }

        private async void LoadMoreItems(StudentBehaviourModel data)
        {
            // When totalBehavioutList is empty, indexing at Count - 1 throws and the catch below
            // ends the call, so no page is requested.
            try
            {
                // More loads only when the row that appeared is the last row of the most recently
                // fetched page, because totalBehavioutList holds just that page. pageNo stays at
                // or below Global.noOfBehaviourPages, so with 3 pages, pages 2 and 3 load and then
                // loading stops.
                if (data == totalBehavioutList[totalBehavioutList.Count - 1] && pageNo < Global.noOfBehaviourPages)
                {
                    // Keeps the current page so it can be put back if the next fetch returns
                    // nothing.
                    var previousList = totalBehavioutList;
                    pageNo += 1;
                    // Passing false skips showing the loader during scrolling, though the finally
                    // in AssignBehaviorList still calls Hide.
                    await AssignBehaviorList(false);
                    if (totalBehavioutList.Count == 0)
                    {
                        // Nothing arrived, so the page is requested again when the last row reappears.
                        pageNo -= 1;
                        totalBehavioutList = previousList;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private async void BehaviourList_ItemSelectedAsync(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection stops a row from staying highlighted; opening the detail page
            // is handled by ItemTapped.
            listViewStudentBehavior.SelectedItem = null;
        }

        // Function to display the behaviour on the page with the 
        // data provided from the web service.
        private async Task AssignBehaviorList(bool shouldDisplayLoader)
        {
            try
            {
                if (shouldDisplayLoader)
                {
                    DependencyService.Get<IProgressInterface>().Show("Loading...");
                }

                // With an empty token nothing is logged or fetched, and totalBehavioutList is left
                // as it was.
                string accessToken = await DataAccess.DataAccess.GetToken(false);

                if (!string.IsNullOrEmpty(accessToken))
                {
                    await SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST, Constant.BEHAVIOUR_TAPPED_MESSAGE, accessToken, null, null);
                    totalBehavioutList = await LoadItems();
                }

                foreach (var b in totalBehavioutList)
                {
                    // For example, Adjustment -2 takes the negative text and colour, 0 the Natural
                    // pair and 3 the positive pair, all read from Global.ConfigurationData.
                    if (b.Adjustment < 0)
                    {

                        b.EventType = Global.ConfigurationData.MCASBehaviourModuleEventTypesNegativeText;
                        b.EventColour = Global.ConfigurationData.MCASBehaviourModuleEventTypesNegativeColor;
                    }
                    else if (b.Adjustment == 0)
                    {

                        b.EventType = Global.ConfigurationData.MCASBehaviourModuleEventTypesNaturalText;
                        b.EventColour = Global.ConfigurationData.MCASBehaviourModuleEventTypesNaturalColor;
                    }
                    else if (b.Adjustment > 0)
                    {

                        b.EventType = Global.ConfigurationData.MCASBehaviourModuleEventTypesPositiveText;
                        b.EventColour = Global.ConfigurationData.MCASBehaviourModuleEventTypesPositiveColor;
                    }
                    assignedList.Add(b);
                }

                // Assigning the same growing collection keeps earlier pages on screen as new rows
                // are added.
                listViewStudentBehavior.ItemsSource = assignedList;
            }
            catch (Exception)
            {
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        private async Task<ObservableCollection<StudentBehaviourModel>> LoadItems()
        {
            try
            {
                // Only with a connection is the service called, with pageNo choosing the page.
                if (DataAccess.DataAccess.CheckConnection())
                {
                    var dataModel = await new StudentBehaviourDataAccess().GetStudentBehaviorsData(pageNo);
                    var list = dataModel;

                    // An empty result hides the list and shows emptyLabel, whichever page number
                    // was requested.
                    if (list.Count == 0)
                    {
                        listViewStudentBehavior.IsVisible = false;
                        emptyLabel.IsVisible = true;
                    }
                    return list;
                }
                else
                {
                    // When offline, an empty collection comes back, so nothing is added and
                    // LoadMoreItems rolls pageNo back.
                    await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                    return new ObservableCollection<StudentBehaviourModel>();
                }
            }
            catch (Exception)
            {
                // The loader is hidden before the alert is awaited, and an empty collection is
                // returned, the same as in the offline branch.
                DependencyService.Get<IProgressInterface>().Hide();
                await Application.Current.MainPage.DisplayAlert(" ", Constant.SOMETHING_WENT_WRONG, Constant.OK_Message);
                return new ObservableCollection<StudentBehaviourModel>();
            }
        }
    }

}
