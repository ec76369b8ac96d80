/*
 * Shows contact details for the school saved in settings and lets the user copy the address, copy
 * and email the address shown, dial the number, or send a message to the school. Sending checks
 * the subject and body, then counts the user's sent messages before and after posting. It reports
 * success only when the count rose by exactly one. The two counters are fields shared between
 * IsOldSend, IsSend and SendButtonPressed, so IsOldSend must run before the post and IsSend after
 * it.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrabeBex.Models;
using Xamarin.Forms;
namespace BrabeBex.Presentation
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ContactInformationContentView : global::Xamarin.Forms.ContentView
    {
        /// <summary>
        /// Number of rows in the sent-messages "Table" after posting, set by IsSend.
        /// </summary>
        private int _numberOfSendMessages;
        /// <summary>
        /// Number of rows in the sent-messages "Table" before posting, set by IsOldSend.
        /// </summary>
        private int _numberOfOldMessages;
        /// <summary>
        /// Validation result of the last send attempt; an empty string means the input passed every
        /// check.
        /// </summary>
        string message = "";
        public ContactInformationContentView()
        {
            this.InitializeComponent();
            ViewAnimation.AnimateAsync(this);
            btnPhoneCall.Clicked += BtnPhoneCall_ClickedAsync;
            btnEmail.Clicked += BtnEmail_ClickedAsync;
            btnAddress.Clicked += BtnAddress_ClickedAsync;
            // The send-message section is hidden when the configuration turns off contacting the
            // school.
            if (Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool == false)
            {
                stkLayouSendMessageToSchool.IsVisible = false;
            }

            // Cleared on every construction; it is set to true only after a send is confirmed by
            // the count check.
            Global.isNewMessageSend = false;
            // SetProperties reads Application.Current.MainPage.Width, so a main page must already
            // exist when this view is built.
            SetProperties();
            Global.IsBackbuttonenabledforContactinfoPage = true;
            // With no saved school details, the labels keep their initial text and no address is
            // built.
            if (Helpers.Settings.SelectedSchoolDetails != null)
            {
                var modelsc = JsonConvert.DeserializeObject<Models.SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);
                SchoolNameLabel.Text = modelsc.SchoolName;
                lblPhoneNumber.Text = modelsc.Number;
                lblEmailAddress.Text = modelsc.EmailAddress;
                var building = modelsc.BuildingNameNumber;
                var street = modelsc.Street;
                var area = modelsc.Town;
                var city = modelsc.AdministrativeArea;
                var zipcode = modelsc.PostCode;
                // The address is built with a newline before and after it and blank lines between
                // parts. Town and administrative area are joined by ", ". Null parts are
                // appended as nothing, which still leaves their commas.
                StringBuilder sb = new StringBuilder();
                sb.Append(Environment.NewLine);
                sb.Append(building);
                sb.Append(",");
                sb.Append(street);
                sb.Append(",");
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append(area);
                sb.Append(", ");
                sb.Append(city);
                sb.Append(",");
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append(zipcode);
                sb.Append(Environment.NewLine);
                // Example: building "1", street "High St", town "Leeds", area "West Yorkshire",
                // postcode "LS1" gives newline, "1,High St,", a blank line, "Leeds, West
                // Yorkshire,", a blank line, "LS1", newline.
                AddressLabel.Text = sb.ToString();
            }
        }
        /// <summary>
        /// When the user completes the entry that raised the event, focus moves to the message
        /// entry.
        /// </summary>
        private void Handle_Completed(object sender, EventArgs e)
        {
            Entry entry = (Entry)sender;
            messageEntry.Focus();
        }
        /// <summary>
        /// The profile-animation flag is set before the profile page is built, and the page then
        /// replaces this view's content.
        /// </summary>
        private void Back_buttonPressed(object sender, EventArgs e)
        {
            Global.shouldProfilePageAnimate = true;
            ProfilePage profilePage = new ProfilePage();
            this.Content = profilePage;
        }
        /// <summary>
        /// Any exception from the send path lands here. The progress indicator shown in
        /// SendButtonPressed is hidden, and "Not Sent" is reported so the indicator does not stay
        /// on screen.
        /// </summary>
        private async void Handle_Clicked(object sender, EventArgs e)
        {
            try
            {
                await SendButtonPressed();
            }
            catch (Exception)
            {
                DependencyService.Get<IProgressInterface>().Hide();
                await App.Current.MainPage.DisplayAlert(" ", "Not Sent", "OK");
            }
        }
        /// <summary>
        /// Copies the label text including its leading and trailing newlines. Any exception is
        /// swallowed, so a clipboard failure shows no alert.
        /// </summary>
        private async void BtnAddress_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                Plugin.Clipboard.CrossClipboard.Current.SetText(AddressLabel.Text);
                await Application.Current.MainPage.DisplayAlert("", "Address copied to clipboard.", "ok");
            }catch(Exception ex)
            {

            }
            
        }
        /// <summary>
        /// Copies the address and waits for the alert to be dismissed. It then opens the email
        /// composer with an empty subject and body. Any failure in these steps is ignored.
        /// </summary>
        private async void BtnEmail_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                Plugin.Clipboard.CrossClipboard.Current.SetText(lblEmailAddress.Text);
                await Application.Current.MainPage.DisplayAlert("", "Email Address copied to clipboard.", "ok");
                var emailMessenger = Plugin.Messaging.CrossMessaging.Current.EmailMessenger;
                var emailAddress = lblEmailAddress.Text;
                emailMessenger.SendEmail(emailAddress, "", "");
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Dials only when the device reports that it can make calls. Otherwise an alert is shown.
        /// Exceptions are swallowed.
        /// </summary>
        private async void BtnPhoneCall_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                var phoneDialer = Plugin.Messaging.CrossMessaging.Current.PhoneDialer;
                if (phoneDialer.CanMakePhoneCall)
                {
                    phoneDialer.MakePhoneCall(lblPhoneNumber.Text);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "Cannot make call. Check your network connection.", "ok");
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Gives the detail labels and entries the same dark text colour. The header is 44 high,
        /// centred and pale on iOS, and 56 high, left-aligned and coloured on other platforms.
        /// </summary>
        private void SetProperties()
        {
            AddressLabel.TextColor = Color.FromHex("#FF363636");
            lblEmailAddress.TextColor = Color.FromHex("#FF363636");
            lblPhoneNumber.TextColor = Color.FromHex("#FF363636");

            subjectEntry.TextColor = Color.FromHex("#FF363636");
            messageEntry.TextColor = Color.FromHex("#FF363636");

            this.headerLabel.WidthRequest = Application.Current.MainPage.Width;
            if (Device.RuntimePlatform == Device.iOS)
            {
                HeaderGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                this.HeaderGrid.HeightRequest = 44;
                this.headerLabel.HorizontalOptions = LayoutOptions.Center;
                this.headerLabel.TextColor = Color.FromHex("#E75158");
                this.headerLabel.HorizontalOptions = LayoutOptions.Center;
                this.headerLabel.HorizontalTextAlignment = TextAlignment.Center;
            }
            else
            {
                HeaderGrid.BackgroundColor = Color.FromHex("#E75158");
                this.HeaderGrid.HeightRequest = 56;
                this.headerLabel.TextColor = Color.White;
                this.headerLabel.BackgroundColor = Color.Transparent;
                this.headerLabel.HorizontalTextAlignment = TextAlignment.Start;
                this.headerLabel.HorizontalOptions = LayoutOptions.Start;
            }
        }
        /// <summary>
        /// Checks run in order and the first failure wins. For example, a 251-character subject
        /// with an empty message reports only the subject length. Exactly 250 and 8000 characters
        /// are accepted. IsNullOrWhiteSpace also covers the null and empty cases.
        /// </summary>
        private async Task SendButtonPressed()
        {
            if (string.IsNullOrEmpty(subjectEntry.Text) || string.IsNullOrWhiteSpace(subjectEntry.Text))
            {
                message = "Please enter the subject field";
            }
            else if (subjectEntry.Text.Length > 250)
            {
                message = "Subject should not greater than 250 characters";
            }
            else if (string.IsNullOrEmpty(messageEntry.Text) || string.IsNullOrWhiteSpace(messageEntry.Text))
            {
                message = "Please enter the message field";
            }
            else if (messageEntry.Text.Length > 8000)
            {
                message = "Message should not greater than 8000 characters";
            }
            else {
                message = "";
            }
            if (message != "")
            {
                await App.Current.MainPage.DisplayAlert("Alert", message, "OK");
            }
            else
            {
                // Every branch below hides this indicator itself. Exceptions are left to
                // Handle_Clicked.
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                if (DataAccess.DataAccess.CheckConnection())
                {
                    // Takes the baseline count before posting, so the later comparison can detect
                    // the new message.
                    await IsOldSend();
                    var token = await DataAccess.DataAccess.GetToken(false);
                    // With no token, the indicator is hidden and the user gets no message.
                    if (token != null)
                    {
                        ComposeMessageModel model = new ComposeMessageModel();
                        model.senderID = Helpers.Settings.userID;
                        // The recipient is sent as the string "0".
                        model.recipientID = (0
                        ).ToString();
                        model.messageSubject = subjectEntry.Text;
                        model.messageBody = messageEntry.Text;

                        // The post's result is not inspected. Success is judged only by the
                        // sent-message count that follows.
                        await DataAccess.DataAccess.postRequestWebService_rawContentType(
           Constant.SEND_SCHOOL_MESSAGE,
           model);

                        await IsSend();
                        // Example: 5 messages before and 6 after gives "Sent". An unchanged count
                        // of 5, or a jump to 7, gives "Not Sent".
                        if (_numberOfSendMessages == _numberOfOldMessages + 1)
                        {
                            Global.isNewMessageSend = true;
                            DependencyService.Get<IProgressInterface>().Hide();
                            Console.WriteLine("success");
                            await App.Current.MainPage.DisplayAlert(" ", "Sent", "OK");
                        }
                        else
                        {
                            DependencyService.Get<IProgressInterface>().Hide();
                            await App.Current.MainPage.DisplayAlert(" ", "Not Sent", "OK");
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
                    await App.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
                }
            }

        }
        /// <summary>
        /// Fetches the user's sent folder with the current token and counts the JObject entries in
        /// its "Table". It returns false and leaves the count at 0 when there is no "Table".
        /// </summary>
        public async Task<bool> IsSend()
        {
            // Reset first so a count from an earlier send cannot survive a failed or empty fetch.
            _numberOfSendMessages = 0;
            var token = await DataAccess.DataAccess.GetToken(false);
            var absoluteURL = Constant.FIND_MESSAGES + Helpers.Settings.userID + "/Sent";
            var model = await DataAccess.DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(absoluteURL, token, "");
            var retJson = model;
            // If the request returns null, this call throws, and the send is reported as "Not
            // Sent" by Handle_Clicked.
            var table = retJson.GetValue("Table");
            if (table != null)
            {
                // Each element is cast to JObject. A non-object element throws.
                foreach (JObject item in table)
                {
                    _numberOfSendMessages++;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Makes the same request as IsSend but stores the total in _numberOfOldMessages, giving
        /// the baseline for the count comparison.
        /// </summary>
        public async Task<bool> IsOldSend()
        {
            _numberOfOldMessages = 0;
            var token = await DataAccess.DataAccess.GetToken(false);
            var absoluteURL = Constant.FIND_MESSAGES + Helpers.Settings.userID + "/Sent";
            var model = await DataAccess.DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(absoluteURL, token, "");
            var retJson = model;
            // When "Table" is missing, the baseline stays 0. IsSend then needs exactly 1 row to
            // report success.
            var table = retJson.GetValue("Table");
            if (table != null)
            {
                foreach (JObject item in table)
                {
                    _numberOfOldMessages++;
                }
                return true;
            }
            return false;
        }
    }
}
