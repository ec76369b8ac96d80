/*
 * Fills this object's own public properties by reflection from a key/value table: each row names a
 * property, and its text is converted to that property's type and assigned. Rows whose key matches
 * no property, or whose value is null, are skipped. Unknown keys are therefore ignored, and
 * missing keys leave their defaults of null, false, zero or DateTime.MinValue. Conversion uses the
 * invariant culture, so the same text gives the same value on every device.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    /// <summary>
    /// The school's settings from api/v1/mcas/configurations: each row's KeyName names a property
    /// and its KeyValue is read as that property's type (a list property from comma-separated text,
    /// a flag from "1"/"true").
    /// </summary>
    public class ConfigurationModel
    {
        /// <summary>
        /// Leaves every setting at its default, the same as a table with no rows.
        /// </summary>
        public ConfigurationModel()
        {
        }

        public ConfigurationModel(JObject data)
        {
            // A missing Table reads as an empty array, giving the same all-default object.
            foreach (var row in data["Table"] ?? new JArray())
            {
                // GetProperty matches the exact public name, case included, so "isworldpayenabled"
                // matches nothing and is skipped. A null KeyName becomes the empty string, which
                // also matches nothing.
                var property = GetType().GetProperty((string)row["KeyName"] ?? "");
                // A JSON number or boolean casts to its text, so 1 gives "1" and true gives
                // "True", which the flag test still accepts.
                var value = (string)row["KeyValue"];
                if (property == null || value == null) continue;
                var type = property.PropertyType;
                // Anything other than "1" or "true" in any case, such as "0" or "yes", makes a
                // flag false. Number or date text that can't be parsed throws, and the exception
                // ends the whole constructor.
                object converted;
                // Split keeps empty parts and spaces as they are: "Present, #00FF00" gives
                // "Present" and " #00FF00" with its leading space, and empty text gives one empty
                // element.
                if (type == typeof(string[])) converted = value.Split(',');
                else if (type == typeof(bool)) converted = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
                else if (type == typeof(string)) converted = value;
                else if (type == typeof(DateTime)) converted = DateTime.Parse(value, CultureInfo.InvariantCulture);
                else converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                // Rows are assigned in table order, so a repeated key keeps its last value.
                property.SetValue(this, converted);
            }
        }

        // Module titles
        public string AcademicCalenderTitle { get; set; }
        /// <summary>
        /// Titles are plain strings and stay null when their row is absent.
        /// </summary>
        public string BehaviourModuleTitle { get; set; }
        public string ExamResultsTitle { get; set; }
        public string TimetableTitle { get; set; }
        public string MCASOptionsModuleTitle { get; set; }
        public string MCAS_DinnerMoneyModule_Title { get; set; }

        // Attendance: [0] label, [1] colour
        public bool IncludeLateIntoPresentFigure { get; set; }
        /// <summary>
        /// A string, so its text is kept as given rather than read as a flag.
        /// </summary>
        public string MCASAttendanceModuleHidePeriodTimes { get; set; }
        /// <summary>
        /// A value with no comma gives a one-element array, holding a label but no colour.
        /// </summary>
        public string[] MCASAttendanceModulePresentAttendance { get; set; }
        public string[] MCASAttendanceModuleAuthorisedAbsentAttendance { get; set; }
        public string[] MCASAttendanceModuleUnauthorisedAbsentAttendance { get; set; }
        public string[] MCASAttendanceModuleNotTakenAttendance { get; set; }
        public string[] MCASAttendanceModuleLateAttendance { get; set; }

        // Behaviour
        public string MCASBehaviourModuleEventTypesPositiveText { get; set; }
        public string MCASBehaviourModuleEventTypesPositiveColor { get; set; }
        public string MCASBehaviourModuleEventTypesNegativeText { get; set; }
        public string MCASBehaviourModuleEventTypesNegativeColor { get; set; }
        public string MCASBehaviourModuleEventTypesNaturalText { get; set; }
        public string MCASBehaviourModuleEventTypesNaturalColor { get; set; }
        /// <summary>
        /// Split on commas, whereas MCASBehaviourShowSelectedActionIDs below is a plain string and
        /// keeps its commas.
        /// </summary>
        public string[] MCASBehaviourModuleVisibleEvents { get; set; }
        public string MCASBehaviourShowSelectedActionIDs { get; set; }
        public bool MCASBehaviourShowTotalPointsYTD { get; set; }
        public bool MCASBehaviourShowTotalPointsAllTime { get; set; }

        // Homework
        public string HomeworkTitle { get; set; }
        public string HomeworkDescription { get; set; }
        public string HomeworkDueDateLabel { get; set; }
        public string HomeworkAssignedDateLabel { get; set; }
        public string HomeworkAssignedByLabel { get; set; }
        public string HomeworkResourcesLabel { get; set; }
        public string HomeworkScoreLabel { get; set; }
        public string HomeworkStudentCommentLabel { get; set; }
        public string HomeworkSubmittedLabel { get; set; }
        public string HomeworkTeacherCommenLabel { get; set; }
        public bool IsHomeworkAssignedByEnabled { get; set; }
        public bool IsHomeworkResourcesEnabled { get; set; }
        public bool IsHomeworkScoreEnabled { get; set; }
        public bool IsHomeworkSubmitted { get; set; }
        public bool IsStudentCommentEnabled { get; set; }
        public bool IsteacherCommentEnabled { get; set; }
        /// <summary>
        /// Colours here are stored as given; unlike the calendar models, no ColorHelper step is
        /// applied.
        /// </summary>
        public string MCASHomeworkModule_HomeworkStatusType_Completed_BackgroundColour { get; set; }
        public string MCASHomeworkModule_HomeworkStatusType_Missed_BackgroundColour { get; set; }
        public string MCASHomeworkModule_HomeworkStatusType_NotCompleted_BackgroundColour { get; set; }

        // Exam results
        public bool IsExamResultsCourseEnabled { get; set; }
        public bool IsExamResultsForecastEnabled { get; set; }
        public bool IsExamResultsResult1Enabled { get; set; }
        public bool IsExamResultResult2Enabled { get; set; }
        public bool IsExamResultsMarkGradeEnabled { get; set; }
        public bool IsExamResultsBoardEnabled { get; set; }

        // Consents, documents, messages, parents evening
        public bool MCASAllowParentToParentalConsentEnabled { get; set; }
        public string MCASParentalConsentModuleNoDataExistMessage { get; set; }
        public string MCASParentalConsentModuleRevokesAreNotAllowedMessage { get; set; }
        public string QUALEDORImportantDocumentsModuleNoDataExistMessage { get; set; }
        public string QUALEDORImportantDocumentsModuleNoDataExistMessageColour { get; set; }
        public bool MCASNotificationSettingsEnableContactSchool { get; set; }
        public bool QUALEDORNotificationSettingsEnableContactSchool { get; set; }
        public bool MCASClassListPanelPopupAllowMessageTeacherDirectly { get; set; }
        public bool QUALEDORClassListPanelPopupAllowMessageTeacherDirectly { get; set; }
        public bool MCASParentsEveningSettingsAllowParentTeacherCommunication { get; set; }

        // Payments, clubs, trips, dinners
        public bool IsWorldPayEnabled { get; set; }
        public bool MCASOnlinePaymentModuleEnabled { get; set; }
        public bool QUALEDOROnlinePaymentModuleEnabled { get; set; }
        public bool QUALEDORPayPointEnabled { get; set; }
        public bool MCASOnlinePaymentConfiguration_PreventNegativeBalance { get; set; }
        /// <summary>
        /// Typed as a string, so a value such as "1" stays the text "1" and is not turned into
        /// true.
        /// </summary>
        public string MCASOnlinePaymentConfiguration_EnableOfflinePurchaseMessage { get; set; }
        /// <summary>
        /// Ints go through Convert.ChangeType, so "15" gives 15 while "15.5" or empty text throws.
        /// </summary>
        public int MCASClubBasketReservationDuration { get; set; }
        public int MCASTripsBasketReservationDuration { get; set; }
        public string MCASClubsModuleNoDataMessage { get; set; }
        public string MCASClubsModuleNoDataMessageColour { get; set; }
        public string QUALEDORClubsModuleNoDataMessage { get; set; }
        public string QUALEDORClubsModuleNoDataMessageColour { get; set; }
        public string MCASTripsModuleNoDataMessage { get; set; }
        public string MCASTripsModuleNoDataMessageColour { get; set; }
        public string QUALEDORTripsModuleNoDataMessage { get; set; }
        public string QUALEDORTripsModuleNoDataMessageColour { get; set; }
        public string MCASWraparoundcareClubsModuleNoDataMessage { get; set; }
        public string MCASWraparoundcareClubsModuleNoDataMessageColour { get; set; }
        public string QUALEDORWraparoundcareClubsModuleNoDataMessage { get; set; }
        public string QUALEDORWraparoundcareClubsModuleNoDataMessageColour { get; set; }
        public bool MCASWraparoundcareClubsModuleApplyMinimumDeposit { get; set; }
        /// <summary>
        /// Doubles are read with the invariant culture, so "2.5" gives 2.5 on any device. A comma
        /// counts as a thousands separator, so "2,50" gives 250.
        /// </summary>
        public double MCASWraparoundcareClubsModuleDepositAmount { get; set; }
        public bool MCASApplyMinimumDinnerDeposit { get; set; }
        public double MCASMinimumDinnerDepositAmount { get; set; }
        /// <summary>
        /// Each Enable flag and its value come from separate rows, so either can be set without the
        /// other.
        /// </summary>
        public bool MCASDinnerMoneyModule_EnableAdvanceDinnerMenuDaysNumber { get; set; }
        public int MCASDinnerMoneyModule_AdvanceDinnerMenuDaysNumber { get; set; }
        public bool MCASDinnerMoneyModule_EnableAdvanceTimeDinnerMenuDate { get; set; }
        /// <summary>
        /// DateTime.Parse with the invariant culture reads numeric dates month first, and text
        /// without a time zone gives DateTimeKind.Unspecified.
        /// </summary>
        public DateTime MCASDinnerMoneyModule_AdvanceTimeDinnerMenuDate { get; set; }
    }
}
