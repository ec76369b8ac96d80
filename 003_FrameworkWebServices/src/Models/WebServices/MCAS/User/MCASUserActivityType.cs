/*
 * Lists the user activities that can be recorded: a login, or a visit to a named page.
 */
namespace Framework.WebServices.Models.WebServices.MCAS.User
{
    public enum MCASUserActivityType
    {
        /// <summary>
        /// Values are implicit, so UserLogin is 0 and AttendancePage is 1, up to MessagesPage at
        /// 14. Inserting a member shifts every later value.
        /// </summary>
        UserLogin,

        AttendancePage,
        BehaviourPage,
        TimetablePage,
        ExamTimetablePage,
        ExamResultsPage,
        HomeworkExtendedPage,
        HomeworkBehaviourPage,
        ParentsEveningPage,
        ParentalConsentsPage,
        OutstandingPaymentsPage,
        ReportsPage,
        AcademicCalendarPage,
        AnnouncementsPage,
        MessagesPage
    }
}
