/*
 * Shows a messages dashboard with received and sent message lists in two stacked content views,
 * switched by two buttons that also restyle themselves. The constructor logs a user activity in
 * the background, and the first appearance builds both list views and shows the received one. Two
 * flags remember which list is active, so a handler reassigns content and recolors only when the
 * active list actually changes. Header button text from outside is passed on to the received list
 * view.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xam.Plugin.TabView;


namespace BrabeBex.Presentation.DashBoardPages.Messgaes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardMessageContentPage : ContentPage
    {

        ReceivedMessageListingContentView receivedMessageListingContentViewObject;
        SentMessageListingContentView sentMessageListingObject;

        /// <summary>
        /// Static, so it is shared by every instance; each constructor sets it to true, and the
        /// first OnAppearing clears it so later appearances keep the existing views.
        /// </summary>
        public static bool shouldDisplayPage = true;

        /// <summary>
        /// Starts true because the received list is the default one shown.
        /// </summary>
        bool _isReceivedViewAppeared = true;
        bool _isSentViewAppeared;

        TabViewControl tabView = new TabViewControl();

        /// <summary>
        /// Only ever cleared here, so the visibility reset in OnAppearing happens at most once per
        /// instance.
        /// </summary>
        public bool _shouldRefreshReceivedMessageScreen = true;

        public DashboardMessageContentPage()
        {
            InitializeComponent();
            shouldDisplayPage = true;

            Initial();
        }


        private async void Initial()
        {
            // The activity record is saved only when a non-empty token comes back; the constructor
            // does not wait for this.
            var token = await DataAccess.DataAccess.GetToken();
            if (!(string.IsNullOrEmpty(token)))
            {
                await DataAccess.SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST, Constant.MESSAGES_MESSAGE, token);
            }
        }


        protected override void OnAppearing()
        {
            try
            {
                if (shouldDisplayPage)
                {
                    base.OnAppearing();
                    shouldDisplayPage = false;
                    // Both views are created together here; base.OnAppearing runs only on this
                    // building pass.
                    receivedMessageListingContentViewObject = new ReceivedMessageListingContentView();
                    sentMessageListingObject = new SentMessageListingContentView();

                    contentViewReceivedMessages.Content = receivedMessageListingContentViewObject;
                    contentViewSentMessages.Content = sentMessageListingObject;

                    if (_shouldRefreshReceivedMessageScreen)
                    {
                        _shouldRefreshReceivedMessageScreen = false;
                        contentViewSentMessages.IsVisible = false;
                        contentViewReceivedMessages.IsVisible = true;
                    }
                }
               
            }
            catch (Exception)
            {
            }

        }


        void LoadReceivedMessages(System.Object sender, System.EventArgs e)
        {
            try
            { 
            // in xaml the selection property and it's background color on both the buttons has problem,, so we are implementing normal colors by programmatically right noe as needed...
            btnSentMessages.IsEnabled = true;
            btnReceivedMessages.IsEnabled = false;

            contentViewSentMessages.IsVisible = false;
            contentViewReceivedMessages.IsVisible = true;
            
            // Visibility and enabled state are set on every tap, but content and colors change
            // only on a real switch; e.g. after Sent is active, tapping Received finds this flag
            // false, so it shows the received view again and flips both flags.
            if (!_isReceivedViewAppeared)
            {
                    _isReceivedViewAppeared = true;
                    _isSentViewAppeared = false;

                    contentViewReceivedMessages.Content = receivedMessageListingContentViewObject;


                // The active tab gets dark text and a dark underline box, and the inactive one
                // gets silver text and a light underline.
                btnReceivedMessages.TextColor = Color.FromHex("#555555");
                boxViewReceivedMessages.BackgroundColor = Color.FromHex("#555555");
                btnSentMessages.TextColor = Color.Silver;
                boxViewSentMessages.BackgroundColor = Color.FromHex("#F6F6F6");

            }
            
            }
            catch (Exception)
            {
            }
        }


        void LoadSentMessagesView(System.Object sender, System.EventArgs e)
        {
            try
            { 
            // in xaml the selection property and it's background color on both the buttons has problem,, so we are implementing normal colors by programmatically right noe as needed...
            btnSentMessages.IsEnabled = false;
            btnReceivedMessages.IsEnabled = true;

            contentViewSentMessages.IsVisible = true;
            contentViewReceivedMessages.IsVisible = false;

            if (!_isSentViewAppeared)
            {
                    _isSentViewAppeared = true;
                    _isReceivedViewAppeared = false;
                    
                    contentViewSentMessages.Content = sentMessageListingObject;


                btnSentMessages.TextColor = Color.FromHex("#555555");
                boxViewSentMessages.BackgroundColor = Color.FromHex("#555555");
                btnReceivedMessages.TextColor = Color.Silver;
                boxViewReceivedMessages.BackgroundColor = Color.FromHex("#F6F6F6");
            }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and any other text does nothing. All actions go to
        /// the received list even when the sent list is visible, and they need OnAppearing to have
        /// created that view first.
        /// </summary>
        public void RightButtonPressed(string rightButtonText)
        {
            if (rightButtonText == "Edit")
            {
                receivedMessageListingContentViewObject.EditButtonClicked();
            }
            else if (rightButtonText == "Delete")
            {
                receivedMessageListingContentViewObject.DeleteButtonClickedForMultipleDeletion();
            }
            else if (rightButtonText == "Reply")
            {
                receivedMessageListingContentViewObject.ReplyButtonClicked();
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so this page is not popped by it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
