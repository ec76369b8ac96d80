/*
 * Lets the user write a message to a teacher or to the school and send it through a web service,
 * then checks delivery by counting the user's Sent messages before and after the post. The
 * parameterless constructor shows a recipient dropdown and fills it through CreateTable and
 * recieverListing. The reply constructor fixes the recipient instead. SendButtonPressed validates
 * the fields, calls IsOldSend for a baseline count, posts the message, then calls IsSend. Exactly
 * one extra sent message counts as success, so the two counters and the recipient id fields are
 * state shared across these methods.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using BrabeBex.Models;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;

namespace BrabeBex.Presentation.DashBoardPages.Messgaes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComposeMailContentPage : ContentPage
    {
        /// <summary>
        /// Recipient list bound to teacherListView; rebuilt from scratch on each recieverListing
        /// call.
        /// </summary>
        private ObservableCollection<TeacherListingModel> _result;
        private bool _isNotificationComes = false;
        private bool isDetailContentView;
        /// <summary>
        /// Sent-folder count taken before posting; success means _numberOfSendMessages equals this
        /// plus one.
        /// </summary>
        private int _numberOfOldMessages = 0;
        private int _numberOfSendMessages = 0;
        /// <summary>
        /// Read from saved settings when the page is built; supplies the display name for the
        /// school entry (TeacherID 0).
        /// </summary>
        private SchoolDetailsModel _selectedSchoolInfo = JsonConvert.DeserializeObject<SchoolDetailsModel>(BrabeBex.Helpers.Settings.SelectedSchoolDetails);
        /// <summary>
        /// Set by a dropdown selection; replaced by recipientID before sending when a reply
        /// recipient exists.
        /// </summary>
        private string _selectedTeacherID = "";
        /// <summary>
        /// Empty unless the reply constructor set it; when non-empty it takes precedence over the
        /// dropdown choice.
        /// </summary>
        private string recipientID = "";
        /// <summary>
        /// Validation result; an empty string means every check passed.
        /// </summary>
        private string message = "";
        //**** calling master detail page****\\
        DashboardMasterDetailPage _page = (Global.bottomBarPage.Children[0] as DashboardMasterDetailPage);
        /// <summary>
        /// New-message mode: shows the dropdown and wires selection and send. CreateTable starts
        /// loading recipients without the constructor waiting for it.
        /// </summary>
        public ComposeMailContentPage()
        {
            InitializeComponent();
            
            dropDownButton.IsVisible = true;
            dropDownImage.IsVisible = true;
            teacherListView.ItemSelected += Handle_ItemSelected;
            sendButton.Clicked += SendButtonPressed;
            CreateTable();
        }
        /// <summary>
        /// Reply mode: the name and id are applied and the dropdown hidden only when
        /// isDetailContentView is true. This path neither hooks ItemSelected nor loads the
        /// recipient list.
        /// </summary>
        public ComposeMailContentPage(bool isDetailContentView, string recepientname, string recepientID,bool isNotificationComes = false)
        {
            InitializeComponent();            

            sendButton.Clicked += SendButtonPressed;
            if (isDetailContentView)
            {
                this.isDetailContentView = true;
                dropDownButton.IsVisible = false;
                dropDownImage.IsVisible = false;
                EntryTo.Text = recepientname;
                this.recipientID = recepientID;
                Title = "Reply";
            }
            this._isNotificationComes = isNotificationComes;            
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so toolbar items are stripped again after returning to
            // this page.
            Global.RemoveToolBarItemFromMasterDEtailPage();
        }

        /*****************  Called when option from dropdown is selected
         * and load the value of that option which is selected into the
         * to entry*********************************************/



        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Copies the chosen recipient's id and name into the page, then closes both list
            // containers.
            TeacherListingModel item = e.SelectedItem as TeacherListingModel;
            this._selectedTeacherID = item.TeacherID;
            this.EntryTo.Text = item.TeacherName;
            teacherListView.IsVisible = false;
            teacherListingScrollView.IsVisible = false;
        }


        async void SendButtonPressed(object sender, EventArgs e)
        {
            try
            {
                // Disabled for the whole send so repeated taps cannot start a second post; the
                // finally block re-enables it on every outcome.
                sendButton.IsEnabled = false;
                /****************  To make sure before sending the message
                 *  that entry fields cant be empty and the subject and
                 *  message stay within their character limits   ****************************/

                if (string.IsNullOrEmpty(EntryTo.Text))
                {
                    message = "Please enter the recipient field";
                }
                else if (string.IsNullOrEmpty(subjectEntry.Text) || string.IsNullOrWhiteSpace(subjectEntry.Text))
                {
                    message = "Please enter the subject field";
                }
                else if (subjectEntry.Text.Length>250)
                {
                    message = "Subject should not greater than 250 characters";
                }
                else if (string.IsNullOrEmpty(messageBodyEntry.Text) || string.IsNullOrWhiteSpace(messageBodyEntry.Text))
                {
                    message = "Please enter the message field";
                }
                else if (messageBodyEntry.Text.Length>8000)
                {
                    message = "Message should not greater than 8000 characters";
                }
                else
                {
                    message = "";
                }
                // Only the first failing check sets the message. For example, a 251-character
                // subject with an empty body reports the subject limit.
                if (message != "")
                {
                    await Application.Current.MainPage.DisplayAlert(" ", message, "OK");
                }
                else
                {
                    // Every exit from this branch hides the progress indicator again: success,
                    // failure, no connection or exception.
                    DependencyService.Get<IProgressInterface>().Show("Loading...");
                    if (DataAccess.DataAccess.CheckConnection())
                    {
                        // Baseline count of sent messages; the bool result is ignored. If the
                        // response has no Table, the baseline is 0.
                        await IsOldSend();
                            string token = await DataAccess.DataAccess.GetToken(false);
                            if (token != null)
                            {
                                    // A reply recipient overrides whatever was picked in the
                                    // dropdown.
                                    if (recipientID != "")
                                    {
                                        _selectedTeacherID = recipientID;
                                    }
                                    ComposeMessageModel _composeMessageModel = new ComposeMessageModel
                                    {
                                    senderID = Helpers.Settings.userID,
                                    recipientID = this._selectedTeacherID,
                                    messageSubject = subjectEntry.Text,
                                    messageBody = messageBodyEntry.Text,
                                    };

                                /********** Calling webservice to send message *********/
                                await DataAccess.DataAccess.postRequestWebService_rawContentType(Constant.SEND_SCHOOL_MESSAGE, _composeMessageModel);
                                // Connectivity is rechecked after posting. If it was lost, IsSend
                                // is skipped and the comparison below uses whatever
                                // _numberOfSendMessages held from an earlier send.
                                if (DataAccess.DataAccess.CheckConnection())
                                {
                                // Example: 7 sent messages before and 8 after gives success; 7 and
                                // 7 means the post left no new entry and is reported as not sent.
                                await IsSend();
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
                                }
                            
                            /*************** Return the no of send messages ************************/
                            if (_numberOfSendMessages == _numberOfOldMessages + 1)
                                {
                                    /****************** Hiding the loader bar    ********** */
                                    DependencyService.Get<IProgressInterface>().Hide();
                                    Console.WriteLine("success");
                                    /************ calling custom alert view when message sent */
                                    MessageSentAlertView page = new MessageSentAlertView();
                                    // The Disappearing handler is attached after the popup is
                                    // shown; when the popup closes, Page_Disappearing pops this
                                    // compose page.
                                    await PopupNavigation.PushAsync(page,true);                                   
                                    page.Disappearing += Page_Disappearing;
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
                                await Application.Current.MainPage.DisplayAlert(" ", "Message not sent", "OK");
                            }

                    }
                    else
                    {
                        DependencyService.Get<IProgressInterface>().Hide();
                        await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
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
        /// Leaves the compose page once the sent-confirmation popup goes away.
        /// </summary>
        private async void Page_Disappearing(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /***********  Called when dropdown button pressed ************/
        /**** Making teacher list inivisble or visible *******/
        void DropDownButton(object sender, EventArgs e)
        {
                // Both visibilities are flipped, so they stay in step as long as they start equal;
                // Handle_ItemSelected hides both.
                teacherListingScrollView.IsVisible = !teacherListingScrollView.IsVisible;
                teacherListView.IsVisible = !teacherListView.IsVisible;
        }


        /*********  Called when the teacher list view items are set with binding
         * values or when that list is refreshed    *****************/
        protected async void CreateTable()
        {
            /********** Call webservice for getting teacher list method **********/
            if (DataAccess.DataAccess.CheckConnection())
            {
                // recieverListing is async void and not awaited, so CreateTable returns before the
                // list loads, and errors inside it are not caught here.
                recieverListing();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
            }
        }

        /// <summary>
        /// Counts the entries in the Table array returned for the user's Sent folder. Returns false
        /// and leaves the count at 0 when Table is absent.
        /// </summary>
        public async Task<bool> IsOldSend()
        {
            _numberOfOldMessages = 0;
            string token;
            token = await DataAccess.DataAccess.GetToken(false);
            var URL = Constant.FIND_MESSAGES +  Helpers.Settings.userID + "/Sent";
            JObject Result = await DataAccess.DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(URL, token, "");
            // JObject.GetValue returns null when the key is missing, which is what the null check
            // below relies on.
            JToken Results = Result.GetValue("Table");
            if (Results != null)
            {
                foreach (JObject item in Results)
                {
                    _numberOfOldMessages = _numberOfOldMessages + 1;
                }
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Same query as IsOldSend but stores the result in the after-send counter, so the two can
        /// be compared.
        /// </summary>
        public async Task<bool> IsSend()
        {
            _numberOfSendMessages = 0;
            string token;
            token = await DataAccess.DataAccess.GetToken(false);
            var URL = Constant.FIND_MESSAGES + Helpers.Settings.userID + "/Sent";

            JObject Result = await DataAccess.DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(URL, token, "");
            JToken Results = Result.GetValue("Table");
            if (Results != null)
            {
                foreach (JObject item in Results)
                {
                    _numberOfSendMessages = _numberOfSendMessages+1;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /***************** Calling webservice for teacher listing ************************/
        public async void recieverListing()
        {
            // A new collection each call, so earlier entries are dropped before the response is
            // read.
            _result = new ObservableCollection<TeacherListingModel>();
            string token = await DataAccess.DataAccess.GetToken(false);
            if (token != null)
            {
                var URL = Constant.TEACHER_LISTING + Helpers.Settings.userID;
                JObject Result = await DataAccess.DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(URL, token, "");
                JToken Results = Result.GetValue("Table");
                if (Results != null)
                {
                    // The progress indicator is hidden only when the response contains a Table.
                    DependencyService.Get<IProgressInterface>().Hide();
                    foreach (JObject item in Results)
                    {
                        // An id of 0 stands for contacting the school. It is listed under the
                        // selected school's name only if that setting is enabled; any other id is
                        // listed only if messaging teachers directly is allowed.
                        var getTeacherId = (int)item.GetValue("TeacherID");
                        var getTeacherName = "";
                        if (getTeacherId == 0)
                        {
                            if (!Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool)
                                continue;
                            getTeacherName = _selectedSchoolInfo.SchoolName;
                        }
                        else
                        {
                            if (!Global.ConfigurationData.MCASClassListPanelPopupAllowMessageTeacherDirectly)
                                continue;
                            getTeacherName = (string)item.GetValue("TeacherName");
                        }
                        TeacherListingModel messagesModel = new TeacherListingModel
                        {
                            TeacherID = (string)item.GetValue("TeacherID"),
                            TeacherName = getTeacherName
                        };
                        _result.Add(messagesModel);
                    }
                    var count = _result.Count;
                    // Each row gets 45 units of height, so 4 recipients give a height of 180.
                    this.teacherListView.HeightRequest = 45 * count;
                    teacherListView.ItemsSource = _result;
                    teacherListView.IsRefreshing = false;
                }
            }
            else
            {
                // Without a token the list is cleared and rebound, leaving the dropdown empty.
                _result.Clear();
                teacherListView.ItemsSource = _result;
            }
        }
    }
}
