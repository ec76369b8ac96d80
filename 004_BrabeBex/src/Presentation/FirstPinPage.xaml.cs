/*
 * Runs the app's five-digit PIN screen, both for creating a PIN the first time and for entering it
 * on later launches. A hidden RealEntry takes all typing, and RealEntry_TextChanged copies its
 * digits into five display boxes. When the fifth digit arrives, CheckPinAsync runs. With no stored
 * PIN it does two passes, choose and then confirm, and saves the PIN on a match. With a stored PIN
 * it compares against it. Biometric prompts through Plugin.Fingerprint can replace or follow PIN
 * entry, and every successful path ends in LoginSuccessAsync, which initialises the app
 * environment and navigates on.
 */
using Serilog;
using Framework.Business.Parent.Contracts.Environment;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using AsyncAwaitBestPractices;
using Microsoft.Extensions.DependencyInjection;
using Framework.Business.Contracts.Environment;
using Framework.Business.Parent.Exceptions.Environment;
using System.Threading.Tasks;

namespace BrabeBex.Presentation
{
    public partial class FirstPinPage : ContentPage
    {
        /// <summary>
        /// False while the user is choosing a new PIN and true once the first entry is held in
        /// firstPIN and a matching confirmation is expected; CancelButton_Clicked and the confirm
        /// step of CheckPinAsync toggle it.
        /// </summary>
        bool IsConfirm;
        public ILogger Logger { get; set; }
        /// <summary>
        /// Static, so it is shared by every FirstPinPage instance; the constructor sets it true and
        /// setupPage clears it, so the focus and biometric setup runs only on a page's first
        /// appearance and not when it reappears after a modal closes.
        /// </summary>
        public static bool shouldDisplayPage = true;
        /// <summary>
        /// Holds the first of the two entries during PIN creation so the confirmation pass can
        /// compare against it; it is cleared on cancel and after a wrong PIN.
        /// </summary>
        string firstPIN = "";
        Common ob = new Common();
        bool _isVersionChecked = false;
        /// <summary>
        /// Returning false reports the back press as not handled by this page, so the platform's
        /// default back behaviour proceeds.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
        /// <summary>
        /// Wires the five display entries so any tap on them redirects focus to the hidden
        /// RealEntry, which is the only control whose text is read.
        /// </summary>
        public FirstPinPage()
        {
            Logger = Log.Logger.ForContext<FirstPinPage>();
            InitializeComponent();
            try
            {
                shouldDisplayPage = true;
                NavigationPage navigationPage = new NavigationPage();
                SetPlatformSpecificAppearance();
                RealEntry.TextChanged += RealEntry_TextChanged;
                Entry1.Focused += DummyEntry_Focused;
                Entry2.Focused += DummyEntry_Focused;
                Entry3.Focused += DummyEntry_Focused;
                Entry4.Focused += DummyEntry_Focused;
                Entry5.Focused += DummyEntry_Focused;
                cancelButton.Clicked += CancelButton_Clicked;
                btnDummy.Clicked += BtnDummy_Clicked;
                // On Android, when biometrics are enabled, the keyboard is hidden up front so it
                // does not cover the fingerprint prompt that setupPage may start.
                if (BrabeBex.Helpers.Settings.isBiometricAuthenticationON && Device.RuntimePlatform == Device.Android)
                {
                    Global.HideKeyboard.HideKeyBoardAndroid();
                }
                // The title depends on a stored setting read at construction; CancelButton_Clicked
                // later overwrites it with "Enter PIN".
                if (Helpers.Settings.shouldDisplayAddAccountScreen)
                {
                    pinLabel.Text = "Generate PIN";
                }
                else
                {
                    pinLabel.Text = "Enter PIN";
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// This async void wrapper lets the synchronous setupPage start the biometric prompt
        /// without awaiting it; any exception from UseBiometric is caught here.
        /// </summary>
        public async void Biometric()
        {
            try
            {
                await UseBiometric();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// On Android, focusing Entry1 raises its Focused event, which DummyEntry_Focused turns
        /// back into RealEntry.Focus, so focus ends on the hidden entry either way.
        /// </summary>
        private void BtnDummy_Clicked(object sender, EventArgs e)
        {
            RealEntry.Focus();
            if (Device.RuntimePlatform == Device.Android)
            {
                Entry1.Focus();
            }
        }
        /// <summary>
        /// Called from OnAppearing and guarded by shouldDisplayPage, so it acts only once per page
        /// instance.
        /// </summary>
        void setupPage()
        {
            try
            {
                if (shouldDisplayPage)
                {
                    // Returning false from the timer callback makes it fire once, one second
                    // later; it refocuses the PIN boxes only when biometrics are off, so the
                    // keyboard does not compete with the fingerprint dialog.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if (!Helpers.Settings.isBiometricAuthenticationON)
                        {
                            Entry1.Focus();
                        }
                        return false;
                    });
                    RealEntry.Focus();
                    shouldDisplayPage = false;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        Entry1.Focus();
                    }
                    // A stored PIN means this is a returning user, so the prompt text changes and
                    // a biometric attempt is offered before manual entry.
                    if (!String.IsNullOrEmpty(BrabeBex.Helpers.Settings.loginPIN))
                    {
                        PINLabel.Text = "Please enter your 5 digit PIN";
                        Biometric();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        protected override void OnAppearing()
        {
            setupPage();
        }
        /// <summary>
        /// Returns the page to the "choose PIN" stage by clearing both the typed digits and
        /// firstPIN and setting IsConfirm false, so the next five digits are treated as a new first
        /// entry.
        /// </summary>
        void CancelButton_Clicked(object sender, EventArgs e)
        {
            pinLabel.Text = "Enter PIN";
            resetPIN.IsVisible = true;
            cancelButton.Image = null;
            logoImage.Source = "Generate_PIN.png";
            PINLabel.Text = "Please choose your 5 digit PIN";
            Entry1.Text = "";
            Entry2.Text = "";
            Entry3.Text = "";
            Entry4.Text = "";
            Entry5.Text = "";
            RealEntry.Text = "";
            RealEntry.Focus();
            IsConfirm = false;
            firstPIN = "";
        }
        void DummyEntry_Focused(object sender, FocusEventArgs e)
        {
            RealEntry.Focus();
        }
        /// <summary>
        /// Keeps the five display boxes in step with RealEntry and triggers the PIN check on the
        /// fifth digit.
        /// </summary>
        void RealEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var entry = (Entry)sender;
                var val = e.NewTextValue;

                // Any non-digit characters are stripped. Assigning the filtered value back to
                // entry.Text raises TextChanged again with the cleaned text.
                if (!Regex.IsMatch(e.NewTextValue, @"^[0-9]+$", RegexOptions.CultureInvariant))
                {
                    entry.Text = Regex.Replace(e.NewTextValue, @"[^0-9]", string.Empty);
                }

                // The box count follows the text length. For example "123" fills Entry1 to Entry3
                // with 1, 2 and 3 and blanks Entry4 and Entry5.
                switch (entry.Text.Length)
                {
                    case 0:
                        Entry1.Text = "";
                        Entry2.Text = "";
                        Entry3.Text = "";
                        Entry4.Text = "";
                        Entry5.Text = "";
                        break;
                    case 1:
                        Entry1.Text = val.Substring(0, 1);
                        Entry2.Text = "";
                        Entry3.Text = "";
                        Entry4.Text = "";
                        Entry5.Text = "";
                        break;
                    case 2:
                        Entry1.Text = val.Substring(0, 1);
                        Entry2.Text = val.Substring(1, 1);
                        Entry3.Text = "";
                        Entry4.Text = "";
                        Entry5.Text = "";
                        break;
                    case 3:
                        Entry1.Text = val.Substring(0, 1);
                        Entry2.Text = val.Substring(1, 1);
                        Entry3.Text = val.Substring(2, 1);
                        Entry4.Text = "";
                        Entry5.Text = "";
                        break;
                    case 4:
                        Entry1.Text = val.Substring(0, 1);
                        Entry2.Text = val.Substring(1, 1);
                        Entry3.Text = val.Substring(2, 1);
                        Entry4.Text = val.Substring(3, 1);
                        Entry5.Text = "";
                        break;
                    // The fifth digit completes the PIN. CheckPinAsync is async void, so it is
                    // started without waiting for it.
                    case 5:
                        Entry1.Text = val.Substring(0, 1);
                        Entry2.Text = val.Substring(1, 1);
                        Entry3.Text = val.Substring(2, 1);
                        Entry4.Text = val.Substring(3, 1);
                        Entry5.Text = val.Substring(4, 1);
                        Global.HideKeyboard.HideKeyBoardAndroid();
                        CheckPinAsync();
                        break;
                    // Input longer than five characters is rolled back to the previous text, which
                    // caps the PIN at five digits; for example "12345" followed by a typed 6
                    // reverts to "12345".
                    default:
                        RealEntry.Text = e.OldTextValue;
                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Chooses between three cases: first entry of a new PIN, confirmation of a new PIN, or a
        /// check against the stored loginPIN.
        /// </summary>
        async void CheckPinAsync()
        {
            try
            {
                string pin = BrabeBex.Helpers.Settings.loginPIN;
                if (String.IsNullOrEmpty(pin))
                {
                    // First pass of PIN creation: the typed digits are saved into firstPIN, the
                    // fields are cleared, and the page switches to confirm mode with a back button
                    // that leads to CancelButton_Clicked.
                    if (!IsConfirm)
                    {
                        cancelButton.Image = "backButton.png";
                        cancelButton.IsVisible = true;
                        resetPIN.IsVisible = false;
                        pinLabel.Text = "Confirm PIN";
                        logoImage.Source = "ConfirmPin.png";
                        PINLabel.Text = "Please confirm your 5 digit PIN";
                        firstPIN = RealEntry.Text;
                        RealEntry.Text = "";
                        RealEntry.Focus();

                        Entry1.Text = "";
                        Entry2.Text = "";
                        Entry3.Text = "";
                        Entry4.Text = "";
                        Entry5.Text = "";
                        IsConfirm = true;
                    }
                    else if (IsConfirm)
                    {
                        cancelButton.Image = "backButton.png";
                        cancelButton.IsVisible = true;
                        // On a match, the PIN is persisted and isAppInstalled is set before the
                        // biometric question, so the PIN stays saved whatever the user answers.
                        if (RealEntry.Text == firstPIN)
                        {
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                Global.HideKeyboard.HideKeyBoardAndroid();
                            }

                            BrabeBex.Helpers.Settings.isAppInstalled = true;
                            BrabeBex.Helpers.Settings.loginPIN = firstPIN;

                            bool IsOkay = await ReadBiometricPermission();
                            if (IsOkay)
                            {
                                // Passing true tells UseBiometric the PIN was just confirmed, so
                                // login proceeds even if the biometric check fails or is
                                // cancelled.
                                await UseBiometric(true);
                            }
                            else if (!IsOkay)
                            {
                                LoginSuccessAsync();
                            }
                        }
                        else
                        {
                            RealEntry.Text = "";
                            Entry1.Text = "";
                            Entry2.Text = "";
                            Entry3.Text = "";
                            Entry4.Text = "";
                            Entry5.Text = "";
                            await DisplayAlert("Entered PIN does not match", " ", "OK");
                            RealEntry.Focus();
                        }

                    }
                }
                else
                {
                    // Returning user: a wrong PIN clears the digits and shows an alert; there is
                    // no attempt limit in this method.
                    if (RealEntry.Text != pin)
                    {
                        RealEntry.Text = "";
                        Entry1.Text = "";
                        Entry2.Text = "";
                        Entry3.Text = "";
                        Entry4.Text = "";
                        Entry5.Text = "";
                        resetPIN.IsVisible = true;
                        cancelButton.IsVisible = false;
                        logoImage.Source = "Generate_PIN.png";
                        PINLabel.Text = "Please Enter your 5 digit PIN";
                        firstPIN = "";
                        RealEntry.Focus();
                        await DisplayAlert("Message", "Please enter correct PIN", "OK");
                        RealEntry.Focus();
                    }
                    else
                    {
                        LoginSuccessAsync();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// iOS gets a 44-unit light navigation bar with a centred title; all other platforms get a
        /// 56-unit coloured bar with a left-aligned white title and extra top margins.
        /// </summary>
        void SetPlatformSpecificAppearance()
        {
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                navigationGrid.HeightRequest = 44;
                navigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                pinLabel.TextColor = Color.FromHex("#E75158");
                pinLabel.HorizontalOptions = LayoutOptions.Center;
            }
            else
            {
                navigationGrid.HeightRequest = 56;
                navigationGrid.BackgroundColor = Color.FromHex("#E75158");
                pinLabel.TextColor = Color.White;
                pinLabel.Margin = new Thickness(0, 16, 0, 0);
                cancelButton.Margin = new Thickness(0, 10, 0, 0);
                pinLabel.HorizontalOptions = LayoutOptions.Start;
            }
        }
        /// <summary>
        /// Returns false at once, without asking, when biometrics are not available on the device.
        /// Otherwise it asks the user, records that the question was shown, and stores the answer
        /// in isBiometricAuthenticationON.
        /// </summary>
        public async Task<bool> ReadBiometricPermission()
        {
            bool IsOkay = false;

            bool isAvailable = await CrossFingerprint.Current.IsAvailableAsync(true);

            if (!isAvailable)
            {
                IsOkay = false;
                return IsOkay;
            }

            bool isYes = await DisplayAlert("Message", "Do you want to turn ON your biometric authentication?", "Yes", "No");

            Helpers.Settings.isBiometricAlertDisplayed = true;

            if (isYes)
            {
                Helpers.Settings.isBiometricAuthenticationON = true;
                IsOkay = true;
            }
            else
            {
                Helpers.Settings.isBiometricAuthenticationON = false;
                IsOkay = false;
            }

            return IsOkay;
        }
        /// <summary>
        /// Shows the biometric dialog when it is enabled and available. A successful scan logs in.
        /// Any other outcome logs in only when IsFromConfirm is true and otherwise returns focus to
        /// the PIN entry. The result is true unless an exception occurred.
        /// </summary>
        async Task<bool> UseBiometric(bool IsFromConfirm = false)
        {
            try
            {
                OnBackButtonPressed();
                if (BrabeBex.Helpers.Settings.isBiometricAuthenticationON)
                {
                    bool isAvailable = await CrossFingerprint.Current.IsAvailableAsync(true);
                    if (isAvailable)
                    {
                        string reason = "You can use biometrics to access the app or cancel and enter your PIN";
                        var dialogConfig = new AuthenticationRequestConfiguration("Biometric Authentication", reason);
                        var result = await CrossFingerprint.Current.AuthenticateAsync(dialogConfig);

                        if (result.Authenticated)
                        {
                            LoginSuccessAsync();
                        }
                        else
                        {
                            if (IsFromConfirm)
                            {
                                LoginSuccessAsync();
                            }
                            else
                            {
                                // Focusing Entry1 also ends on RealEntry through
                                // DummyEntry_Focused, so this pair brings back the keyboard for
                                // manual PIN entry after a failed or cancelled scan.
                                Entry1.Focus();
                                RealEntry.Focus();
                            }
                        }
                    }
                    else
                    {
                        if (IsFromConfirm)
                        {
                            LoginSuccessAsync();
                        }
                        else
                        {
                            RealEntry.Focus();
                        }
                    }
                }
                else
                {
                    if (IsFromConfirm)
                    {
                        LoginSuccessAsync();
                    }
                    else
                    {
                        RealEntry.Focus();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
       
        async void ForgotPinClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ForgotPinPage());
        }
        /// <summary>
        /// Get App Settings
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        /// <summary>
        /// All successful unlock paths end here. It shows a progress overlay, initialises the
        /// IAppEnvironment taken from the DI container, reports the result through EventSender, and
        /// then navigates. The finally block hides the overlay on every exit, including the early
        /// return in the catch.
        /// </summary>
        async private void LoginSuccessAsync()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                var appEnvironment = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();

                await appEnvironment.InitAsync();

                Helpers.EventSender.SendInitAppEnvironmentEvent(true, "");

                // With a valid selected account, device registration runs in the background and
                // any error from it is only logged; navigation home does not wait for it.
                if (appEnvironment.HasValidSelectedAccount())
                {
                    Global.RegisterDeviceAsync(null).SafeFireAndForget(ex =>
                    {
                        Logger.Error(ex, "Global.RegisterDeviceAsync() - unhandled exception");
                    });

                    await Global.NavigateHomeAsync(true);
                }
                else
                {
                    await Navigation.PushModalAsync(new AddAccountPage(true));
                }
            }
            catch (Exception ex)
            {
                // A failure while offline rebuilds the PIN page as the new root, so the user
                // starts again from PIN entry once the connection returns.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await Application.Current.MainPage.DisplayAlert("", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                    Application.Current.MainPage = new NavigationPage(new FirstPinPage());
                    Logger.Error(ex, "Init App Environment failed - No internet connection");
                    Helpers.EventSender.SendInitAppEnvironmentEvent(false, "No internet connection");
                    return;
                }

                // Maps known account and user exceptions to a reason string for logging and the
                // init event; any other exception type is reported as "Unknown". In all these
                // cases the user is sent to AddAccountPage.
                var reason = "Unknown";
                if (ex is AccountProfileNotExistsException)
                {
                    reason = "Selected user does not exists in the authentication token linked accounts";
                }
                else if (ex is SelectedUserNotAvailableException)
                {
                    reason = "Selected user does not exists in GetUserDetails API response";
                }
                else if (ex is SelectedStudentNotAvailableException)
                {
                    reason = "Selected student does not exists in GetUserDetails API response";
                }

                await Application.Current.MainPage.DisplayAlert("", Constant.INVALID_CREDENTIALS, Constant.OK_Message);
                await Navigation.PushModalAsync(new AddAccountPage(true));
                Logger.Error("Init App Environment failed - {Reason}", reason);
                Helpers.EventSender.SendInitAppEnvironmentEvent(false, reason);
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }
}
