/*
 * Shows a received message's text in a popup and offers reply or close. Reply removes the popup,
 * sets the notification flag to true and asks the first bottom-bar tab, if it is a dashboard page,
 * to open its messages. Closing, or the popup disappearing, sets the flag back to false.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using BrabeBex.Helpers;
using BrabeBex.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPopupPage : PopupPage
    {
        public NotificationPopupPage(RecievedMessagesModel ob)
        {
            try
            {
                InitializeComponent();

                lblMessageBody.Text = ob.Message;
            }
            catch (Exception)
            {
            }
        }

        public NotificationPopupPage()
        {
            InitializeComponent();
        }

        private async void ReplyButtonClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();

            // Set only after the awaited pop, so a reset done by OnDisappearing while the popup
            // closes cannot overwrite it.
            Settings.IsNotificationReceived = true;

            // Messages live in the first tab, the dashboard, which opens its messages page.
            (Global.bottomBarPage.Children[0] as DashboardMasterDetailPage)?.OpenMessagePage();
        }

        private async void CloseButtonClicked(object sender, EventArgs e)
        {
            Settings.IsNotificationReceived = false;

            await PopupNavigation.PopAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Clears the flag however the popup leaves the screen, not only through the close
            // button.
            Settings.IsNotificationReceived = false;
        }
    }
}
