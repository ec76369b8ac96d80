/*
 * Shows the messages dashboard: it adds a new-conversation toolbar button when configuration
 * allows, and logs a user-activity entry once per construction. The constructor calls Initial
 * once, while OnAppearing rebuilds the title and content every time the page is shown.
 */
using BrabeBex.DataAccess;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages.Messgaes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardConversationListPage : ContentPage
    {
        /// <summary>
        /// Shared by all instances; each new page resets it to true.
        /// </summary>
        public static bool shouldDisplayPage = true;

        public DashboardConversationListPage()
        {
            InitializeComponent();

            shouldDisplayPage = true;

            Initial();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Title = Global.GetDynamicDashboardPageTitle("Messages");

            // A fresh content view is created on every appearance, not once in the constructor.
            Content = new DashboardConversationListContentView();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is not popped.
            return true;
        }

        /// <summary>
        /// Called without await from the constructor, which returns before the token and activity
        /// calls finish.
        /// </summary>
        private async void Initial()
        {
            if (ToolbarItems.Count == 0)
            {
                // Either setting alone enables the button.
                if (Global.ConfigurationData.MCASClassListPanelPopupAllowMessageTeacherDirectly || 
                    Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool)
                {
                    ToolbarItem toolbarItem = new ToolbarItem()
                    {
                        Icon = "Add_Account_Listing.png"
                    };

                    this.ToolbarItems.Add(toolbarItem);

                    toolbarItem.Command = new Command(() =>
                    {
                        LoadNewConversationPage();
                    });
                }
            }

            string token = await DataAccess.DataAccess.GetToken(false);
            // The token string itself is used as the user identifier.
            string username = token;

            // Nothing is logged for a null or empty token.
            if (!string.IsNullOrEmpty(username))
            {
                await SaveUserActivityDataAccess.SaveUserActivity(
                    Constant.DATA_REQUEST,
                    Constant.MESSAGES_MESSAGE,
                    username,
                    null,
                    null);
            }
        }

        private async void LoadNewConversationPage()
        {
            await Navigation.PushAsync(new DashboardNewConversationPage());
        }
    }
}
