/*
 * Shows either a behaviour events view or a points view in one content area, with two buttons
 * acting as tabs. Only the current tab's button is disabled, and that is the only record of which
 * tab is current. The constructor selects events, OnAppearing rebuilds the current tab's view each
 * time the page shows, and the click handlers swap the buttons' states, the view and the tab
 * colors.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardBehaviourTabsPage : ContentPage
    {
        /// <summary>
        /// True when the configuration asks for any points figure: a year-to-date total, an
        /// all-time total, or a non-empty list of selected action IDs.
        /// </summary>
        public bool IsPointsVisible
        {
            get
            {
                if (Global.ConfigurationData.MCASBehaviourShowTotalPointsYTD || Global.ConfigurationData.MCASBehaviourShowTotalPointsAllTime ||
                    !string.IsNullOrEmpty(Global.ConfigurationData.MCASBehaviourShowSelectedActionIDs))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Copied once when the page is created, so later changes to the static flag do not reach
        /// this instance.
        /// </summary>
        private bool _isEventsVisible = DashboardBehaviourPage.shouldDisplayPage;

        public DashboardBehaviourTabsPage()
        {
            InitializeComponent();
            Title = Global.ConfigurationData.BehaviourModuleTitle;
            NavigationPage.SetBackButtonTitle(this, "");

            // Tabs appear only when both views are allowed, since with one view there is nothing
            // to switch.
            if (_isEventsVisible && IsPointsVisible)
                stackBtnTabs.IsVisible = true;
            else
                stackBtnTabs.IsVisible = false;

            // Selects events as current, so the first OnAppearing builds the events view if the
            // points button is enabled.
            btnBhvEvents.IsEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // An enabled events button means points is current. Each appearance builds a new view
            // instead of reusing the old one.
            if (btnBhvEvents.IsEnabled)
                contentViewBhv.Content = new BrabeBex.Presentation.DashBoardPages.Messgaes.DashboardBehaviourPointsPage();

            else if (btnBhvPoints.IsEnabled)
                contentViewBhv.Content = new DashboardBehaviourPage();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so it does not leave this page.
            return true;
        }

        void BHVEventsBtnClicked(object sender, EventArgs e)
        {
            try
            {
                // The buttons swap states even if events are not allowed, though the view and
                // colors then stay as they were.
                btnBhvEvents.IsEnabled = false;
                btnBhvPoints.IsEnabled = true;

                if (_isEventsVisible)
                {
                    contentViewBhv.Content = new DashboardBehaviourPage();
                    // The current tab gets one color on both its text and its box view, and the
                    // other tab gets silver text.
                    btnBhvEvents.TextColor = Xamarin.Forms.Color.FromHex("#555555");
                    boxViewBhvEvents.BackgroundColor = Xamarin.Forms.Color.FromHex("#555555");
                    btnBhvPoints.TextColor = Xamarin.Forms.Color.Silver;
                    boxViewBhvPoints.BackgroundColor = Xamarin.Forms.Color.FromHex("#F6F6F6");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        void BHVPointsBtnClicked(object sender, EventArgs e)
        {
            try
            {
                btnBhvEvents.IsEnabled = true;
                btnBhvPoints.IsEnabled = false;

                if (IsPointsVisible)
                {
                    contentViewBhv.Content = new BrabeBex.Presentation.DashBoardPages.Messgaes.DashboardBehaviourPointsPage();
                    btnBhvPoints.TextColor = Xamarin.Forms.Color.FromHex("#555555");
                    boxViewBhvPoints.BackgroundColor = Xamarin.Forms.Color.FromHex("#555555");
                    btnBhvEvents.TextColor = Xamarin.Forms.Color.Silver;
                    boxViewBhvEvents.BackgroundColor = Xamarin.Forms.Color.FromHex("#F6F6F6");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
