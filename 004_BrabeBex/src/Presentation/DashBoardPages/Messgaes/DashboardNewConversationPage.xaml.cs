/*
 * Loads the staff list once, when the page is built, and shows it in a list view grouped by first
 * letter. Each group is sorted by NameOnly, and the groups are sorted by Heading. The grouped
 * result is stored in Global.CachedListOfPeople. If the data access returns null, that cached list
 * is shown instead. Tapping a person opens a message detail page, and when that page disappears
 * this handler pops the navigation stack again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq; 
using BrabeBex.DataAccess; 
using BrabeBex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages.Messgaes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardNewConversationPage : ContentPage
    {
        ObservableCollection<TeacherListingModel> _staffList;
        /// <summary>
        /// Grouped list bound to the view; each StaffList holds the people sharing one FirstLetter
        /// and is replaced wholesale on every load.
        /// </summary>
        List<StaffList> _StaffOrderedList = new List<StaffList>();
        public DashboardNewConversationPage()
        {
            InitializeComponent();
            customNavView.OnLeftButtonTapped += CancelButtonClicked; 
            GetStaffListing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void CancelButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// async void, so callers cannot await it; the progress indicator is hidden in finally even
        /// when the fetch throws, and exceptions are only logged.
        /// </summary>
        public async void GetStaffListing()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var staffList = await new MessageDataAccess().GetStaffListing();
                if (staffList != null)
                {
                    _staffList = staffList;
                    if (_staffList.Count > 0)
                    {
                        // Example: Amy, Ben and Al become group A (Al, Amy after the NameOnly
                        // sort) and group B.
                        var OrderedByFirstWord = _staffList
                                                    .GroupBy(x => x.FirstLetter)
                                                    .ToList();
                        _StaffOrderedList = new List<StaffList>();
                        foreach (var item in OrderedByFirstWord)
                        {
                            if (item.Count() > 0)
                            {
                                var childorder = item.OrderBy(y => y.NameOnly).ToList();
                                StaffList staffsmodel = new StaffList();
                                staffsmodel.AddRange(childorder);
                                // GroupBy never yields an empty group, so index 0 always exists
                                // and gives the group's letter.
                                staffsmodel.Heading = staffsmodel[0].FirstLetter;
                                _StaffOrderedList.Add(staffsmodel);
                            }

                        }
                        // GroupBy keeps the order in which keys first appear, so the groups are
                        // sorted by Heading here.
                        _StaffOrderedList = _StaffOrderedList.OrderBy(z => z.Heading).ToList();
                        Global.CachedListOfPeople = _StaffOrderedList;
                        listViewStaff.ItemsSource = _StaffOrderedList;
                        listViewStaff.IsVisible = true;
                    }
                    else
                        lblEmpty.IsVisible = true;
                }
                else
                {
                    // A null result falls back to whatever the last successful load cached.
                    _StaffOrderedList = Global.CachedListOfPeople;
                    listViewStaff.ItemsSource = _StaffOrderedList;
                    listViewStaff.IsVisible = true;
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

        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            ((ListView)sender).SelectedItem = null;

            DashboardMessageDetailPage secondPage = new DashboardMessageDetailPage((e.Item as TeacherListingModel).NameOnly,(e.Item as TeacherListingModel).TeacherID,true);
            secondPage.Disappearing += DetailPage_Disappearing;
            (sender as ListView).IsEnabled = false;
            Navigation.PushAsync(secondPage);
            (sender as ListView).IsEnabled = true;
        }

        /// <summary>
        /// Runs when the detail page disappears and pops the stack once more.
        /// </summary>
        private void DetailPage_Disappearing(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
