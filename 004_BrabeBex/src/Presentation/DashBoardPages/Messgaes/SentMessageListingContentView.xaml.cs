/*
 * Shows the user's sent messages in a list view and lets them open one or write a new one. The
 * constructor hooks up the compose button and starts LoadInformation. LoadInformation sets the
 * compose button's visibility from global configuration, then fetches sent messages if a
 * connection is available. A non-empty result becomes the list's item source, and an empty one
 * shows the empty label instead. Tapping a row's button pushes a detail page for that message.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BrabeBex.DataAccess;
using BrabeBex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages.Messgaes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SentMessageListingContentView : ContentView
    {
        private ObservableCollection<MessageListingModel> _sentMessagesCollection;
        /// <summary>
        /// Passed with the message to the detail page, so that page knows the message came from the
        /// sent list.
        /// </summary>
        string SENT = "Sent";

        public SentMessageListingContentView()
        {
            InitializeComponent();
            btnCompose.Clicked += ComposeButtonClicked;
            // Constructors cannot await, so loading carries on after construction returns.
            LoadInformation();
        }

        private async void ComposeButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // The handler is detached while the compose page is pushed, so repeated taps
                // during navigation cannot push more pages. The finally block reattaches it
                // whether the push succeeds or throws.
                btnCompose.Clicked -= ComposeButtonClicked;
                await this.Navigation.PushAsync(new ComposeMailContentPage());
            }

            catch (Exception ex)
            {
                return;
            }
            finally
            {
                btnCompose.Clicked += ComposeButtonClicked;
            }
        }

        private async void ItemSelected(object sender, System.EventArgs e)
        {
            try
            {
                var button = (Button)sender;

                // The message model is read from the tapped button's CommandParameter. The as-cast
                // gives null if the parameter is some other type.
                var Item_Tapped = button.CommandParameter as MessageListingModel;

                await this.Navigation.PushAsync(new ViewDetailContentPage(Item_Tapped, SENT));
            }
            catch (Exception ex)
            {

            }
        }

        async void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
        }


        public async Task LoadInformation()
        {
            SetComposeButtonVisibility();
            await SentMessages();
        }

        public async Task SentMessages()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                _sentMessagesCollection = new ObservableCollection<MessageListingModel>();
                MessageDataAccess messageDataAccess = new MessageDataAccess();

                if (DataAccess.DataAccess.CheckConnection())
                {
                    DependencyService.Get<IProgressInterface>().Show("Loading...");

                    _sentMessagesCollection = await messageDataAccess.GetSentMessagges();

                    // An empty result hides the list and returns early. The finally block still
                    // runs and hides the progress indicator.
                    if (_sentMessagesCollection.Count == 0)
                    {
                        lblEmpty.IsVisible = true;
                        listViewSentMessage.IsVisible = false;
                        return;
                    }

                    lblEmpty.IsVisible = false;
                    listViewSentMessage.IsVisible = true;

                    listViewSentMessage.ItemsSource = _sentMessagesCollection;
                }
                else
                {
                    DependencyService.Get<IProgressInterface>().Hide();
                    await Application.Current.MainPage.DisplayAlert("", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                }
            }
            catch (Exception ex)
            {
                await Task.Delay(500);
                DependencyService.Get<IProgressInterface>().Hide();
            }
            finally
            {
                // Runs on every path, including after the offline alert is dismissed. It waits 500
                // ms and then hides the indicator.
                await Task.Delay(500);
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        private void SetComposeButtonVisibility()
        {
            // Compose is hidden only when both settings are false. If either setting is enabled,
            // the button shows.
            if (!Global.ConfigurationData.MCASClassListPanelPopupAllowMessageTeacherDirectly && !Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool)
            {
                btnCompose.IsVisible = false;
            }
            else
            {
                btnCompose.IsVisible = true;
            }
        }
    }
}
