/*
 * Shows a single sent or received message, choosing the model type and label text from the page
 * string passed to the constructor. For received messages, OnAppearing adds toolbar items for
 * reply (when the configuration allows it) and delete. Delete asks for confirmation and calls the
 * delete service, then fetches the received list again and counts it to decide whether the
 * deletion worked. On success it sets the dashboard page's display flag, lowers the global unread
 * count for an unread message, and pops back. The page string must be set before LoadInformation
 * runs, because that method branches on it.
 */
using Newtonsoft.Json.Linq;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using System;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages.Messgaes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewDetailContentPage : ContentPage
    {

        /// <summary>
        /// Set by IsDeleted to the number of entries in the response's "Table" array, then compared
        /// with Settings.senderMessageCount in DeleteMessage.
        /// </summary>
        private int _numberOfSendMessages;
        private string REPLY = "Reply";
        private string RECEIVED = "Received";
        private string SENT = "Sent";

        /// <summary>
        /// LoadInformation replaces only the model that matches page, so the other one stays as
        /// this empty default instance.
        /// </summary>
        MessageListingModel selectedSentModel = new MessageListingModel();
        RecievedMessagesModel selectedReceivedModel = new RecievedMessagesModel();
        string page = "";

        /// <summary>
        /// Any page value other than "Sent" is treated as a received message; page is stored before
        /// LoadInformation because that method branches on it.
        /// </summary>
        public ViewDetailContentPage(Object model, string page)
        {
            InitializeComponent();
            this.page = page;
            Title = "";
            LoadInformation(model);
            btnDelete.Clicked += BtnDelete_ClickedAsync;
        }

        /// <summary>
        /// Skips InitializeComponent and LoadInformation, so no controls or model data are set up.
        /// </summary>
        public ViewDetailContentPage()
        {
        }

        /// <summary>
        /// Calls the async void method without awaiting it; that method catches its own exceptions.
        /// </summary>
        private async void BtnDelete_ClickedAsync(object sender, EventArgs e)
        {

            BtnDeleteReceiveMessage();
        }

        private async void BtnDeleteReceiveMessage()
        {
            try
            {
                
                // Answering "No" does nothing further, although the finally block still calls
                // Hide.
                bool answer = await Application.Current.MainPage.DisplayAlert(" ", "Do you want to delete the message?", "Yes", "No");
                if (answer)
                {
                    DependencyService.Get<IProgressInterface>().Show("Loading...");
                    if (DataAccess.DataAccess.CheckConnection())
                    {
                        if (await DeleteMessage())
                        {
                            // Reached only when DeleteMessage returned true.
                            DashboardMessageContentPage.shouldDisplayPage = true;
                            if (selectedReceivedModel != null && selectedReceivedModel.IsUnRead)
                            {
                                Global.numberOfUnreadMessages--;
                            }
                            // On any failure path the page stays open.
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                    }
                }

            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Runs on every exit, including exceptions, which the empty catch discards.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }


        /// <summary>
        /// Returns true only when a token is obtained, the connection check passes and the recount
        /// is below Settings.senderMessageCount. A null token returns false without any alert.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> DeleteMessage()
        {
            string authToken;
            if ((authToken = await DataAccess.DataAccess.GetToken(false)) != null)
            {

                // Only this message's ID is sent as selectedIDs.
                string messageIds = selectedReceivedModel.MessageID;
                var model = new DeleteMessageModel
                {
                     selectedIDs =messageIds
                };


                if (DataAccess.DataAccess.CheckConnection())
                {

                    // The service response is not inspected; success is judged from the recount
                    // that follows.
                    var data = await DataAccess.DataAccess.DeleteMessageWebService(Constant.DELETE_MESSAGES, model);
                    await IsDeleted();

                    // Example: with Settings.senderMessageCount at 5, a recount of 4 shows
                    // "Deleted" and returns true, while a recount of 5 shows the failure alert.
                    if (_numberOfSendMessages < Settings.senderMessageCount)
                    {
                        await Application.Current.MainPage.DisplayAlert(" ", "Deleted", "OK");
                        return true;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(" ", "Message is not deleted", "OK");
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
                }
            }
            return false;
        }

        public async System.Threading.Tasks.Task IsDeleted()
        {
            // Reset first, so each call counts from zero.
            _numberOfSendMessages = 0;
            string authToken;
            authToken = await DataAccess.DataAccess.GetToken(false);


            // The URL is FIND_MESSAGES + userID + "/Received".
            string REQUEST_TO_GET_SENT_MESSAGES = Constant.FIND_MESSAGES + Settings.userID + "/" + RECEIVED + "";
            JObject didGetSent = await DataAccess.DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(REQUEST_TO_GET_SENT_MESSAGES, authToken, "");
            JToken resultsSent = didGetSent.GetValue("Table");

            // Each element is cast to JObject; the loop only counts the elements.
            foreach (JObject sentMessage in resultsSent)
            {
                _numberOfSendMessages++;
            }
            // Hides the progress indicator before DeleteMessage shows its result alert.
            DependencyService.Get<IProgressInterface>().Hide();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IProgressInterface>().Hide();
            if (page == SENT)
            {
                // btnDelete is hidden in both branches, so received messages are deleted through
                // the toolbar item instead.
                btnDelete.IsVisible = false;
            }
            else
            {
                btnDelete.IsVisible = false;
                // Stops duplicate items from being added each time the page reappears, for example
                // after returning from the compose page.
                if (ToolbarItems.Count == 0)
                {
                    // Reply is offered only when the configuration allows contacting the sender:
                    // the school office (sender "0") or a teacher.
                    if (selectedReceivedModel.SenderID == "0" ? Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool : Global.ConfigurationData.MCASClassListPanelPopupAllowMessageTeacherDirectly)
                    {
                        ToolbarItem item1 = new ToolbarItem
                        {
                            Icon = "replyIcon",
                        };
                        ToolbarItems.Add(item1);
                        item1.Command = new Command(RightButtonClicked);
                    }

                    string iconName = "black_delete";

                    // Android gets the white icon; other platforms keep the black one.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        iconName = "white_delete";
                    }

                    ToolbarItem item2 = new ToolbarItem
                    {
                        Icon = iconName,
                    };
                    ToolbarItems.Add(item2);
                    // The same method handles btnDelete clicks.
                    item2.Command = new Command(BtnDeleteReceiveMessage);
                }


            }

        }

        private async void RightButtonClicked()
        {
            // Passes the received message's sender name and ID to the compose page.
            var detailPage = new ComposeMailContentPage(true, selectedReceivedModel.SenderName, selectedReceivedModel.SenderID,false);
            await Navigation.PushAsync(detailPage);
        }

        private void LoadInformation(object model)
        {
            if (page == SENT)
            {
                selectedSentModel = model as MessageListingModel;
                // For sent messages the SenderName field is shown under the "To:" label.
                fromLabel.Text = "To:";
                fromLabelValue.Text = selectedSentModel.SenderName;
                subjectLabelValue.Text = selectedSentModel.Subject;
                dateLabel.Text = selectedSentModel.DateString;
                message.Text = selectedSentModel.Message;

            }

            else
            {
                selectedReceivedModel = model as RecievedMessagesModel;
                fromLabel.Text = "From:";
                fromLabelValue.Text = selectedReceivedModel.SenderName;
                subjectLabelValue.Text = selectedReceivedModel.Subject;
                dateLabel.Text = selectedReceivedModel.DateString;
                message.Text = selectedReceivedModel.Message;

            }

        }

        /// <summary>
        /// Unlike RightButtonClicked, this opens the compose page only when page is exactly
        /// "Received".
        /// </summary>
        public async void CallComposePage()
        {
            if (page == RECEIVED)
            {
                var detailPage = new ComposeMailContentPage(true, selectedReceivedModel.SenderName, selectedReceivedModel.SenderID,false);
                await Navigation.PushAsync(detailPage);
            }

        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Set on every disappearance, including when the compose page is pushed on top.
            DashboardMessageContentPage.shouldDisplayPage = true;
            Global.RemoveToolBarItemFromMasterDEtailPage();
        }
        
    }
}
