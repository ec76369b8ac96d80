/*
 * Shows the received-messages list and lets the user open, select, delete or reply to messages.
 * The constructor shows the compose button only when the configuration allows messaging a teacher
 * or contacting the school, then starts loading. ReceivedMessages fetches the list, resets
 * selection and edit mode, publishes the collection and its count to Global and Settings, and
 * switches between the list and the empty label. EditButtonClicked toggles edit mode; in edit mode
 * a tap adds a message to, or removes it from, _selectedMessages, which the delete and reply
 * actions use. Outside edit mode a tap marks an unread message read on the server, lowers the
 * global unread count and opens the detail page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages.Messgaes
{
    /// <summary>
    /// The Received tab of DashboardMessageContentPage: tap opens (and marks read) a message; in
    /// edit mode taps pick messages for Delete/Reply.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceivedMessageListingContentView : ContentView
    {
        /// <summary>
        /// Replaced as a whole on each successful load; EditButtonClicked walks it to swap every
        /// bullet image.
        /// </summary>
        private ObservableCollection<RecievedMessagesModel> _receivedMessagesCollection = new ObservableCollection<RecievedMessagesModel>();
        /// <summary>
        /// Holds the messages picked in edit mode, in tap order; ReplyButtonClicked uses the first
        /// one.
        /// </summary>
        private readonly List<RecievedMessagesModel> _selectedMessages = new List<RecievedMessagesModel>();
        private bool _isEditMode;
        /// <summary>
        /// Passed to ViewDetailContentPage to name the tab the message was opened from.
        /// </summary>
        string RECEIVED = "Received";

        public ReceivedMessageListingContentView()
        {
            InitializeComponent();
            btnCompose.Clicked += ComposeButtonClicked;
            btnCompose.IsVisible = Global.ConfigurationData.MCASClassListPanelPopupAllowMessageTeacherDirectly || Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool;
            // Not awaited, so the view is constructed while the load is still in progress.
            ReceivedMessages();
        }

        private async void ComposeButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // The handler is detached while the compose page is pushed, so repeated taps
                // cannot push several pages; finally re-attaches it even when the push throws.
                btnCompose.Clicked -= ComposeButtonClicked;
                await Navigation.PushAsync(new ComposeMailContentPage());
            }
            catch (Exception)
            {
            }
            finally
            {
                btnCompose.Clicked += ComposeButtonClicked;
            }
        }

        private async void ItemSelected(object sender, EventArgs e)
        {
            try
            {
                // The row button's CommandParameter carries the message; a sender with any other
                // parameter is ignored.
                var item = (sender as Button)?.CommandParameter as RecievedMessagesModel;
                if (item == null)
                    return;
                if (_isEditMode)
                {
                    // Remove returns true only when the message was already selected, so a second
                    // tap on the same message deselects it.
                    if (_selectedMessages.Remove(item))
                    {
                        item.ImageURL = "Message_Deselected.png";
                    }
                    else
                    {
                        _selectedMessages.Add(item);
                        item.ImageURL = "Message_selected.png";
                    }
                    return;
                }
                // Only unread messages are marked: the server call comes first, then the local
                // flag and the counter are updated.
                if (item.IsUnRead)
                {
                    await new MessageDataAccess().SetMessageStatus(item.MessageID);
                    item.IsRead = true;
                    // The guard keeps the global unread count from going below zero.
                    if (Global.numberOfUnreadMessages > 0)
                        Global.numberOfUnreadMessages--;
                    MessageDataAccess.ShowUnreadMessageCount();
                }
                await Navigation.PushAsync(new ViewDetailContentPage(item, RECEIVED));
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"{nameof(ReceivedMessageListingContentView)}.{nameof(ItemSelected)} failed!");
            }
        }

        /// <summary>
        /// Loads the received messages; their number is kept in Settings.senderMessageCount, which
        /// ViewDetailContentPage compares with a recount to confirm a delete.
        /// </summary>
        public async Task ReceivedMessages()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // With no connection, the spinner is hidden before the alert is shown, and the
                // list is left as it was.
                if (!DataAccess.DataAccess.CheckConnection())
                {
                    DependencyService.Get<IProgressInterface>().Hide();
                    await Application.Current.MainPage.DisplayAlert("", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                    return;
                }
                var messages = await new MessageDataAccess().GetReceivedMessagesListing();
                // A null result keeps the previous list, selection and edit mode; finally still
                // hides the spinner.
                if (messages == null)
                    return;
                _receivedMessagesCollection = messages;
                // The newly fetched items replace the ones that were selected, so selection is
                // cleared and edit mode ends on every load.
                _selectedMessages.Clear();
                _isEditMode = false;
                Global.recievedMessagesCollection = messages;
                Settings.senderMessageCount = messages.Count;
                MessageDataAccess.ShowUnreadMessageCount();
                lblEmpty.IsVisible = messages.Count == 0;
                listViewReceivedMessage.IsVisible = messages.Count > 0;
                listViewReceivedMessage.ItemsSource = messages;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"{nameof(ReceivedMessages)} failed!");
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        /// <summary>
        /// Starts or ends edit mode: the bullets become selection circles, or arrows again.
        /// </summary>
        public void EditButtonClicked()
        {
            // Selection is cleared in both directions. Entering edit mode shows every bullet as an
            // unselected circle, and leaving it restores the arrows.
            _isEditMode = !_isEditMode;
            _selectedMessages.Clear();
            foreach (var item in _receivedMessagesCollection)
            {
                item.ImageURL = _isEditMode ? "Message_Deselected.png" : "Arrow.png";
            }
        }

        public async void DeleteButtonClickedForMultipleDeletion()
        {
            try
            {
                // With nothing selected there is no prompt and no server call.
                if (_selectedMessages.Count == 0)
                    return;
                if (!await Application.Current.MainPage.DisplayAlert(" ", "Do you want to delete the selected messages?", "Yes", "No"))
                    return;
                if (!DataAccess.DataAccess.CheckConnection())
                {
                    await Application.Current.MainPage.DisplayAlert("", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                    return;
                }
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // Selected ids are joined with commas, so messages 12 and 40 give "12,40".
                var model = new DeleteMessageModel { selectedIDs = string.Join(",", _selectedMessages.Select(x => x.MessageID)) };
                await DataAccess.DataAccess.DeleteMessageWebService(Constant.DELETE_MESSAGES, model);
                // Reloading shows the remaining messages and, through ReceivedMessages, clears the
                // selection and ends edit mode.
                await ReceivedMessages();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"{nameof(DeleteButtonClickedForMultipleDeletion)} failed!");
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        /// <summary>
        /// Replies to the (first) message picked in edit mode.
        /// </summary>
        public async void ReplyButtonClicked()
        {
            // With no selection nothing happens; otherwise the compose page opens in reply mode,
            // addressed to the first selected message's sender.
            var item = _selectedMessages.FirstOrDefault();
            if (item == null)
                return;
            await Navigation.PushAsync(new ComposeMailContentPage(true, item.SenderName, item.SenderID));
        }
    }
}
