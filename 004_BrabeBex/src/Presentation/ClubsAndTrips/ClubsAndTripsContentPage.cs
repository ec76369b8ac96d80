/*
 * Shows a page with three tabs (enrolled, available and waiting list) that swaps a single content
 * view according to a group type. Each tab method enables the other two buttons and disables its
 * own, so the disabled button marks the selected tab. It rebuilds the content view and colours
 * only when a flag shows that tab's view is not already loaded. OnAppearing reads the button
 * states to rebuild the selected tab. A "SwitchToEnrolled" message from any ContentPage sends the
 * page back to the enrolled tab.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BrabeBex.Presentation.ClubsAndTrips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubsAndTripsContentPage : ContentPage
    {
        /// <summary>
        /// These flags record which tab's view is loaded. Each tab method sets its own flag and
        /// clears the other two, so selecting the current tab again does not rebuild its view.
        /// </summary>
        bool _isAvailableClubsAndTripsViewAppeared = false;
        bool _isWaitingListClubsAndTripsViewAppeared = false;
        /// <summary>
        /// This value is passed to every content view. The string constructor maps 1, 2 and 3 to
        /// the "Clubs", "Trips" and "WraparoundCareClubs" titles.
        /// </summary>
        int groupType = 1;
        /// <summary>
        /// This starts true to match the enrolled view that the first two constructors load
        /// directly, so a first call to EnrolledClubsAndTrips does not build it again.
        /// </summary>
        bool _isEnrolledClubsAndTipsViewAppeared = true;
        public ClubsAndTripsContentPage()
        {
            InitializeComponent();
            contentViewClubsAndTrips.Content= new EnrolledClubsAndTripsContentView(groupType);
            this.Title = Global.GetDynamicDashboardPageTitle("Clubs");
            // A disabled button means that tab is selected, and OnAppearing relies on this.
            btnEnrolledClubsAndTrips.IsEnabled = false;
            NavigationPage.SetBackButtonTitle(this, "");
            // The handler calls EnrolledClubsAndTrips with null arguments, which it never reads,
            // and drops any exception. If the enrolled flag is still true, only the button states
            // change.
            MessagingCenter.Subscribe<ContentPage>(this, "SwitchToEnrolled", (sender) =>
            {
                try
                {
                    this.EnrolledClubsAndTrips(null, null);
                }
                catch (Exception)
                {
                }
            });
        }

        public ClubsAndTripsContentPage(string type)
        {
            InitializeComponent();
            // An empty string falls back to 1. Any other text goes to Convert.ToInt32, so "2"
            // gives 2 and non-numeric text throws out of the constructor. A number outside 1 to 3
            // matches no branch below, so the button texts and title are left unchanged.
            groupType = (type != "") ? Convert.ToInt32(type) : 1;
            contentViewClubsAndTrips.Content = new EnrolledClubsAndTripsContentView(groupType);
            if (groupType == 1)
            {
                btnEnrolledClubsAndTrips.Text = "Enrolled";
                btnAvailableClubsAndTrips.Text = "Available";
                this.Title = Global.GetDynamicDashboardPageTitle("Clubs");
                this.clubWaitingListData.IsVisible = true;
            }
            else if (groupType == 2)
            {
                btnEnrolledClubsAndTrips.Text = "Enrolled";
                btnAvailableClubsAndTrips.Text = "Available";
                this.Title = Global.GetDynamicDashboardPageTitle("Trips");
                this.clubWaitingListData.IsVisible = true;
            }
            else if (groupType == 3)
            {
                // The longer labels get FontSize 12, and only this group hides the waiting-list
                // data.
                btnEnrolledClubsAndTrips.Text = "Enrolled Wraparound Care";
                btnEnrolledClubsAndTrips.FontSize = 12;
                btnAvailableClubsAndTrips.Text = "Available Wraparound Care";
                btnAvailableClubsAndTrips.FontSize = 12;
                this.Title = Global.GetDynamicDashboardPageTitle("WraparoundCareClubs");
                this.clubWaitingListData.IsVisible = false;
            }
            btnEnrolledClubsAndTrips.IsEnabled = false;
            NavigationPage.SetBackButtonTitle(this, "");
            MessagingCenter.Subscribe<ContentPage>(this, "SwitchToEnrolled", (sender) =>
            {
                try
                {
                    this.EnrolledClubsAndTrips(null, null);
                }
                catch (Exception)
                {
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only the Available flag is cleared here; the enrolled and waiting flags keep their
            // values.
            _isAvailableClubsAndTripsViewAppeared = false;
            // The disabled button is the selected tab.
            if (!btnWaitingClubsAndTrips.IsEnabled)
            {
                contentViewClubsAndTrips.Content = new WaitingListClubsAndTripsContentView(groupType);
            }
            else if (btnEnrolledClubsAndTrips.IsEnabled)
            {
                // This branch is reached when both the Waiting and Enrolled buttons are enabled,
                // so Available is the disabled one. For example, coming back to the page with
                // Available selected rebuilds a fresh available view.
                contentViewClubsAndTrips.Content = new AvailableClubsAndTripsContentView(groupType);

            }
            else if (btnAvailableClubsAndTrips.IsEnabled)
            {
                // Enrolled is disabled here, so its view is rebuilt. If no branch matches, the
                // content stays as it was. None of these rebuilds touch the flags.
                contentViewClubsAndTrips.Content = new EnrolledClubsAndTripsContentView(groupType);
            }
        }

        public void EnrolledClubsAndTrips(object sender, EventArgs e)
        {
            try
            {
                // The button states are set on every call, even when the enrolled view is already
                // loaded. The view and colours change only when the flag is false.
                btnAvailableClubsAndTrips.IsEnabled = true;
                btnEnrolledClubsAndTrips.IsEnabled = false;
                btnWaitingClubsAndTrips.IsEnabled = true;
                if (!_isEnrolledClubsAndTipsViewAppeared)
                {
                    _isEnrolledClubsAndTipsViewAppeared = true;
                    _isAvailableClubsAndTripsViewAppeared = false;
                    _isWaitingListClubsAndTripsViewAppeared = false;
                    contentViewClubsAndTrips.Content= new EnrolledClubsAndTripsContentView(groupType);
                    // The selected tab gets dark text and a dark underline box. The other two get
                    // silver text and a light box.
                    btnEnrolledClubsAndTrips.TextColor = Color.FromHex("#555555");
                    boxViewEnrolledClubsAndTrips.BackgroundColor = Color.FromHex("#555555");
                    btnAvailableClubsAndTrips.TextColor = Color.Silver;
                    btnWaitingClubsAndTrips.TextColor = Color.Silver;
                    boxViewAvailableClubsAndTrips.BackgroundColor = Color.FromHex("#F6F6F6");
                    boxViewWaitingClubsAndTrips.BackgroundColor = Color.FromHex("#F6F6F6");
                }
            }
            catch (Exception)
            {
            }
        }
        private void AvailableClubsAndTripsClicked(object sender, EventArgs e)
        {
            // This is the same as the public enrolled method, but the button handler delegates to
            // a parameterless method.
            AvailableClubsAndTrips();
        }

        private void AvailableClubsAndTrips()
        {
            try
            {
                // This follows the same pattern as the enrolled method: the disabled button marks
                // the selection, and the guarded block loads the view once.
                btnAvailableClubsAndTrips.IsEnabled = false;
                btnEnrolledClubsAndTrips.IsEnabled = true;
                btnWaitingClubsAndTrips.IsEnabled = true;
                if (!_isAvailableClubsAndTripsViewAppeared)
                {
                    _isAvailableClubsAndTripsViewAppeared = true;
                    _isEnrolledClubsAndTipsViewAppeared = false;
                    _isWaitingListClubsAndTripsViewAppeared = false;
                    contentViewClubsAndTrips.Content = new AvailableClubsAndTripsContentView(groupType);
                    btnAvailableClubsAndTrips.TextColor = Color.FromHex("#555555");
                    boxViewAvailableClubsAndTrips.BackgroundColor = Color.FromHex("#555555");
                    btnEnrolledClubsAndTrips.TextColor = Color.Silver;
                    btnWaitingClubsAndTrips.TextColor = Color.Silver;
                    boxViewEnrolledClubsAndTrips.BackgroundColor = Color.FromHex("#F6F6F6");
                    boxViewWaitingClubsAndTrips.BackgroundColor = Color.FromHex("#F6F6F6");
                }
            }
            catch (Exception)
            {
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so Xamarin.Forms does not pop this
            // page on the hardware back button.
            return true;
        }

        private void WaitingListClubsAndTrips(object sender, EventArgs e)
        {
            WaitingListClubsAndTrips();
        }

        /// <summary>
        /// This overload sets no title and no subscription, and groupType stays at 1. Calling it
        /// with true opens straight on the waiting-list tab, with false on the enrolled tab.
        /// </summary>
        public ClubsAndTripsContentPage(bool WaitingListClubsAndTrip = false, string clubId = null)
        {
            // A call with no arguments binds to the parameterless constructor, so this one runs
            // only when at least one argument is given.
            InitializeComponent();
            if (WaitingListClubsAndTrip)
            {
                // The waiting flag starts false, so this call loads the waiting-list view and its
                // colours.
                WaitingListClubsAndTrips();
            }
            else
            {
                // Without clearing this flag, its initial true value would make
                // EnrolledClubsAndTrips skip loading, and the constructor would set no content
                // view.
                _isEnrolledClubsAndTipsViewAppeared = false;
                EnrolledClubsAndTrips(null, null);
            }
        }

        private void WaitingListClubsAndTrips()
        {
            try
            {
                btnAvailableClubsAndTrips.IsEnabled = true;
                btnEnrolledClubsAndTrips.IsEnabled = true;
                btnWaitingClubsAndTrips.IsEnabled = false;
                // This uses the same guard as the other tabs. Repeated calls while the waiting
                // list is selected only reset the button states.
                if (!_isWaitingListClubsAndTripsViewAppeared)
                {
                    _isWaitingListClubsAndTripsViewAppeared = true;
                    _isAvailableClubsAndTripsViewAppeared = false;
                    _isEnrolledClubsAndTipsViewAppeared = false;
                    contentViewClubsAndTrips.Content = new WaitingListClubsAndTripsContentView(groupType);
                    btnWaitingClubsAndTrips.TextColor = Color.FromHex("#555555");
                    boxViewWaitingClubsAndTrips.BackgroundColor = Color.FromHex("#555555");
                    btnEnrolledClubsAndTrips.TextColor = Color.Silver;
                    btnAvailableClubsAndTrips.TextColor = Color.Silver;
                    boxViewEnrolledClubsAndTrips.BackgroundColor = Color.FromHex("#F6F6F6");
                    boxViewAvailableClubsAndTrips.BackgroundColor = Color.FromHex("#F6F6F6");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
