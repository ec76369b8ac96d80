/*
 * Runs a three-stage PIN change: check the current PIN, take a new five-digit PIN, then confirm
 * it. Every keystroke goes into the single RealEntry, and its text is copied one digit per box
 * into Entry1 to Entry5, which only display. When the fifth digit arrives, CheckPinAsync uses the
 * IsNewPIN and ISConfirm flags to decide which stage the entry belongs to and moves the flags
 * forward. A matching confirmation is written to Settings.loginPIN, and the modal page is then
 * popped.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePinPage : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every instance. The constructor sets it to true and the first
        /// OnAppearing clears it, so later appearances skip both base.OnAppearing and the focus
        /// request.
        /// </summary>
        public static bool shouldDisplayPage = true;
        /// <summary>
        /// Holds the last accepted five-digit entry: first the verified current PIN, then the new
        /// PIN.
        /// </summary>
        string firstPIN = "";
        /// <summary>
        /// The new PIN captured when the confirm stage begins; the confirmation entry is compared
        /// against it.
        /// </summary>
        string _newPIN = "";
        /// <summary>
        /// Both flags false means the current PIN is being checked; IsNewPIN true means a new PIN
        /// is being entered; ISConfirm true means it is being confirmed.
        /// </summary>
        bool IsNewPIN = false;
        bool ISConfirm = false;
        /// <summary>
        /// The page that opened this one; it is marked through isChangePINOptionSelected when this
        /// page disappears.
        /// </summary>
        ProfilePage profileObject;
        public ChangePinPage(ProfilePage ob)
        {
            InitializeComponent();
            profileObject = ob;
            SetPlatformSpecificAppearance();
            shouldDisplayPage = true;
            // All input flows through this handler; the five boxes never take typing themselves.
            RealEntry.TextChanged += RealEntry_TextChanged;
            // Tapping any display box moves focus back to RealEntry, so digits always land in the
            // one entry that drives the logic.
            Entry1.Focused += DummyEntry_Focused;
            Entry2.Focused += DummyEntry_Focused;
            Entry3.Focused += DummyEntry_Focused;
            Entry4.Focused += DummyEntry_Focused;
            Entry5.Focused += DummyEntry_Focused;
            PINLabel.Text = "Please enter your current PIN";

            btnDummy.Clicked += BtnDummy_Clicked;
            cancelButton.Clicked += CancelButton_Clicked;
            cancelButton.Image = "backButton.png";
            cancelButton.IsVisible = true;
        }

        /// <summary>
        /// iOS gets a 44-unit bar with a light background and a centred title; other platforms get
        /// a 56-unit coloured bar with a white, start-aligned title and small top margins.
        /// </summary>
        private void SetPlatformSpecificAppearance()
        {
            if (Device.RuntimePlatform == Device.iOS)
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
                pinLabel.Margin = new Thickness(0, 10, 0, 0);
                cancelButton.Margin = new Thickness(0, 8, 0, 0);

                pinLabel.HorizontalOptions = LayoutOptions.Start;
                pinLabel.VerticalOptions = LayoutOptions.Center;
            }
        }
        protected override void OnAppearing()
        {
            if (shouldDisplayPage == true)
            {
                base.OnAppearing();
                shouldDisplayPage = false;
                RealEntry.Focus();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Tells the profile page that the change-PIN option was used, whether the page closed
            // by cancel or by success.
            profileObject.isChangePINOptionSelected = true;
        }
        private void DummyEntry_Focused(object sender, FocusEventArgs e)
        {
            RealEntry.Focus();
        }
        private void BtnDummy_Clicked(object sender, EventArgs e)
        {
            RealEntry.Focus();
        }
        private void RealEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string str = e.NewTextValue;
                // Only digits are kept, as on the PIN entry page, so a saved PIN can always be
                // typed there again. Setting Text raises this handler again with the digits.
                if (!Regex.IsMatch(str, @"^[0-9]*$"))
                {
                    RealEntry.Text = Regex.Replace(str, @"[^0-9]", string.Empty);
                    return;
                }
                // The length decides how many boxes are filled and the rest are cleared, which
                // also handles deletion. For example, "483" puts 4, 8 and 3 in Entry1 to Entry3
                // and blanks Entry4 and Entry5.
                switch (str.Length)
                {
                    case 0:
                        Entry1.Text = "";
                        Entry2.Text = "";
                        Entry3.Text = "";
                        Entry4.Text = "";
                        Entry5.Text = "";
                        break;
                    case 1:
                        Entry1.Text = str.Substring(0, 1);
                        Entry2.Text = "";
                        Entry3.Text = "";
                        Entry4.Text = "";
                        Entry5.Text = "";
                        break;
                    case 2:
                        Entry1.Text = str.Substring(0, 1);
                        Entry2.Text = str.Substring(1, 1);
                        Entry3.Text = "";
                        Entry4.Text = "";
                        Entry5.Text = "";
                        break;
                    case 3:
                        Entry1.Text = str.Substring(0, 1);
                        Entry2.Text = str.Substring(1, 1);
                        Entry3.Text = str.Substring(2, 1);
                        Entry4.Text = "";
                        Entry5.Text = "";
                        break;
                    case 4:
                        Entry1.Text = str.Substring(0, 1);
                        Entry2.Text = str.Substring(1, 1);
                        Entry3.Text = str.Substring(2, 1);
                        Entry4.Text = str.Substring(3, 1);
                        Entry5.Text = "";
                        break;
                    case 5:
                        Entry1.Text = str.Substring(0, 1);
                        Entry2.Text = str.Substring(1, 1);
                        Entry3.Text = str.Substring(2, 1);
                        Entry4.Text = str.Substring(3, 1);
                        Entry5.Text = str.Substring(4, 1);

                        // Not awaited, so this handler returns while any alert from the check is
                        // still open.
                        CheckPinAsync();
                        break;
                    default:
                        // More than five digits, such as a paste, restores the previous text; that
                        // assignment raises this handler again, which runs the case for the
                        // restored length.
                        RealEntry.Text = e.OldTextValue;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// A chain of checks on the entered text, the stored PIN and the two flags, where the first
        /// match wins. Trace with a stored PIN of 11111: entering 11111 moves to the new stage;
        /// entering 11111 again shows the same-PIN alert; 22222 moves to confirm with _newPIN set
        /// to 22222; 33333 shows a mismatch; 22222 saves the PIN.
        /// </summary>
        private async void CheckPinAsync()
        {
            try
            {
                // Stage one passed: the screen switches to new-PIN prompts and IsNewPIN is set.
                if (BrabeBex.Helpers.Settings.loginPIN == RealEntry.Text && IsNewPIN == false && ISConfirm == false)
                {
                    if (IsNewPIN == false)
                    {
                        cancelButton.Image = "backButton.png";
                        cancelButton.IsVisible = true;
                        pinLabel.Text = "New PIN";
                        logoImage.Source = "NewPIN.png";
                        PINLabel.Text = "Please enter your new 5 digit PIN";
                        firstPIN = RealEntry.Text;
                        RealEntry.Text = "";
                        RealEntry.Focus();
                        Entry1.Text = "";
                        Entry2.Text = "";
                        Entry3.Text = "";
                        Entry4.Text = "";
                        Entry5.Text = "";
                        IsNewPIN = true;
                    }
                }
                else
                {
                    // Wrong current PIN: the boxes are cleared and the flags stay unchanged, so
                    // the user stays in stage one and can retry.
                    if (BrabeBex.Helpers.Settings.loginPIN != RealEntry.Text && IsNewPIN == false && ISConfirm == false)
                    {
                        RealEntry.Text = "";
                        Entry1.Text = "";
                        Entry2.Text = "";
                        Entry3.Text = "";
                        Entry4.Text = "";
                        Entry5.Text = "";
                        await DisplayAlert("Entered PIN is not correct", " ", "OK");
                        RealEntry.Focus();
                    }
                    else
                    {

                        // In the new-PIN stage, a PIN equal to the stored one is rejected and the
                        // stage does not change.
                        if (BrabeBex.Helpers.Settings.loginPIN == RealEntry.Text && IsNewPIN == true && ISConfirm == false)
                        {
                            System.Console.WriteLine("EveryThing is ok");

                            RealEntry.Text = "";
                            Entry1.Text = "";
                            Entry2.Text = "";
                            Entry3.Text = "";
                            Entry4.Text = "";
                            Entry5.Text = "";
                            await DisplayAlert("Current PIN and New PIN should not be same", " ", "OK");
                            RealEntry.Focus();
                        }
                        else
                        {
                            // An accepted new PIN moves the page to the confirm stage; _newPIN
                            // keeps the value so the confirmation has something to compare
                            // against.
                            if (BrabeBex.Helpers.Settings.loginPIN != RealEntry.Text && IsNewPIN == true && ISConfirm == false)
                            {
                                cancelButton.Image = "backButton.png";
                                cancelButton.IsVisible = true;
                                pinLabel.Text = "Confirm PIN";
                                logoImage.Source = "ConfirmNewPIN.png";
                                PINLabel.Text = "Please confirm your new 5 digit PIN";
                                firstPIN = RealEntry.Text;
                                RealEntry.Text = "";
                                RealEntry.Focus();
                                Entry1.Text = "";
                                Entry2.Text = "";
                                Entry3.Text = "";
                                Entry4.Text = "";
                                Entry5.Text = "";
                                IsNewPIN = false;
                                ISConfirm = true;
                                _newPIN = firstPIN;
                            }
                            else
                            {
                                // The confirmation matches, so the new PIN is persisted before the
                                // flags are reset and the success alert is shown.
                                if (RealEntry.Text == _newPIN && ISConfirm == true && IsNewPIN == false)
                                {
                                    System.Console.WriteLine("EveryThing is ok");
                                    BrabeBex.Helpers.Settings.loginPIN = RealEntry.Text;

                                    ISConfirm = false;
                                    IsNewPIN = false;
                                    await ChangePinSuccessAsync();
                                }
                                else
                                {
                                    // A mismatch leaves ISConfirm set, so each retry is compared
                                    // against the same _newPIN; choosing a different new PIN means
                                    // leaving the page.
                                    if (ISConfirm == true && IsNewPIN == false)
                                    {
                                        RealEntry.Text = "";
                                        Entry1.Text = "";
                                        Entry2.Text = "";
                                        Entry3.Text = "";
                                        Entry4.Text = "";
                                        Entry5.Text = "";
                                        await DisplayAlert("Entered PIN is not matched", " ", "OK");
                                        RealEntry.Focus();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception xcp)
            {
                System.Console.WriteLine(xcp);
            }
        }
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Clears the shared animation flag before the modal is popped, so the profile page
            // reads it as false when it reappears.
            Global.shouldProfilePageAnimate = false;
            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Shows the alert through the application's MainPage and awaits it, so this page closes
        /// only after the user dismisses the alert; the pop is then posted to the main thread.
        /// </summary>
        async Task ChangePinSuccessAsync()
        {
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(" ", "Changed PIN successfully.", "ok");
            Global.shouldProfilePageAnimate = false;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopModalAsync();
            });
        }
    }
}
