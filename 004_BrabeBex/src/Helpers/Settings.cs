/*
 * Exposes each value kept on the device as a static property whose key is the property's own name,
 * so renaming a property leaves the old value behind under the old key. When nothing is stored, a
 * read returns the given default: mostly empty text, false or zero, but null for the two selection
 * JSON values. The add-account flag's default is computed on each read from whether loginPIN is
 * empty, so it follows the PIN until the flag itself is written. ClearSettings resets everything
 * but the device token, and SetSelection rewrites the selection values from one environment.
 */
using Framework.Business.Parent.Contracts.Environment;
using BrabeBex.Models;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace BrabeBex.Helpers
{
    /// <summary>
    /// The app's values kept on the device through Plugin.Settings, so they survive a restart.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Fetched from CrossSettings on every access rather than held, so each property goes to
        /// the platform store directly.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// Holds the selected contact's id as text, written by SetSelection.
        /// </summary>
        public static string userID { get => AppSettings.GetValueOrDefault(nameof(userID), ""); set => AppSettings.AddOrUpdateValue(nameof(userID), value); }
        /// <summary>
        /// Null rather than empty until SetSelection stores SchoolInfoModel JSON here, so readers
        /// can tell no selection from a stored one.
        /// </summary>
        public static string SelectedSchoolDetails { get => AppSettings.GetValueOrDefault(nameof(SelectedSchoolDetails), (string)null); set => AppSettings.AddOrUpdateValue(nameof(SelectedSchoolDetails), value); }
        /// <summary>
        /// Likewise null until SetSelection stores SelectChildModel JSON for the selected pupil.
        /// </summary>
        public static string SelectedStudentInformation { get => AppSettings.GetValueOrDefault(nameof(SelectedStudentInformation), (string)null); set => AppSettings.AddOrUpdateValue(nameof(SelectedStudentInformation), value); }
        public static string SelectedYearRecord { get => AppSettings.GetValueOrDefault(nameof(SelectedYearRecord), ""); set => AppSettings.AddOrUpdateValue(nameof(SelectedYearRecord), value); }
        /// <summary>
        /// SetSelection always sets this to true, whatever the school.
        /// </summary>
        public static bool IsPrivateSchool { get => AppSettings.GetValueOrDefault(nameof(IsPrivateSchool), false); set => AppSettings.AddOrUpdateValue(nameof(IsPrivateSchool), value); }
        public static bool IsAdmissionFormNeedsToBeShown { get => AppSettings.GetValueOrDefault(nameof(IsAdmissionFormNeedsToBeShown), false); set => AppSettings.AddOrUpdateValue(nameof(IsAdmissionFormNeedsToBeShown), value); }
        public static string loginPIN { get => AppSettings.GetValueOrDefault(nameof(loginPIN), ""); set => AppSettings.AddOrUpdateValue(nameof(loginPIN), value); }
        public static bool isBiometricAuthenticationON { get => AppSettings.GetValueOrDefault(nameof(isBiometricAuthenticationON), false); set => AppSettings.AddOrUpdateValue(nameof(isBiometricAuthenticationON), value); }
        public static bool IsNotificationReceived { get => AppSettings.GetValueOrDefault(nameof(IsNotificationReceived), false); set => AppSettings.AddOrUpdateValue(nameof(IsNotificationReceived), value); }
        public static string DynamicTabInfo { get => AppSettings.GetValueOrDefault(nameof(DynamicTabInfo), ""); set => AppSettings.AddOrUpdateValue(nameof(DynamicTabInfo), value); }
        public static string NotificationPage { get => AppSettings.GetValueOrDefault(nameof(NotificationPage), ""); set => AppSettings.AddOrUpdateValue(nameof(NotificationPage), value); }
        public static string NotificationSchoolId { get => AppSettings.GetValueOrDefault(nameof(NotificationSchoolId), ""); set => AppSettings.AddOrUpdateValue(nameof(NotificationSchoolId), value); }
        public static string NotificationRecordId { get => AppSettings.GetValueOrDefault(nameof(NotificationRecordId), ""); set => AppSettings.AddOrUpdateValue(nameof(NotificationRecordId), value); }
        /// <summary>
        /// First and last name are also written by SetSelection and may be null there.
        /// </summary>
        public static string userFirstName { get => AppSettings.GetValueOrDefault(nameof(userFirstName), ""); set => AppSettings.AddOrUpdateValue(nameof(userFirstName), value); }
        public static string userLastName { get => AppSettings.GetValueOrDefault(nameof(userLastName), ""); set => AppSettings.AddOrUpdateValue(nameof(userLastName), value); }
        public static int senderMessageCount { get => AppSettings.GetValueOrDefault(nameof(senderMessageCount), 0); set => AppSettings.AddOrUpdateValue(nameof(senderMessageCount), value); }
        public static string StudentExamsTimeTableInfo { get => AppSettings.GetValueOrDefault(nameof(StudentExamsTimeTableInfo), ""); set => AppSettings.AddOrUpdateValue(nameof(StudentExamsTimeTableInfo), value); }
        public static string PushNotificationAccountInfoList { get => AppSettings.GetValueOrDefault(nameof(PushNotificationAccountInfoList), ""); set => AppSettings.AddOrUpdateValue(nameof(PushNotificationAccountInfoList), value); }
        public static int PageActionCount { get => AppSettings.GetValueOrDefault(nameof(PageActionCount), 0); set => AppSettings.AddOrUpdateValue(nameof(PageActionCount), value); }
        public static string DeviceToken { get => AppSettings.GetValueOrDefault(nameof(DeviceToken), ""); set => AppSettings.AddOrUpdateValue(nameof(DeviceToken), value); }
        // Until a PIN is chosen the PIN page offers to generate one.
        public static bool shouldDisplayAddAccountScreen { get => AppSettings.GetValueOrDefault(nameof(shouldDisplayAddAccountScreen), string.IsNullOrEmpty(loginPIN)); set => AppSettings.AddOrUpdateValue(nameof(shouldDisplayAddAccountScreen), value); }
        public static bool isStudentYearSelectedForFirstTime { get => AppSettings.GetValueOrDefault(nameof(isStudentYearSelectedForFirstTime), false); set => AppSettings.AddOrUpdateValue(nameof(isStudentYearSelectedForFirstTime), value); }
        public static bool isBiometricAlertDisplayed { get => AppSettings.GetValueOrDefault(nameof(isBiometricAlertDisplayed), false); set => AppSettings.AddOrUpdateValue(nameof(isBiometricAlertDisplayed), value); }
        public static bool isAppInstalled { get => AppSettings.GetValueOrDefault(nameof(isAppInstalled), false); set => AppSettings.AddOrUpdateValue(nameof(isAppInstalled), value); }
        public static string SaveOptionStrings { get => AppSettings.GetValueOrDefault(nameof(SaveOptionStrings), ""); set => AppSettings.AddOrUpdateValue(nameof(SaveOptionStrings), value); }
        public static string BehaviourConfiguration { get => AppSettings.GetValueOrDefault(nameof(BehaviourConfiguration), ""); set => AppSettings.AddOrUpdateValue(nameof(BehaviourConfiguration), value); }

        /// <summary>
        /// The push token is the device's (written by the platform's push service), so it is kept.
        /// </summary>
        public static void ClearSettings()
        {
            var deviceToken = DeviceToken;
            // Afterwards every other property reads its default, and shouldDisplayAddAccountScreen
            // reads true because loginPIN is now empty.
            AppSettings.Clear();
            DeviceToken = deviceToken;
        }

        /// <summary>
        /// Copies the selected contact, school and pupil of the app environment into the values
        /// that the data-access classes read.
        /// </summary>
        public static void SetSelection(IAppEnvironment appEnvironment)
        {
            // SelectedAccountProfile and SelectedAccount are used without null checks, so call
            // this only once both are selected. When SelectedUserDetails is null, both name
            // settings are set to null.
            var profile = appEnvironment.SelectedAccountProfile;
            // The contact id is stored as text, so 42 becomes "42".
            userID = profile.ContactId.ToString();
            userFirstName = appEnvironment.SelectedUserDetails?.FirstName;
            userLastName = appEnvironment.SelectedUserDetails?.LastName;
            // Every school is reached through the base-address proxy, which routes on these headers.
            IsPrivateSchool = true;
            // Bundles the school details JSON with the profile's school id and email and the
            // account's password, so one read of SelectedSchoolDetails gives all four.
            SelectedSchoolDetails = JsonConvert.SerializeObject(new SchoolInfoModel(appEnvironment.SelectedSchoolDetailsJObject, profile.SchoolId, profile.Email, appEnvironment.SelectedAccount.Password));
            // Written right after the school values, so both describe the same environment
            // snapshot.
            SelectedStudentInformation = JsonConvert.SerializeObject(new SelectChildModel(appEnvironment.SelectedStudentDetailsJObject));
        }
    }
}
