/*
 * Builds a compose-message panel where the user picks a recipient from a server-supplied list, or
 * gets one preset by the caller, then enters a subject and body and posts the message. The list is
 * loaded by CreateTable, which checks connectivity and then calls recieverListing to fill
 * teacherListView. On send, the code counts the user's sent messages before and after the post. It
 * treats the send as successful only when that count rose by exactly one. Leaving the panel
 * replaces this view's Content with a message listing view, and both constructors set several
 * Global flags and the static shouldDisplayPage.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using CustomEntryPCL;
using Xamarin.Forms;
using static Xamarin.Forms.Internals.Profile;
using Xamarin.Forms.Xaml;
using BrabeBex.Models;
using BrabeBex.Helpers;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using BrabeBex.DataAccess;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Framework.WebServices;
using Framework.Logging;
using Microsoft.AppCenter.Crashes;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComposeMailContentView : ContentView
    {
        /// <summary>
        /// Static, so one value is shared by every instance. Both constructors set it to true, and
        /// nothing in this class sets it back.
        /// </summary>
        public static bool shouldDisplayPage = false;
        bool _isNotificationComes = false;
        /// <summary>
        /// Sizes of the Sent folder taken after and before a post. SendButtonPressed compares them
        /// to decide whether the message went out.
        /// </summary>
        int _numberOfSendMessages = 0, _numberOfOldMessages = 0;
        /// <summary>
        /// Deserialized from stored settings each time an instance is created. Only SchoolName is
        /// used, as the display name of the list entry whose TeacherID is 0.
        /// </summary>
        private SchoolDetailsModel _selectedSchoolInfo = JsonConvert.DeserializeObject<SchoolDetailsModel>(Helpers.Settings.SelectedSchoolDetails);
        bool isDetailContentView;
        string message = "";
        /// <summary>
        /// Starts empty. At send time a non-empty value replaces the dropdown selection, so a
        /// recipient fixed by the caller wins over any pick from the list.
        /// </summary>
        string recipientID = "";
        ObservableCollection<TeacherListingModel> _result;
        /// <summary>
        /// Filled when the user taps an entry in teacherListView.
        /// </summary>
        string _selectedTeacherID = "";
        /// <summary>
        /// With no preset recipient, the recipient must come from the dropdown. The dropdown is
        /// therefore shown and the list is loaded at once.
        /// </summary>
        public ComposeMailContentView()
        {
            InitializeComponent();
            Global.isComposeMailContentViewOpened = true;
            Global.isComposeMailContentViewComesFromDetailPage = false;
            shouldDisplayPage = true;


            if (Device.RuntimePlatform == Device.Android)
            {
                // Only Android shrinks the close button; other platforms keep the XAML scale.
                btnCross.Scale = 0.8;


            }


            ViewAnimation.AnimateAsync(this);
            SetProperties();
            Global.isNewMessageSend = false;

            dropDownButton.IsVisible = true;
            dropDownImage.IsVisible = true;

            CreateTable();
        }
        /// <summary>
        /// Opens with a known recipient. When isDetailContentView is true, it hides the dropdown
        /// and fills in the name and ID. This constructor never calls CreateTable.
        /// </summary>
        public ComposeMailContentView(bool isDetailContentView, string recepientname, string recepientID, bool isNotificationComes = false)
        {
            InitializeComponent();
            Global.isComposeMailContentViewOpened = true;
            Global.isComposeMailContentViewComesFromDetailPage = true;
            shouldDisplayPage = true;

            ViewAnimation.AnimateAsync(this);
            SetProperties();
            Global.isNewMessageSend = false;

            if (isDetailContentView)
            {
                this.isDetailContentView = true;
                dropDownButton.IsVisible = false;
                dropDownImage.IsVisible = false;
                EntryTo.Text = recepientname;
                recipientID = recepientID;



            }
            // Kept so that closing returns to the general listing instead of the detail listing.
            _isNotificationComes = isNotificationComes;
        }
        /// <summary>
        /// Sets the header per platform. iOS gets a 44-unit light bar with a centered title; other
        /// platforms get a 56-unit colored bar with a start-aligned white title.
        /// </summary>
        void SetProperties()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                NavigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                NavigationGrid.HeightRequest = 44;
                pinLabel.HorizontalOptions = LayoutOptions.Center;
                pinLabel.TextColor = Color.FromHex("#E75158");
            }
            else
            {
                NavigationGrid.BackgroundColor = Color.FromHex("#E75158");
                NavigationGrid.HeightRequest = 56;
                pinLabel.TextColor = Color.White;
                pinLabel.HorizontalOptions = LayoutOptions.Start;
            }

        }
        /// <summary>
        /// Turns away the signed-in user as recipient: it clears recipientID, shows an alert, and
        /// returns to the listing that matches how the view was opened. Any other ID is stored and
        /// the recipient list is reloaded.
        /// </summary>
        async void CheckUser(string recepientID)
        {
            if (recepientID == Helpers.Settings.userID)
            {
                this.recipientID = null;
                await Application.Current.MainPage.DisplayAlert(" ", "You can not send message to yourself", "OK");
                if (isDetailContentView)
                {
                    Content = new MessageListingContentview(true);
                }
                else
                {
                    Content = new MessageListingContentview();
                }
            }
            else
            {
                this.recipientID = recepientID;
                CreateTable();
            }
        }

        /// <summary>
        /// Moves focus to the message body when the entry wired to this handler completes.
        /// </summary>
        void Handle_Completed(object sender, System.EventArgs e)
        {
            messageBodyEntry.Focus();
        }

        /// <summary>
        /// The notification flag is checked first. When both flags are true, the parameterless
        /// listing is shown, not the detail listing.
        /// </summary>
        void Handle_Clicked(object sender, System.EventArgs e)
        {
            if (_isNotificationComes)
            {
                Content = new MessageListingContentview();
            }
            else if (isDetailContentView)
            {
                Content = new MessageListingContentview(true);
            }
            else
            {
                Content = new MessageListingContentview();

            }


        }

        /// <summary>
        /// Stores the chosen item's ID and name in the To field, then collapses both the list and
        /// its scroll container.
        /// </summary>
        void Handle_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            var ncontroller = e.SelectedItem as TeacherListingModel;
            _selectedTeacherID = ncontroller.TeacherID;
            EntryTo.Text = ncontroller.TeacherName;
            teacherListView.IsVisible = false;
            teacherListingScrollView.IsVisible = false;
        }

        void DropDownButton(object sender, System.EventArgs e)
        {
            // Each visibility is flipped on its own, so the two stay in step only while they start
            // out equal.
            teacherListingScrollView.IsVisible = !teacherListingScrollView.IsVisible; ;
            teacherListView.IsVisible = !teacherListView.IsVisible;
        }
        /// <summary>
        /// Loads the list only when a connection exists; without one, the user just sees an alert.
        /// </summary>
        protected async void CreateTable()
        {
            if (DataAccess.DataAccess.CheckConnection())
            {
                {
                    recieverListing();

                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
            }


        }
        public async void recieverListing()
        {
            // A fresh collection on each call, so loading again does not duplicate entries.
            _result = new ObservableCollection<TeacherListingModel>();

            string tokenResult = await DataAccess.DataAccess.GetToken(false);
            if (tokenResult != null)
            {
                string webServiceurl = Constant.TEACHER_LISTING + Helpers.Settings.userID;
                JObject data = await DataAccess.DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(webServiceurl, tokenResult, "");
                // Rows are read only when the response has a "Table" key. Otherwise ItemsSource is
                // left as it was, and the progress indicator is not hidden here.
                JToken jToken = data.GetValue("Table");
                if (jToken != null)
                {
                    DependencyService.Get<IProgressInterface>().Hide();
                    foreach (JObject item in jToken)
                    {
                        int teacherID = (int)item.GetValue("TeacherID");
                        string teacherName = "";
                        // Configuration flags filter each row. A TeacherID of 0 is listed under
                        // the school's name only when contacting the school is enabled. Any other
                        // ID is listed only when messaging teachers directly is allowed.
                        if (teacherID == 0)
                        {
                            if (!Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool)
                                continue;
                            teacherName = _selectedSchoolInfo.SchoolName;
                        }
                        else
                        {
                            if (!Global.ConfigurationData.MCASClassListPanelPopupAllowMessageTeacherDirectly)
                                continue;
                            teacherName = (string)item.GetValue("TeacherName");
                        }

                        // The ID is read again as a string from the same field, since the model
                        // keeps IDs as text.
                        TeacherListingModel teacher = new TeacherListingModel() { TeacherID = (string)item.GetValue("TeacherID"), TeacherName = teacherName };
                        _result.Add(teacher);
                    }
                    int countOField = _result.Count;

                    // The list is sized to 45 units per row so it shows every entry; for example,
                    // 4 entries give a height of 180.
                    teacherListView.HeightRequest = 45 * countOField;
                    teacherListView.ItemsSource = _result;
                    teacherListView.IsRefreshing = false;
                }
            }
            else
            {
                _result.Clear();
                teacherListView.ItemsSource = _result;
            }

        }
        async void SendButtonPressed(object sender, System.EventArgs e)
        {
            try
            {
                // The button stays disabled while sending so a double tap cannot post twice. The
                // finally block turns it back on on every path, including exceptions.
                sendButton.IsEnabled = false;

                // The checks run in order and only the first failure is reported. For example, a
                // blank subject together with an over-long body shows only the subject message.
                // Whitespace-only subjects and bodies are rejected as empty.
                if (string.IsNullOrEmpty(EntryTo.Text))
                {
                    message = "Please enter the recipient field";
                }
                else if (string.IsNullOrEmpty(subjectEntry.Text) || string.IsNullOrWhiteSpace(subjectEntry.Text))
                {
                    message = "Please enter the subject field";
                }
                else if (subjectEntry.Text.Length > 250)
                {
                    message = "Subject should not greater than 250 characters";
                }
                else if (string.IsNullOrEmpty(messageBodyEntry.Text) || string.IsNullOrWhiteSpace(messageBodyEntry.Text))
                {
                    message = "Please enter the message field";
                }
                else if (messageBodyEntry.Text.Length > 8000)
                {
                    message = "Message should not greater than 8000 characters";
                }
                else
                {
                    message = "";
                }
                // An empty message means every check passed.
                if (message != "")
                {
                    await Application.Current.MainPage.DisplayAlert(" ", message, "OK");

                }
                else
                {
                    // Every path after Show reaches Hide, including a lost connection or a
                    // missing token, so the progress indicator does not stay on screen.
                    DependencyService.Get<IProgressInterface>().Show("Loading...");

                    {


                        if (BrabeBex.DataAccess.DataAccess.CheckConnection())
                        {
                            // Takes the baseline Sent count before posting, so the count after the
                            // post can be compared with it.
                            await IsOldSend();
                            string tokenResult = await DataAccess.DataAccess.GetToken(false);
                            if (tokenResult != null)
                            {
                                // A preset recipient overrides whatever the dropdown selected.
                                if (recipientID != "")
                                    _selectedTeacherID = recipientID;
                                ComposeMessageModel newMessage = new ComposeMessageModel
                                { senderID = Helpers.Settings.userID, recipientID = _selectedTeacherID, messageSubject = subjectEntry.Text, messageBody = messageBodyEntry.Text };

                                // The post's result is not inspected; success is inferred only
                                // from the Sent counts that follow.
                                await DataAccess.DataAccess.postRequestWebService_rawContentType(Constant.SEND_SCHOOL_MESSAGE, newMessage);
                                if (BrabeBex.DataAccess.DataAccess.CheckConnection())
                                {
                                    await IsSend();
                                }
                                else
                                {
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
                                }
                                // For example, 5 sent before and 6 after means the new message
                                // arrived, so the success popup is shown. Any other difference,
                                // including no change, reports that the message was not sent.
                                if (_numberOfSendMessages == _numberOfOldMessages + 1)
                                {
                                    Global.isNewMessageSend = true;
                                    DependencyService.Get<IProgressInterface>().Hide();
                                    Console.WriteLine("success");
                                    MessageSentAlertView messageSentAlert = new MessageSentAlertView();
                                    // When the popup closes, Page_Disappearing switches this view
                                    // to the message listing.
                                    messageSentAlert.Disappearing += Page_Disappearing;

                                    await PopupNavigation.PushAsync(messageSentAlert, true);

                                }
                                else
                                {
                                    DependencyService.Get<IProgressInterface>().Hide();
                                    Console.WriteLine("success");
                                    await Application.Current.MainPage.DisplayAlert(" ", "Message not sent", "OK");

                                }

                            }
                            else
                            {
                                DependencyService.Get<IProgressInterface>().Hide();
                            }

                        }
                        else
                        {
                            DependencyService.Get<IProgressInterface>().Hide();
                            await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
                        }



                    }

                }
            }
            catch (Exception)
            {
                DependencyService.Get<IProgressInterface>().Hide();
                await Application.Current.MainPage.DisplayAlert(" ", "Message not sent", "OK");
            }
            finally
            {
                sendButton.IsEnabled = true;
            }
        }
        /// <summary>
        /// Always opens the parameterless listing, however this view was opened.
        /// </summary>
        private void Page_Disappearing(object sender, EventArgs e)
        {
            MessageListingContentview messageListing = new MessageListingContentview();
            Content = messageListing;
        }
        /// <summary>
        /// Recounts the Sent folder after a post. The count is reset to 0 first, so a response
        /// without "Table" leaves it at 0. Returns whether the table was present.
        /// </summary>
        public async Task<bool> IsSend()
        {
            _numberOfSendMessages = 0;
            string tokenResult = await DataAccess.DataAccess.GetToken(false);
            {
                string webServiceurl = Constant.FIND_MESSAGES + Helpers.Settings.userID + "/Sent";
                JObject data = await DataAccess.DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(webServiceurl, tokenResult, "");
                JToken jToken = data.GetValue("Table");
                if (jToken != null)
                {

                    foreach (JObject item in jToken)
                    {
                        _numberOfSendMessages++;
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same query as IsSend, but stores the result as the baseline in _numberOfOldMessages
        /// before the post.
        /// </summary>
        public async Task<bool> IsOldSend()
        {
            _numberOfOldMessages = 0;
            string tokenResult = await DataAccess.DataAccess.GetToken(false);
            {
                string webServiceurl = Constant.FIND_MESSAGES + Helpers.Settings.userID + "/Sent";
                JObject data = await DataAccess.DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(webServiceurl, tokenResult, "");
                JToken jToken = data.GetValue("Table");
                if (jToken != null)
                {

                    foreach (JObject item in jToken)
                    {
                        _numberOfOldMessages++;
                    }

                    return true;

                }

            }
            return false;
        }
    }

}
