using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using BrabeBex.DataAccess;
using BrabeBex.Interfaces;
using BrabeBex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace BrabeBex.Presentation.DashBoardPages.Messgaes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardMessageDetailPage
    {
        public bool IsFromContactsList { get; set; } = false;
        Conversation _conversation = new Conversation();
        ChatListingMessages _listingMessages = new ChatListingMessages();
        public DashboardMessageDetailPage()
        {
            InitializeComponent();
        }

        public DashboardMessageDetailPage(Conversation ob)
        {
            InitializeComponent();
            customNavView.TitleTest = ob.RecipientName;
            customNavView.OnLeftButtonTapped += CancelButtonClicked;
            _conversation = ob;

            if (_conversation.IsUnreadCountVisible)
            {
                // Not awaited, so AssignData runs while the read request is still in progress.
                // Only unread IDs are sent, comma-joined, e.g. "12,15".
                ReadAllMessages();
            }
            AssignData();
            listviewMessages.RefreshCommand = new Command(async () =>
            {
                listviewMessages.IsRefreshing = true;
                _listingMessages = await new MessageDataAccess().RefreshMessageDetails(_conversation.RecipientId);
                if (_listingMessages != null)
                    listviewMessages.ItemsSource = _listingMessages.MessagesModel.OrderBy(x => x.MessageDate);
                listviewMessages.IsRefreshing = false;
            });
            ScrollListToBottom(pageLoad: true);
        }

        /// <summary>
        /// Entry Point from Contacts List
        /// </summary>
        public DashboardMessageDetailPage(string name, string ID, bool isFromContactsList = false)
        {
            InitializeComponent();
            IsFromContactsList = isFromContactsList;
            customNavView.TitleTest = name;
            customNavView.OnLeftButtonTapped += CancelButtonClicked;

            // This shows cached messages first. The unawaited LoadMessagesAsync then replaces them
            // with the server copy.
            LoadMessageData(name,ID);
            listviewMessages.RefreshCommand = new Command(async () => await LoadMessagesAsync());
            LoadMessagesAsync();
            ScrollListToBottom(pageLoad: true);
            }

        private async Task LoadMessagesAsync()
        {
            listviewMessages.IsRefreshing = true;
            _listingMessages = await new MessageDataAccess().RefreshMessageDetails(_conversation.RecipientId);
            if (_listingMessages != null)
                listviewMessages.ItemsSource = _listingMessages.MessagesModel.OrderBy(x => x.MessageDate);
            listviewMessages.IsRefreshing = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (IsFromContactsList)
            {
                Device.BeginInvokeOnMainThread(async () => 
                {
                    // Only when opened from the contacts list. The entry is focused on the main
                    // thread after a 250 ms delay.
                    await Task.Delay(250);
                    Entry1.Focus();
                });
            }
        }

        private void AssignData()
        {
            if (_conversation != null)
            {
                if (_conversation.RecipientId == -1)
                {
                    // Whether the reply bar shows depends on configuration: one setting for the
                    // school office, another for teachers.
                    gridKeyBoard.IsVisible = Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool;
                }
                else
                {
                    gridKeyBoard.IsVisible = Global.ConfigurationData.MCASClassListPanelPopupAllowMessageTeacherDirectly;
                }

                if (!Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool)
                    listviewMessages.Margin = new Thickness(0, 0, 0, 50);

                if (_conversation.Messages != null)
                {
                    _listingMessages.MessagesModel = new System.Collections.ObjectModel.ObservableCollection<Messages>(_conversation.Messages);
                }
                // If Messages is null, the existing MessagesModel is shown as it is.
                listviewMessages.ItemsSource = _listingMessages.MessagesModel.OrderBy(x => x.MessageDate);
            }
        }

        private void LoadMessageData(string name, string ID)
        {
            _conversation.RecipientName = name;
            // A non-numeric ID throws FormatException, and a null ID gives 0.
            _conversation.RecipientId = Convert.ToInt32(ID);

            if (Global.CachedListOfConversations.Count > 0)
            {
                foreach (var data in Global.CachedListOfConversations)
                {
                    // The cached conversation replaces the one built from name and ID, so its name
                    // and unread state are used.
                    if (data.RecipientId == Convert.ToInt32(ID))
                    {
                        _conversation = data;
                        foreach (var messg in data.Messages)
                        {
                            messg.AssignAdditionalProperties(data.RecipientName);
                        }
                        break;
                    }
                }
            }
            if (_conversation.IsUnreadCountVisible)
            {
                ReadAllMessages();
            }

            AssignData();
        }

        async void CancelButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        void HideKeyboard(object sender, System.EventArgs e)
        {
            Entry1.Unfocus();
        }

        void StartMessageTyping(object sender, System.EventArgs e)
        {
            Entry1.Focus();
            ScrollListToBottom();
        }

        public async void EndMessageTyping(object sender, System.EventArgs e)
        {
            Entry inputText = (Entry)sender;
            try
            {
                if (!string.IsNullOrEmpty(inputText.Text))
                {
                    await SendMessage();
                }
            }
            catch (Exception ex) { Console.WriteLine(ex); }
            // This runs after SendMessage refocuses the entry, so the keyboard is closed after
            // Completed.
            Entry1.Unfocus();
        }

        async void Button_Clicked(object sender, System.EventArgs e)
        {
           await SendMessage();
        }

        void ListViewMessages_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            var senderForList = sender as ListView;
            if (senderForList != null)
                senderForList.SelectedItem = null;
        }

        async Task SendMessage()
        {
            try
            {
                // Blocks a second tap while the send is awaited. The finally block turns it back
                // on even when sending fails.
                sendMessage.IsEnabled = false;
                var msgText = Entry1.Text;

                // Empty or whitespace-only text is not sent, and the entry keeps it.
                if (!string.IsNullOrEmpty(msgText) && !string.IsNullOrWhiteSpace(msgText))
                {
                    MessageDataAccess msgData = new MessageDataAccess();
                    Messages newMessage = new Messages()
                    {
                        MessageId = 0,
                        Subject = msgText.Count() <= 15 ? msgText : msgText.Substring(0, 15),
                        Message = msgText,
                        MessageFormattedString = msgData.FormatURLString(msgText),
                        Mode = 1,
                        MessageDate = DateTimeOffset.Now,
                        RecipientName = _conversation.RecipientName,
                        ShowMessageDetails = true,
                        AttachmentID = 0,
                    };
                    // RecipientId -1 is the school office conversation, which has its own send
                    // call.
                    bool isSent;
                    if (_conversation.RecipientId == -1)
                    {
                        isSent = await msgData.SendSchoolMessage(newMessage);
                    }
                    else
                    {
                        isSent = await msgData.SendMessage(newMessage,_conversation.RecipientId.ToString());
                    }
                    if (!isSent)
                    {
                        await Application.Current.MainPage.DisplayAlert(" ", "Message not sent", "OK");
                        return;
                    }
                    // The text is cleared only after a send succeeds. If the send fails, the
                    // typed text stays for a retry.
                    Entry1.Text = "";
                    sendMessage.IsEnabled = true;
                    if (_listingMessages == null)
                    {
                        _listingMessages = await new MessageDataAccess().RefreshMessageDetails(_conversation.RecipientId);
                    }
                    else
                    {
                        // The message is added locally instead of reloaded. MessageDate is now, so
                        // it sorts last.
                        _listingMessages.MessagesModel.Add(newMessage);
                    }
                    // OrderBy makes a sorted snapshot, so adding to MessagesModel doesn't update
                    // the list. It must be reassigned to show the new message.
                    listviewMessages.ItemsSource = _listingMessages.MessagesModel.OrderBy(x => x.MessageDate);
                    Entry1.Focus();
                    ScrollListToBottom();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                sendMessage.IsEnabled = true;
            }
        }

        async void ScrollListToBottom(bool pageLoad=false)
        {
            // Callers don't await this async void method, so the scroll runs after the constructor
            // returns and the list has been assigned.
            await Task.Delay(500);
            try
            {
                if (listviewMessages == null) return;
                // ItemsSource must already be set. If it is null, Cast throws and the exception is
                // only logged, so no scroll or focus happens.
                var lastItem = listviewMessages.ItemsSource.Cast<object>().LastOrDefault();
                // Scrolls to the same last item twice: first at once without animation, then again
                // animated 500 ms later.
                listviewMessages.ScrollTo(lastItem, position: ScrollToPosition.Start, false);
                await Task.Delay(500);
                listviewMessages.ScrollTo(lastItem, position: ScrollToPosition.Start, true);
                if (pageLoad)
                {
                    // Uses the same rules as AssignData, so the entry only gets focus when the
                    // reply bar is shown.
                    if ((_conversation.RecipientId == -1
                            && Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool)
                        || (_conversation.RecipientId > 0
                            && Global.ConfigurationData.MCASClassListPanelPopupAllowMessageTeacherDirectly))
                    {
                        Entry1.Focus();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        async void ReadAllMessages()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var messageList = new System.Collections.Generic.List<string>();
                foreach (var msg in _conversation.Messages)
                {
                    if (!msg.IsRead)
                    {
                        messageList.Add(msg.MessageId.ToString());
                    }
                }
                if (messageList.Count > 0)
                {
                    var msgData = new MessageDataAccess();
                    await msgData.ReadAllMessages(string.Join(",", messageList));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        async void LoadMessageAttachment(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<IHideKeyBoard>().DismissKeyboard();
                // Every tap recognizer in the row passes the row's Messages object as
                // CommandParameter.
                var data = ((TappedEventArgs)e).Parameter as Messages;
                Global.Permission();
                // AttachmentID 0 means no attachment, and the paperclip is hidden for it too.
                if (data.AttachmentID > 0)
                {
                    DependencyService.Get<IProgressInterface>().Show("Loading...");
                    var attachment = await new MessageDataAccess().GetMessageAttahmentData(data.AttachmentID);
                    string filePath = attachment;
                    try
                    {
                        // If the external opener throws, the document opens in the in-app viewer
                        // page instead.
                        DependencyService.Get<IDocumentOpener>().OpenDocument(filePath, data.Message);
                    }
                    catch (Exception)
                    {
                        //if opening with external app fails, open with internal app
                        await Navigation.PushAsync(new ViewDocumentContentPage(filePath, data.Message, false));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to App Center, not the console.
                Crashes.TrackError(ex);
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }

}
