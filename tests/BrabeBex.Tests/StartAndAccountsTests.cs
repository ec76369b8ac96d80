/*
 * Tests for start-up and accounts. They cover the first-run PIN, sign-in and profile choice, PIN
 * unlock with biometric fallback, PIN and password changes, account switching and removal, the
 * profile's info pages, and push notifications. The phone host returns each screen as text.
 * Server-side effects are read from State, and the device-registration list is read under its
 * lock. After signing in, the dashboard loads in the background, so Dashboard waits for it before
 * tests go on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Persistence.Persistence;
using PhoneHost;
using SchoolServer;
using Xunit;

namespace BrabeBex.Tests
{
    /// <summary>
    /// Start and accounts: the PIN, signing in, profiles, unlocking, resetting, PIN and password
    /// changes, switching pupil and account, the profile pages, options and push notifications.
    /// </summary>
    public class StartAndAccountsTests : AppTestBase
    {
        /// <summary>
        /// The expected tab bar after sign-in: the starred tab is the selected one, and News has a
        /// badge of two.
        /// </summary>
        const string Tabs = "tabs: [*My Child] [News (2)] [Basket] [Accounts] [Profile]";

        /// <summary>
        /// Returns the screen as it is if it already shows the attendance dashboard; otherwise it
        /// waits up to 30 seconds for the asynchronous load to render it.
        /// </summary>
        string Dashboard(string screen) => screen.Contains("DashboardAttendancePage") ? screen
            : Phone.WaitUntil(s => s.Contains("DashboardAttendancePage"), TimeSpan.FromSeconds(30));

        /// <summary>Sarah has contacts at two active schools: she picks the Brookfield one.</summary>
        string SignInAsSarah()
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap("Brookfield Primary School");
            return Dashboard(Phone.Tap("Add"));
        }

        /// <summary>
        /// Copies the server's registrations while holding State.Sync, because server threads
        /// change the list. Callers can then count and query the copy without the lock.
        /// </summary>
        List<DeviceRegistration> Devices()
        {
            lock (State.Sync)
                return State.Devices.ToList();
        }

        [Fact]
        public void FirstStartChoosesAPinAndRefusesAMismatchedConfirmation()
        {
            var screen = Phone.Start();
            Assert.Contains("Generate PIN", screen);
            Assert.Contains("Please choose your 5 digit PIN", screen);

            // The first five digits choose the PIN, and the next five confirm it.
            Assert.Contains("Confirm PIN", Phone.Keys("12345"));
            Assert.Contains("[alert] Entered PIN does not match", Phone.Keys("12354"));
            // After the mismatch alert the app stays on confirmation, so entering the first PIN
            // again completes setup.
            Phone.Answer("OK");
            screen = Phone.Keys("12345");

            Assert.Contains("AddAccountPage", screen);
        }

        [Fact]
        public void SignInRefusesAnEmptyFieldAndAWrongPasswordThenOpensTheDashboard()
        {
            Phone.Start();
            // The PIN is entered twice, to choose and then to confirm, before the add-account form
            // appears.
            Phone.Keys(Pin);
            Phone.Keys(Pin);
            Phone.Type("#userNameEntry", Mark);
            // The user name is kept between attempts, so only the password entry is retyped.
            Assert.Contains("Password Field can not be blank", Phone.Tap("Add"));
            Phone.Answer("OK");
            Phone.Type("#passwordEntry", "Hill!2025");
            Assert.Contains(Constant.WRONG_USER_NAME_OR_PASSWORD, Phone.Tap("Add"));
            Phone.Answer("OK");
            Phone.Type("#passwordEntry", MarkPassword);

            var screen = Dashboard(Phone.Tap("Add"));

            Assert.Contains(Tabs, screen);
            Assert.Contains("Jack Collins", Phone.Tap("menu"));
        }

        [Fact]
        public void ParentLinkedToSeveralContactsPicksAProfile()
        {
            var screen = SignIn(Sarah, SarahPassword);
            Assert.Contains("SelectProfilePage", screen);
            Assert.Contains("Brookfield Primary School", screen);
            Assert.Contains("Hillcrest Academy", screen);
            Assert.DoesNotContain("St Anne", screen);
            // The profile picker lists only the active schools and keeps Add disabled until a
            // profile row is tapped.
            Assert.Contains("[Add] (disabled)", screen);

            Phone.Tap("Hillcrest Academy");
            Dashboard(Phone.Tap("Add"));

            Assert.Contains("Jack Collins", Phone.Tap("menu"));
        }

        [Fact]
        public void ReturningUserUnlocksWithThePinAndSeesRefreshedDetails()
        {
            SignInAsMark();
            // Renaming the pupil on the server after sign-in shows that unlocking fetches the
            // pupil's details again.
            State.Pupil("200517", 8101).FirstName = "Jackson";

            var screen = Restart();
            Assert.Contains("Please enter your 5 digit PIN", screen);
            // A wrong PIN on unlock gives an alert and leaves the PIN page ready for another try.
            Assert.Contains("Please enter correct PIN", Phone.Keys("54321"));
            Phone.Answer("OK");
            Dashboard(Phone.Keys(Pin));

            Assert.Contains("Jackson Collins", Phone.Tap("menu"));
        }

        [Fact]
        public void BiometricUnlockOnADeviceWithASensor()
        {
            // The sensor flag is static and shared by every test, so the finally block sets it
            // back even if an assertion fails.
            Plugin.Fingerprint.CrossFingerprint.SensorAvailable = true;
            try
            {
                Phone.Start();
                Phone.Keys(Pin);
                // With a sensor present, the biometric offer appears on the PIN confirmation step,
                // before the add-account form.
                Assert.Contains("Do you want to turn ON your biometric authentication?", Phone.Keys(Pin));
                Phone.Answer("Yes");
                Phone.Type("#userNameEntry", Mark);
                Phone.Type("#passwordEntry", MarkPassword);
                Dashboard(Phone.Tap("Add"));

                // On restart the fingerprint prompt succeeds with the plugin's default result, so
                // the dashboard opens without a PIN.
                var screen = Dashboard(Restart());

                Assert.Contains("fingerprint prompt", string.Join("\n", Phone.DeviceLog));
                Assert.Contains(Tabs, screen);
            }
            finally
            {
                Plugin.Fingerprint.CrossFingerprint.SensorAvailable = false;
            }
        }

        [Fact]
        public void ForgotPinDeregistersTheDeviceForEachAccountAndStartsAfresh()
        {
            SignInAsSarah();
            // Signing in as Sarah leaves two device registrations, added in the background, so the
            // test waits for them.
            Phone.WaitUntil(s => Devices().Count == 2, TimeSpan.FromSeconds(10));

            Restart();
            Phone.Tap("Forgot PIN?");
            Phone.Tap("Reset");
            // Resetting removes the device's registration for every stored account and returns to
            // first-run PIN setup.
            var screen = Phone.Answer("Yes");

            Assert.Empty(Devices());
            Assert.Contains("Generate PIN", screen);
            Assert.Contains("Please choose your 5 digit PIN", screen);
            Phone.Keys("24680");
            Phone.Keys("24680");
            Phone.Type("#userNameEntry", Mark);
            Phone.Type("#passwordEntry", MarkPassword);
            Dashboard(Phone.Tap("Add"));
            // Only the new account is registered afterwards, so the count settles at one.
            Phone.WaitUntil(s => Devices().Count == 1, TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void ChangePinAndChangePassword()
        {
            SignInAsMark();
            Phone.Tap("Profile");
            Phone.Tap("#btnChangePin");
            // Changing the PIN first checks the current PIN; a wrong one gives an alert.
            Assert.Contains("Entered PIN is not correct", Phone.Keys("11111"));
            Phone.Answer("OK");
            Phone.Keys(Pin);
            // The new PIN is entered twice; the second entry completes the change.
            Phone.Keys("54321");
            Assert.Contains("Changed PIN successfully.", Phone.Keys("54321"));
            // This alert's button is a lower-case "ok", and Answer uses that exact text.
            Phone.Answer("ok");

            Phone.Tap("#btnAccountSettings");
            Phone.Type("Old Password", "Hill!2025");
            Phone.Type("New Password", "Valley!2025");
            Phone.Type("Confirm Password", "Valley!2025");
            // The new and confirm fields are kept after the wrong-old-password alert, so only the
            // old password is retyped before Update.
            Assert.Contains("Old password is not correct", Phone.Tap("Update"));
            Phone.Answer("OK");
            Phone.Type("Old Password", MarkPassword);
            Assert.Contains("ProfileHomepage", Phone.Tap("Update"));
            // The server now holds the hash of the new password, made with the server's own
            // HashPassword.
            Assert.Equal(SchoolState.HashPassword("Valley!2025"), State.Contact("200517", 6102).PasswordHash);

            Restart();
            Assert.Contains("DashboardAttendancePage", Dashboard(Phone.Keys("54321")));
        }

        [Fact]
        public void SwitchPupilSwitchAccountAndAddAnotherAccount()
        {
            // A second contact of Sarah's at Jack's school: switching to Jack asks which one.
            State.Seed.Contacts.Add(new Contact { ID = 6103, SchoolID = "200517", Title = "Ms", FirstName = "Sarah", LastName = "Collins", Email = Sarah, PasswordHash = SchoolState.HashPassword(SarahPassword), Pupils = { 8101 } });
            SignInAsSarah();
            Phone.Tap("menu");
            Phone.Tap("#btnSwitchChild");
            Phone.Tap("Jack Collins");
            // Because two contacts can reach the chosen pupil, Select opens a popup to pick the
            // contact before switching.
            Assert.Contains("SwitchStudentProfilePopup", Phone.Tap("Select"));
            Phone.Tap("Ms Sarah Collins");
            Dashboard(Phone.Tap("Select"));
            Assert.Contains("Jack Collins", Phone.Tap("menu"));

            Phone.Tap("Accounts");
            Phone.Tap("#btnAddAccount");
            Phone.Type("#userNameEntry", Mark);
            Phone.Type("#passwordEntry", MarkPassword);
            Dashboard(Phone.Tap("Add"));
            var screen = Phone.Tap("Accounts");
            Assert.Contains("Ms Sarah Collins | sarah.collins@example.com", screen);
            Assert.Contains("Mr Mark Collins | mark.collins@example.com", screen);

            // An account with more than one profile opens the profile popup when tapped in the
            // accounts list.
            Assert.Contains("SwitchAccountProfilePopup", Phone.Tap("Ms Sarah Collins"));
            Phone.Tap("Ms Sarah Collins");
            Dashboard(Phone.Tap("Select"));
            Phone.Tap("Accounts");

            // Once switched, tapping the same account opens the child picker.
            Assert.Contains("SelectChildPopUpView", Phone.Tap("Ms Sarah Collins"));
        }

        [Fact]
        public void RemovingAnAccountDropsItsDeviceRegistrationsOnTheServerAndTheDevice()
        {
            SignInAsSarah();
            Phone.WaitUntil(s => Devices().Count == 2, TimeSpan.FromSeconds(10));
            Phone.Tap("Accounts");
            Phone.Tap("#btnAddAccount");
            Phone.Type("#userNameEntry", Mark);
            Phone.Type("#passwordEntry", MarkPassword);
            Dashboard(Phone.Tap("Add"));
            // Adding Mark's account adds one registration to Sarah's two.
            Phone.WaitUntil(s => Devices().Count == 3, TimeSpan.FromSeconds(10));

            Phone.Tap("Accounts");
            Phone.Tap("Remove");
            // The screen returned after confirming no longer lists the Sarah account, which shows
            // it was the one removed.
            Assert.DoesNotContain(Sarah, Phone.Answer("Yes"));

            // The server keeps only Mark's registration, and the device's persisted request list
            // keeps only Mark's entry.
            Assert.Equal(6102, Devices().Single().PersonID);
            var records = new PersistenceService().GetObject<List<RegisterUserDeviceModel>>("DeviceRequestCollection");
            Assert.Equal(Mark, records.Single().Email);
        }

        [Fact]
        public void SchoolContactMessageTermsSignUpAndForgotPassword()
        {
            SignInAsSarah();
            Phone.Tap("Profile");
            // The terms and privacy pages open as web content, and each must be closed with
            // #cancelButton before the next tap.
            Assert.Contains("web: Terms and Conditions This service lets parents", Phone.Tap("Terms and Conditions"));
            Phone.Tap("#cancelButton");
            Assert.Contains("web: Privacy Statement The school is the data controller", Phone.Tap("Privacy Policy"));
            Phone.Tap("#cancelButton");
            var screen = Phone.Tap("#btnSchoolContactInformation");
            Assert.Contains("Brookfield Primary School", screen);
            Assert.Contains("office@brookfield-primary.example", screen);
            Assert.Contains("01223 555010", screen);
            Assert.Contains("device: dial 01223 555010", Phone.Tap("#btnPhoneCall"));
            // Send checks the subject first, before the message body.
            Assert.Contains("Please enter the subject field", Phone.Tap("Send"));
            Phone.Answer("OK");
            Phone.Type("#subjectEntry", "Dentist");
            Phone.Type("#messageEntry", "Oliver has a dentist visit on Friday.");
            // The sent confirmation is an alert with a blank title line.
            Assert.Contains("[alert]  \n  Sent", Phone.Tap("Send"));
            Phone.Answer("OK");
            // The message is read from the server's list under the same lock the server uses.
            lock (State.Sync)
                Assert.Contains(State.Messages, m => m.SenderID == 5001 && m.RecipientID == 0 && m.Subject == "Dentist");

            Phone.Tap("Accounts");
            Phone.Tap("#btnAddAccount");
            // Forgotten-password and sign-up open the device browser at paths under the test
            // server's own address.
            Assert.Contains("device: open " + Server.GetAddress() + "/MCAS/MCSForgottenLogin", Phone.Tap("Forgot Password?"));
            Assert.Contains("/ParentSignUp.aspx", Phone.Tap("Sign Up"));
        }

        [Fact]
        public void OptionsFormsOpenFromTheMenu()
        {
            SignInAsMark();
            var screen = OpenMenu("Options");
            Assert.Contains("GCSE Options", screen);
            Assert.Contains("Enrichment Activity | ", screen);

            screen = Phone.Tap("GCSE Options");

            Assert.Contains("OptionsFormPage", screen);
            // The options form is shown in a web view at a path under the server's address, for
            // the pupil's school id.
            Assert.Contains("web: " + Server.GetAddress() + "/schools/200517/options/form/", screen);
        }

        [Fact]
        public void PushRegistrationAlertAndOpeningAMessageNotification()
        {
            SignInAsMark();
            Phone.WaitUntil(s => Devices().Count == 1, TimeSpan.FromSeconds(10));
            var device = Devices().Single();
            Assert.Equal(6102, device.PersonID);
            // The device token the app sent to the server starts with "push-".
            Assert.StartsWith("push-", device.DeviceToken);

            // A push received while the app is open shows an in-app alert rather than moving to
            // another page.
            Assert.Contains("You have a new message", Phone.Push("{\"page\":\"MESSAGES\",\"schoolId\":\"200517\"}"));
            Phone.Answer("OK");
            // Opening the notification runs on the host's main loop like a real tap. WaitIdle lets
            // the navigation finish before the screen is read.
            Phone.MainLoop.Invoke(() => Platform.OpenNotification(new Dictionary<string, string> { ["page"] = "MESSAGES", ["schoolId"] = "200517" }));
            Phone.WaitIdle();
            var screen = Phone.Screen();

            Assert.Contains("DashboardConversationListPage", screen);
            // The starred My Child tab carries a badge of one for the unread message.
            Assert.Contains("[*My Child (1)]", screen);
        }

        [Fact]
        public void VersionCheckStaysInForceOnResumeAndOnAddAccount()
        {
            SignInAsMark();
            // A minimum version of "99.0" is above the app's own, so every version check fails
            // from here on.
            State.MinimumAppVersion = "99.0";
            Phone.Sleep();

            // The check runs again when the app resumes from sleep, and OK sends the user to the
            // store.
            Assert.Contains(Constant.MINIMUM_APP_VERSION_MESSAGE, Phone.Resume());
            Assert.Contains("device: open store", Phone.Answer("OK"));
            Phone.Tap("Accounts");
            Assert.Contains(Constant.MINIMUM_APP_VERSION_MESSAGE, Phone.Tap("#btnAddAccount"));
        }

        [Fact]
        public void UnlockWithRevokedCredentialsAsksToSignInAgain()
        {
            SignInAsMark();
            // Changing the password and clearing the server's tokens makes the device's stored
            // credentials fail on the next unlock.
            State.Contact("200517", 6102).PasswordHash = SchoolState.HashPassword("Other!2025");
            State.Tokens.Clear();

            Restart();
            // The PIN is accepted locally, but the server refuses the stored credentials, so the
            // app asks for a new sign-in.
            Assert.Contains(Constant.INVALID_CREDENTIALS, Phone.Keys(Pin));
            Phone.Answer("OK");
            Phone.Type("#userNameEntry", Mark);
            Phone.Type("#passwordEntry", "Other!2025");

            Assert.Contains(Tabs, Dashboard(Phone.Tap("Add")));
        }

        [Fact]
        public void SignInWithoutPupilsIsRefused()
        {
            // This account has no pupils linked, so sign-in stops at the no-students message.
            var screen = SignIn("emma.wright@example.com", "Wright$99");

            Assert.Contains(Constant.NO_STUDENTS_ASSIGNED, screen);
        }

        [Fact]
        public void BiometricFailureFallsBackToThePin()
        {
            SignInAsMark();
            Phone.Tap("Profile");
            // Biometrics are turned on from the profile toggle, unlike the first-run offer used in
            // the earlier test.
            Phone.Toggle("Biometric Authentication");
            Plugin.Fingerprint.CrossFingerprint.SensorAvailable = true;
            // A false next result makes the fingerprint prompt fail, so the app falls back to the
            // PIN page.
            Plugin.Fingerprint.CrossFingerprint.NextResult = false;
            try
            {
                var screen = Restart();
                Assert.Contains("fingerprint prompt", string.Join("\n", Phone.DeviceLog));
                Assert.Contains("FirstPinPage", screen);
                Assert.Contains(Tabs, Dashboard(Phone.Keys(Pin)));
            }
            finally
            {
                Plugin.Fingerprint.CrossFingerprint.SensorAvailable = false;
                // Both plugin flags are static; they go back to no sensor and a succeeding prompt
                // so later tests are not affected.
                Plugin.Fingerprint.CrossFingerprint.NextResult = true;
            }
        }

        [Fact]
        public void NewPinAndPasswordRules()
        {
            SignInAsMark();
            Phone.Tap("Profile");
            Phone.Tap("#btnChangePin");
            Phone.Keys(Pin);
            // A new PIN equal to the current one is refused as soon as it is entered.
            Assert.Contains("Current PIN and New PIN should not be same", Phone.Keys(Pin));
            Phone.Answer("OK");
            // The PIN entry drops non-digits, so "1.2-" leaves "12" in the field, and "468" then
            // makes 12468.
            Assert.Contains("entry #RealEntry = 12 (focused)", Phone.Keys("1.2-"));
            Phone.Keys("468");
            // A confirmation that differs in the last digit is refused, and the test then confirms
            // with the matching 12468.
            Assert.Contains("Entered PIN is not matched", Phone.Keys("12467"));
            Phone.Answer("OK");
            Phone.Keys("12468");
            Phone.Answer("ok");

            Phone.Tap("#btnAccountSettings");
            Phone.Type("Old Password", MarkPassword);
            Phone.Type("New Password", "valley!2025");
            // A new password with a lower-case first letter is refused; "Valley!2025" passes this
            // check and reaches the match check.
            Assert.Contains("Password must have 8 or more characters", Phone.Tap("Update"));
            Phone.Answer("OK");
            Phone.Type("New Password", "Valley!2025");
            Phone.Type("Confirm Password", "Valley!2026");
            Assert.Contains("Passwords do not match", Phone.Tap("Update"));
            Phone.Answer("OK");
            // Neither refused update reaches the server, so the stored hash is still the original
            // password's.
            Assert.Equal(SchoolState.HashPassword(MarkPassword), State.Contact("200517", 6102).PasswordHash);

            Restart();
            // The PIN change saved earlier in the test holds across the restart: the old PIN fails
            // and 12468 unlocks.
            Assert.Contains("Please enter correct PIN", Phone.Keys(Pin));
            Phone.Answer("OK");
            Assert.Contains(Tabs, Dashboard(Phone.Keys("12468")));
        }
    }
}
