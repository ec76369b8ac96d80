/*
 * Loads the received and sent messages, deletes the picked received messages and builds each list
 * row. Each loader always fetches and stores its collection, but it fills the list and header
 * button only when its own tab is active according to Global.isSentEnable. A failure is only
 * logged, and the finally block hides the progress indicator in every case. Deleting sends the
 * picked IDs, clears the selection and then reloads the received list. ChangeBullets switches the
 * row bullets between edit mode and normal mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BrabeBex.DataAccess;
using BrabeBex.Models;
using Serilog;
using Xamarin.Forms;

namespace BrabeBex.Presentation
{
    /// <summary>
    /// Loading, deleting and the list rows of the inbox view.
    /// </summary>
    public partial class MessageListingContentview
    {
        /// <summary>
        /// Because this is static, one value is shared by every instance of this view.
        /// </summary>
        public static bool shouldDisplayPage = true;

        /// <summary>
        /// IDs of the received messages picked in edit mode (or the one swiped away).
        /// </summary>
        List<string> _selectedIDs = new List<string>();

        async Task ReceiveMessages()
        {
            try
            {
                var messages = await new MessageDataAccess().GetReceivedMessagesListing();
                // A null result becomes an empty collection, so Count below never throws and the
                // empty text is shown instead.
                _receivedMessageCollection = messages ?? new ObservableCollection<RecievedMessagesModel>();
                // The global collection and unread count are updated even while the Sent tab is
                // active, before the early return that protects the list.
                Global.recievedMessagesCollection = _receivedMessageCollection;
                MessageDataAccess.ShowUnreadMessageCount();
                if (Global.isSentEnable)
                    return;
                isEmptyMessage = _receivedMessageCollection.Count == 0;
                listViewMessage.ItemsSource = _receivedMessageCollection;
                ShowListOrEmptyLabel(_noRecievedMessage);
                replyButton.IsVisible = true;
                // With no messages, Edit is disabled and its text is replaced by blanks.
                replyButton.IsEnabled = !isEmptyMessage;
                replyButton.Text = isEmptyMessage ? "  " : "Edit";
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(ReceiveMessages)} failed!");
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        async Task SentMessages()
        {
            try
            {
                var messages = await new MessageDataAccess().GetSentMessagges();
                _sentMessagesCollection = messages ?? new ObservableCollection<MessageListingModel>();
                if (!Global.isSentEnable)
                    return;
                isEmptyMessage = _sentMessagesCollection.Count == 0;
                listViewMessage.ItemsSource = _sentMessagesCollection;
                ShowListOrEmptyLabel(_noSentMessage);
                // The Sent tab has no edit mode, so the header button is hidden.
                replyButton.IsVisible = false;
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(SentMessages)} failed!");
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        void ShowListOrEmptyLabel(string emptyText)
        {
            // While a message is open in the detail pane, which covers the same region, list and
            // empty-label visibility are left unchanged.
            if (DetailContentView.IsVisible)
                return;
            emptyLabel.Text = emptyText;
            emptyLabel.IsVisible = isEmptyMessage;
            listViewMessage.IsVisible = !isEmptyMessage;
        }

        /// <summary>
        /// Deletes the selected received messages, then reloads the received list.
        /// </summary>
        async Task DeleteMessage()
        {
            try
            {
                if (_selectedIDs.Count == 0)
                    return;
                // The IDs are sent as one comma-joined string: for example, "12" and "15" become
                // "12,15".
                var model = new DeleteMessageModel { selectedIDs = string.Join(",", _selectedIDs) };
                await DataAccess.DataAccess.DeleteMessageWebService(Constant.DELETE_MESSAGES, model);
                // This is reached only after the call returns. If it throws, the catch skips the
                // clearing and the selection remains.
                _selectedIDs.Clear();
                _recieveData.Clear();
                // Reloading removes the deleted rows and resets the Edit button for the new count.
                await ReceiveMessages();
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(DeleteMessage)} failed!");
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        /// <summary>
        /// Sets the bullet of every received row: the selection circles in edit mode, the arrow
        /// otherwise (which also drops the selection).
        /// </summary>
        void ChangeBullets(string img)
        {
            // An exact match on the arrow image means edit mode is ending, so the selection is
            // dropped even when the collection is null.
            if (img == "Arrow.png")
            {
                _selectedIDs.Clear();
                _recieveData.Clear();
            }
            if (_receivedMessageCollection == null)
                return;
            foreach (var item in _receivedMessageCollection)
            {
                // Each row's bullet image is bound to ImageURL, so this is what changes the
                // picture in the list.
                item.ImageURL = img;
            }
        }

        /// <summary>
        /// Shows again the message opened before the compose view (kept in Global).
        /// </summary>
        void SetDetailData()
        {
            // The label reads "To:" for a sent message and "From:" for a received one.
            fromLabel.Text = Global.isSentEnable ? "To:" : "From:";
            fromLabelValue.Text = Global.name;
            subjectLabelValue.Text = Global.subject;
            dateLabel.Text = Global.dateString;
            message.Text = Global.detail;
            ComposeButton.IsVisible = false;
        }

        /// <summary>
        /// Row of the message list (received or sent): bullet, sender, subject, date, unread dot
        /// and, for received messages, a swipe "Delete" action.
        /// </summary>
        class go
        {
            public object[] parentValues;
            public MessageListingContentview root;

            /// <summary>
            /// Called by the list's DataTemplate for each row. The three columns hold the text in
            /// the remaining width, the unread dot at its own size and the bullet in a fixed
            /// 30-unit column.
            /// </summary>
            public object LoadDataTemplate()
            {
                var grid = new Grid { Padding = new Thickness(20, 15) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

                var texts = new StackLayout { Spacing = 2 };
                var sender = new Label { FontFamily = (string)Application.Current.Resources["FontRegular"], FontAttributes = FontAttributes.Bold, TextColor = Color.Black };
                // Bindings name properties as strings that are resolved against each row's item,
                // so every item must expose SenderName, Subject and DateString.
                sender.SetBinding(Label.TextProperty, "SenderName");
                var subject = new Label { FontFamily = (string)Application.Current.Resources["FontRegular"], TextColor = Color.Gray, LineBreakMode = LineBreakMode.TailTruncation };
                subject.SetBinding(Label.TextProperty, "Subject");
                var date = new Label { FontFamily = (string)Application.Current.Resources["FontRegular"], TextColor = Color.Gray, FontSize = 12 };
                date.SetBinding(Label.TextProperty, "DateString");
                texts.Children.Add(sender);
                texts.Children.Add(subject);
                texts.Children.Add(date);
                grid.Children.Add(texts, 0, 0);

                // A corner radius of 6 on a 12 by 12 box draws a circle, which shows only while
                // IsUnRead is true.
                var unread = new BoxView { Color = Color.FromHex("#2E63F5"), CornerRadius = 6, WidthRequest = 12, HeightRequest = 12, VerticalOptions = LayoutOptions.Center };
                unread.SetBinding(VisualElement.IsVisibleProperty, "IsUnRead");
                grid.Children.Add(unread, 1, 0);

                var bullet = new Image { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, HeightRequest = 20 };
                bullet.SetBinding(Image.SourceProperty, "ImageURL");
                grid.Children.Add(bullet, 2, 0);

                var cell = new ViewCell { View = grid };
                var delete = new MenuItem { Text = "Delete", IsDestructive = true };
                // Binding to "." passes the row's own item as the parameter, so the delete handler
                // knows which message was swiped.
                delete.SetBinding(MenuItem.CommandParameterProperty, ".");
                delete.Clicked += root.DeleteButtonClickedBySwipe;
                cell.ContextActions.Add(delete);
                // The handlers are on root, the owning view, so every row reports to that same
                // instance.
                cell.BindingContextChanged += root.Handle_BindingContextChangedView;
                return cell;
            }
        }
    }
}
