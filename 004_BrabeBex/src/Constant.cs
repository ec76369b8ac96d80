/*
 * Holds the API endpoint paths, base addresses, user-facing message texts and event names, plus
 * two methods that pick a base address for a school. GetMCASBaseUrl picks a host without any I/O,
 * from the first character of a six-character school ID. GetBaseUrl instead asks an
 * IBaseAddressStore taken from the app's service container, and returns null on any failure.
 * Callers join the relative paths to whichever base they obtain: entries ending in a slash expect
 * an identifier appended, and entries with {0}-style tokens expect formatting. Every member is
 * static, so all values are shared by every caller.
 */
using Framework.Business.Contracts.Environment;
using Framework.WebServices.Enums;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;
using Serilog;

namespace BrabeBex
{
    /// <summary>
    /// Helper class to handle all the constant values we require to perform API calls
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// Maps a school ID to a portal host. Only IDs of exactly six characters are inspected, and
        /// their first character picks one of five stage hosts for 8, 7, 6, 5 or 4. Any other
        /// length or leading character falls back to MCAS_BASE_URL. For example, "712345" gives the
        /// second stage host, while "312345" and "71234" both give the fallback. schoolId must not
        /// be null, because Length is read before any other check.
        /// </summary>
        public static string GetMCASBaseUrl(string schoolId)
        {
            if (schoolId.Length == 6)
            {
                // Substring(0, 1) yields a one-character string, so the cases compare strings, not
                // chars; a leading space or letter matches none of them and drops through to the
                // fallback.
                var stage = schoolId.Substring(0, 1);
                switch (stage)
                {
                    case "8":
                        return "https://stage-one.portal.example";
                    case "7":
                        return "https://stage-two.portal.example";
                    case "6":
                        return "https://stage-three.portal.example";
                    case "5":
                        return "https://stage-four.portal.example";
                    case "4":
                        return "https://stage-five.portal.example";
                }
            }

            // Reached for IDs that are not six characters long and for unmatched first characters.
            // The field is read at call time, so if it has been reassigned, the new value is
            // returned.
            return MCAS_BASE_URL;
        }

        /// <summary>
        /// Asks the registered IBaseAddressStore for the parent-user address of schoolId and awaits
        /// it. Unlike GetMCASBaseUrl, its result depends on the store, not on the ID's digits.
        /// Callers must handle null, which comes back whenever any step throws, or if the store
        /// itself yields null.
        /// </summary>
        public static async Task<string> GetBaseUrl(string schoolId)
        {
            try
            {
                // GetRequiredService throws when no IBaseAddressStore is registered. That
                // exception lands in the catch below like any store failure, so a missing
                // registration shows up only as a logged error and a null result.
                var baseAddressStore = AppContainer.ServiceProvider.GetRequiredService<IBaseAddressStore>();
                // UserType is fixed to Parent, so this helper never resolves addresses for other
                // user types; the third argument is always false here.
                var address = await baseAddressStore.GetBaseAddressAsync(schoolId, UserType.Parent, false);
                return address;
            }
            catch (Exception e)
            {
                // The exception is logged through the global Serilog logger and swallowed. Nothing
                // is rethrown, so awaiting callers never see the original error, only the null
                // below.
                Log.Logger.Error(e, "GetBaseUrl failed!");
            }
            return null;
        }
        /// <summary>
        /// An absolute base that already includes an API path segment; neither method in this class
        /// uses it.
        /// </summary>
        public static String MIS_BASE_URL = "https://mis.portal.example/nucleus/api";
        /// <summary>
        /// Fallback host returned by GetMCASBaseUrl. Like the other non-readonly string fields, it
        /// is a mutable static, so reassigning it changes the result of every later call.
        /// </summary>
        public static String MCAS_BASE_URL = "https://www.parentportal.example";

        /// <summary>
        /// Relative paths ending in a slash expect an identifier or further segments appended by
        /// the caller. Those without a trailing slash are used as they stand or with a query
        /// string.
        /// </summary>
        public static String PRODUCT_IMAGE = "api/v1/mcas/products/image/";
        public static String GET_PAYPOINT_BALANCE = "api/v1/mcas/payments/getUserPayPointBalance";
        public static String GET_PAYPOINT_BARCODE = "api/v1/mcas/payments/getUserPayPointBarcode";
        public static String STUDENTS = "api/v1/students/";
        public static String DINNER_BALANCE = "dinnerbalance";

        /// <summary>
        /// Unlike the relative API paths, this is a full address and needs no base joined to it.
        /// </summary>
        public static String FORGOT_PASSWORD_LINK = "https://www.parentportal.example/MCAS/MCSForgottenLogin";

        public static String USERDETAILS = "api/v1/mcas/user/details/";
        public static String FIND_MESSAGES = "api/v1/mcas/user/findMessages/";
        /// <summary>
        /// Begins with a slash, unlike most entries. When resolved against a base Uri, a leading
        /// slash discards any path on the base and starts from the host root.
        /// </summary>
        public static String TEACHER_LISTING = "/api/v1/mcas/user/teachers/";
        public static String SEND_SCHOOL_MESSAGE = "api/v1/mcas/user/sendMessage";
        public static String SCHOOL_DETAILS = "api/v1/school/details/";
        public static String DELETE_MESSAGES = "api/v1/mcas/user/deleteMessages";

        /// <summary>
        /// TERMS_AND_CONDITION and PRIVACY_POLICY hold the same address. Anything that tells the
        /// two apart has to come from what is appended to it.
        /// </summary>
        public static String TERMS_AND_CONDITION = "https://www.parentportal.example/proxy/config/";
        public static String PRIVACY_POLICY = "https://www.parentportal.example/proxy/config/";
        public static String STUDENT_BEHAVIOUR_LISTING = "api/v1/timetable/mcas/years/";
        public static String HOMEWORK_LISTING = "api/v1/mcas/homework/extendeddetails/";
        public static String HOMEWORK_ASSIGNMENT_LISTING = "api/v1/mcas/assignments/";
        public static String HOMEWORK_ASSIGNMENT_RESOURCE_CONVERTURL = "api/v1/mcas/AssignmentsResource/";
        public static String STUDENT_REPORT_LISTING = "api/v1/studentDetails/reports/";
        public static String STUDENT_REPORT_DETAILS_LISTING = "api/v1/studentDetails/report";
        public static String MCAS_PAGES = "api/v1/mcas/pages";
        public static String STUDENT_ATTENDANCEDETAIL = "api/v1/attendance/mcas/details/";
        public static String HOMEWORK_LIST = "api/v1/mcas/homework/info/";
        public static String STUDENT_EXAM_TIMETABLE_LIST = "api/v1/exams/mcas/timetable/";
        public static String SUBJECTWISE_ATTENDANCE = "api/v1/attendance/mcas/tableRawData/";
        public static String SAVE_USER_ACCOUNT_SETTINGS = "api/v1/mcas/user/saveUserAccountSettings";
        public static String SHOW_EXAMTIMETABLE_PERMISSION = "api/v1/mcas/configuration/";
        public static String HOMEWORK_BEHAVIOR = "api/v1/mcas/homework/behaviour/";
        public static String EXTENDED_HOMEWORK_ISENABLED = "api/v1/mcas/configurations";   
        /// <summary>
        /// Ends with a question mark, so query parameters are appended directly rather than path
        /// segments.
        /// </summary>
        public static String TIME_TABLE = "api/v1/timetable/mcas/studentTimetableByWeekStart?";
        public static String ACADEMIC_CALENDER = "api/v1/calendars/mcas/academiccalendar";
        public static String EXAM_RESULT = "api/v1/exams/mcas/results/";
        public static String ANNOUNCEMENT_LIST = "api/v1/mcas/announcements/get/";
        public static String ANNOUNCEMENT_GET_FILE = "api/v1/mcas/announcements/getFile";
        public static String ANNOUNCEMENT_REMOVE = "api/v1/mcas/announcements/remove/";
        public static String NOTIFICATION_REGISTER = "api/v1/devices/register";
        public static String NOTIFICATION_UNREGISTER = "api/v1/devices/deregister";
        public static String GetParentAppMinimumVersion = "api/v1/devices/getParentAppMinimumVersion";
        public static String NOTIFICATION_UPDATE = "api/v1/devices/update";
        public static String STUDENT_BEHAVIOUR = "api/v1/eventRecords/mcas/chronologicalEventDetails/";
        public static String BEHAVIOUR_CONFIGURATIONS = "api/v1/eventRecords/mcas/eventsTableConfiguration";
        public static String FIND_PARENTS_EVENING = "api/v1/parentsevening/mcas/findParentsEvenings";
        public static String FIND_PARENTS_EVENING_APPOINTMENTS = "api/v1/parentsevening/mcas/findAppointments/";
        public static String FIND_PARENTS_EVENING_TIME_SLOTS = "api/v1/parentsevening/mcas/findTimeSlots/";
        public static String BOOK_TIME_SLOTS = "api/v1/parentsevening/mcas/bookTimeSlot";
        public static String DELETE_TIME_SLOTS = "api/v1/parentsevening/mcas/deleteTimeSlot";
        public static String HOMEWORK_RESOURCE = "api/v1/mcas/homework/resourceFile/";
        /// <summary>
        /// The positional {0} to {3} tokens in entries such as this are composite-format
        /// placeholders, and nothing in this class fills them. A string.Format call with fewer
        /// arguments than the highest index needs throws FormatException.
        /// </summary>
        public static String QUIZ_RESOURCE = "api/v1/students/{0}/quizzes/resources/{1}/{2}/{3}/";
        /// <summary>
        /// Not a path: a single word kept alongside the endpoints.
        /// </summary>
        public static string SHOW_ADS_VISIBILITY = "school";
        public static string SAVE_USER_ACTIVITY = "api/v1/mcas/user/saveUserActivity";
        public static string FIND_PRODUCT_CATALOGUE = "api/v1/mcas/products/findProductCatalogue/";
        public static string ORDERS_BY_USER = "api/v1/mcas/orders/OrdersByUser/";
        public static string DATA_REQUEST = "14";
        public static string LOGIN_REQUEST = "15";
        public static string ENROLLED_GROUP_TYPE = "api/v1/mcas/clubsandtrips/Enrolled/";
        public static string AVAILABLE_GROUP_TYPE = "api/v1/mcas/clubsandtrips/Available/";
        public static string WAITING_LIST_GROUP_TYPE = "api/v1/mcas/clubsandtrips/WaitingList/";
        public static string AVAILABLE_CLUBS_AND_TRIPS_DETAIL = "api/v1/mcas/clubsandtrips/GetClubDetail/";
        public static string CHECK_AND_ENROLL_STUDENTS = "/api/v1/mcas/clubsandtrips/CheckAndEnrolStudents/";
        public static string FIND_PARENTAL_CONSENTS = "api/v1/mcas/parentalconsents/StudentParentalConsents/";
        public static string SAVE_PARENTAL_CONSENTS = "api/v1/mcas/parentalconsents/SaveStudentParentalConsents";
        public static string FIND_OUTSTANDING_PAYMENTS = "api/v1/mcas/payments/FindOutstandingPayments/";
        public static string GET_PRODUCT_VARIATIONS = "api/v1/mcas/products/getProductVariations/";
        public static string FIND_PRODUCTS_PAYMENT_INSTALMENTS = "api/v1/mcas/payments/findProductsAndPaymentInstalments/";
        public static string DELETE_USER_CARD_DETAILS = "api/v1/mcas/payments/deleteUserCardDetails/";
        public static string CHECK_INVITATION_CODE = "api/v1/mcas/auth/redeemInvitationCode/";
        public static string SAVE_INVITATION_USER_DETAILS = "api/v1/mcas/auth/saveUserDetails";
        public static string SAVE_STUDENT_CLUB_SCHEDULES = "api/v1/mcas/clubsandtrips/SaveStudentClubSchedules/";
        public static string WraparoundClubReservation = "api/v1/mcas/clubsandtrips/WraparoundClubReservation/";
        public static string SAVE_STUDENT_CLUB_PREFERENCES = "api/v1/mcas/clubsandtrips/SaveStudentPreferences/";
        public static string FIND_OUTSTANDING_BALANCES = "api/v1/mcas/payments/FindOutstandingBalances/";
        public static string GET_BEHAVIOUR_EVENTS_POINTS = "api/v1/eventRecords/mcas/eventdetails/";
        public static string GET_ON_REPORT = "api/v1/studentdetails/onReport/";

        public static string GET_IMPORTANT_DOCUMENTS = "api/v1/mcas/importantDocuments/";
        public static string GET_IMPORTANT_DOCUMENT_FILE = "api/v1/mcas/importantDocuments/file/";

        public static string GET_CONVERSATIONS = "api/v1/person/{0}/conversations";
        public static string GET_USER_PHOTO = "api/v1/person/rawphoto/";
        public static string SEND_MESSAGE = "api/v1/person/{0}/messages";

        public static string GET_SCHOOL_LOGO = "api/v1/school/logo";
        public static string START_ORDER_PROCESS = "api/v1/mcas/orders/startOrderProcess";
        public static string GET_ENCRYPTED_WORLDPAY_RETURNS = "api/v1/mcas/orders/getEncryptedWorldPayReturns";
        public static string END_ORDER_PROCESS = "api/v1/mcas/orders/endOrderProcess";
        public static string AFTER_3D_SECURITY = "api/v1/mcas/orders/after3DSecurityCheck";

        public static string CLUBS_AND_TRIPS_FINDCLUBWAITINGLIST = "api/v1/mcas/clubsandtrips/WaitingList";
        public static string CLUBS_AND_TRIPS_REMOVEFROMCLUBWAITINGLIST = "api/v1/mcas/clubsandtrips/RemoveFromClubWaitingList";
        public static string CLUBS_AND_TRIPS_ADDTOCLUBWAITINGLIST = "api/v1/mcas/clubsandtrips/AddToClubWaitingList/";

        /// <summary>
        /// Three placeholders plus a leading slash; the order of the formatting arguments decides
        /// which identifier lands in which segment.
        /// </summary>
        public static string GET_MESSAGE_ATTACHMENT = "/api/v1/person/{0}/messages/{1}/attachments/{2}";

        public static string CHECK_CLUB_RESERVATION = "api/v1/mcas/clubsandtrips/CheckAndPlaceClubBasketReservation/";
        public static string GET_CLUB_RESERVATION = "api/v1/mcas/clubsandtrips/GetClubBasketReservation/";
        public static string REMOVE_CLUB_RESERVATION = "api/v1/mcas/clubsandtrips/RemoveClubBasketReservation/";

        public static string GET_DATA_COSENT_DOCUMENTS = "api/v1/mcas/personDetails/consentDocuments/";
        public static string SAVE_DATA_CONSENT = "api/v1/mcas/personDetails/saveUserConsent";
        public static string GET_USER_DOCUMENT_CONSENT = "api/v1/mcas/personDetails/getUserConsent/";
        public static string GET_PERSONAL_DETAILS = "api/v1/mcas/personDetails/";
        public static string GET_PERSONAL_DETAILS_MB = "api/v1/mcas/personDetails/contact/{0}";
        public static string SAVE_PERSONAL_DETAILS = "api/v1/mcas/personDetails/save";

        public static string GET_PREFIXES = "api/v1/lookup/prefixes";
        public static string GET_FORMS_OF_WRITTEN_CONSENT = "api/v1/lookup/formsofwrittencontact";
        public static string GET_TELEPHONE_TYPES = "api/v1/lookup/telephonetypes";
        public static string GET_STUDENT_LOOKUP = "api/v1/lookup/studentlookup";
        public static string GET_EMAIL_TYPES = "api/v1/lookup/emailtypes";

        public static string GET_STUDENT_MEDICAL = "api/v1/lookup/medicallookup";
        public static string GET_ADDRESS_TYPES = "api/v1/lookup/addresstypes";
        public static string GET_POSTCODE_ADDRESS = "api/v1/lookup/addressByPostCode/";
        public static string GET_STUDENT_SEN = "api/v1/studentdetails/needs/";
        public static string GET_RELATIONSHIP_TYPES = "api/v1/lookup/relationtypes/";

        public static string GET_ADDITIONAL_CONTACTS = "api/v1/mcas/personDetails/getothercontacts/{0}/";
        /// <summary>
        /// The placeholders sit in separate segments: {0} and {1} come before the fixed
        /// userdefinedfields segment and {2} comes after it, so the arguments must follow that
        /// order.
        /// </summary>
        public static string GET_UDF = "/api/v1/mcas/personDetails/{0}/{1}/userdefinedfields/{2}";
        public static string SAVE_UDF = "/api/v1/mcas/personDetails/savepersonudfs";

        public static string GET_SCHOOLS = "/api/v1/lookup/schools";

        public static string MagicLink_Get = "api/v1/mcas/auth/MagicLink";
        public static string QuizList = "api/v1/mcas/quiz/extendeddetails/{0}/{1}/{2}/{3}";

        public static string GET_COUNTRIES = "api/v1/lookup/countries";

        public static string STUDENT_DINNER_DETAILS = "api/v1/dinner/FindStudentDinnerDetails/{0}";
        public static string STUDENT_DINNER_HIDDEN_MENUS = "api/v1/dinner/FindClashedMealSelections/{0}";

        public static string PARENTSEVENING_AUTOBOOK_GETSLOTS = "api/v1/parentsevening/mcas/autoBookFindSlots/{0}/{1}/{2}/{3}";
        public static string PARENTSEVENING_AUTOBOOK = "api/v1/parentsevening/mcas/autoBookSaveTimeSlots";

        public static string IS_ITEM_IN_STOCK = "api/v1/mcas/orders/isItemInStock";

        /// <summary>
        /// Display texts for errors and confirmations, held as fields so every reference shares one
        /// wording.
        /// </summary>
        public static String WRONG_DETAIL_MESSAGE_ADD_ACCOUNT = "Wrong School Reference.";
        public static String WRONG_USER_NAME_OR_PASSWORD = "Wrong Email Address or Password";
        public static String NO_STUDENTS_ASSIGNED = "There is no student assigned to this login.";
        public static String OK_Message = "OK";
        public static String SCHOOL_USER_ALREADY_ADDED_MESSAGE = "This user is already added.";
        public static String LOST_CONNECTIVITY = "No Network Connection";
        public static String INVALID_DATE_SELECTED = "Please select a valid date";
        public static string CANCEL_SUCCESSFULLY = "Cancelled Successfully";
        public static string SOMETHING_WENT_WRONG = "Something went wrong";
        public static string INVALID_APPLICATION = "Invalid Application";
        public static string INVALID_LINK = "Invalid Link";
        public static string PleaseEnterSchoolid = "Please enter school ID";
        public static string PleaseEnterUsername = "Please enter username";
        public static string PleaseEnterPassword = "Please enter password";
        public static string PleaseEnterEmail = "Please enter Email";
        public static string PleaseEnterWithoutSpace = "Please enter value without space";

        /// <summary>
        /// Despite the field name, the text tells the user that the session expired and asks for a
        /// new login.
        /// </summary>
        public static string INVALID_CREDENTIALS = "Session expired, please login again to the app.";

        public static string MINIMUM_APP_VERSION_MESSAGE = "You are not currently using the latest version of the MyChildAtSchool App. Please go to your app store and download the latest version before you can continue.";

        // Log Event Analysis Key Value
        public static readonly string AppOnStartEvent = "App OnStart";
        /// <summary>
        /// These log event keys are readonly, unlike the surrounding fields, so they cannot be
        /// reassigned after the type is initialized.
        /// </summary>
        public static readonly string AppOnResumeEvent = "App OnResume";
        public static readonly string AppOnSleepEvent = "App OnSleep";
        public static readonly string InitAppEnvironmentEvent = "Init App Environment";
        public static readonly string AddAccountEvent = "Add Account";
        public static readonly string SwitchAccountEvent = "Switch Account";
        public static readonly string DisplayAccountsEvent = "Display Accounts";

        // Analytics event names
        public static String USER_LOGIN = "User Logged In";

        /// <summary>
        /// Page-visit event names, one per screen, used as analytics keys.
        /// </summary>
        public static String ATTENDANCE_TAPPED_MESSAGE = "Visited Attendance Page";
        public static String BEHAVIOUR_TAPPED_MESSAGE = "Visited Behaviour Page";
        public static String TIMETABLE_TAPPED_MESSAGE = "Visited Timetable Page";
        public static String EXAM_TIMETABLE_TAPPED_MESSAGE = "Visited Exam Timetable Page";
        public static String EXAM_RESULTS_MESSAGE = "Visited Exam Results Page";
        public static String HOMEWORK_MESSAGE = "Visited Homework Extended Page";
        public static String HOMEWORK_BEHAVIOUR_MESSGAE = "Visited Homework Behaviour Page";
        public static String PARENTS_EVENING_MESSAGE = "Visited Parents Evening Page";
        public static String PARENTAL_CONSENTS_MESSAGE = "Visited Parental Consents Page";
        public static String OUTSTANDING_PAYMENT_MESSAGE = "Visited Outstanding Payments Page";
        public static String REPORTS_MESSAGE = "Visited Reports Page";
        /// <summary>
        /// Carries the same text as TIMETABLE_TAPPED_MESSAGE, so events recorded under either field
        /// cannot be told apart by name.
        /// </summary>
        public static String TIMETABLE_MESSAGE = "Visited Timetable Page";
        public static String ACADEMIC_CALENDER_MESSAGE = "Visited Academic Calender Page";
        public static String ANNOUNCEMENT_MESSAGE = "Visited Announcement Page";
        public static String MESSAGES_MESSAGE = "Visited Message Page";
    }
}
