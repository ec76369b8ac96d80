/*
 * A popup whose button opens the message page of the dashboard held in the global bottom bar's
 * first tab.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPopupPage : PopupPage
    {
        public NotificationPopupPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// If that first tab is not a DashboardMasterDetailPage, the cast yields null and the click
        /// does nothing.
        /// </summary>
        private void SelectButtonClicked(object sender, EventArgs e)
        {
            // Messages live in the first tab, the dashboard.
            (Global.bottomBarPage.Children[0] as DashboardMasterDetailPage)?.OpenMessagePage();
        }
    }
}
