/*
 * Wraps the MCAS user endpoints: the current user's details or a user list, each as typed objects
 * or raw text, plus recording logins and page visits. SaveUserActivityAsync maps the activity enum
 * to a description and a type ID, then posts an anonymous object that the executor serializes to
 * JSON.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Framework.WebServices.Contracts.ServiceExecutor;
using Framework.WebServices.Contracts.WebServices.MCAS;
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.MCAS.User;

namespace Framework.WebServices.WebServices.MCAS
{
    public class UserWebServices : IUserWebServices
    {
        private readonly IServiceExecutor _serviceExecutor;
        /// <summary>
        /// Sent as ActivitySource on every saved activity.
        /// </summary>
        private const string Mcas = "MCAS App";

        public UserWebServices(IServiceExecutor serviceExecutor)
        {
            _serviceExecutor = serviceExecutor;
        }

        public async Task<MCASUserDTO> GetUserDetailsAsync(ServiceToken serviceToken)
        {
            return
                await _serviceExecutor.GetAsync<MCASUserDTO>("api/v1/mcas/user/details", serviceToken);
        }

        /// <summary>
        /// Same endpoint as GetUserDetailsAsync, returned as unparsed text.
        /// </summary>
        public async Task<string> GetUserDetailsAsStringAsync(ServiceToken serviceToken)
        {
            return await _serviceExecutor.GetContentAsync("api/v1/mcas/user/details", serviceToken);
        }

        /// <summary>
        /// Expects a JSON array from userlist; each element becomes an MCASUserDTO.
        /// </summary>
        public async Task<IEnumerable<MCASUserDTO>> GetUserDetailsCollectionAsync(ServiceToken serviceToken)
        {
            return await _serviceExecutor.GetAsync<IEnumerable<MCASUserDTO>>("api/v1/mcas/user/userlist",
                serviceToken);
        }

        public async Task<string> GetUserDetailsCollectionAsStringAsync(ServiceToken serviceToken)
        {
            return await _serviceExecutor.GetContentAsync("api/v1/mcas/user/userlist", serviceToken);
        }

        public async Task SaveUserActivityAsync(int userId, int studentId, MCASUserActivityType activityType,
            ServiceToken serviceToken)
        {
            // Only UserLogin maps to type 15; every other activity, including every page visit,
            // uses 14.
            int activityTypeId = activityType == MCASUserActivityType.UserLogin ? 15 : 14;
            // Starts empty, so an enum value with no case below is still posted, with a blank
            // description.
            var activityDescription = string.Empty;

            // Each case sets only the description text; the type ID has already been fixed above.
            switch (activityType)
            {
                case MCASUserActivityType.UserLogin:
                    activityDescription = "User Logged In";
                    break;
                case MCASUserActivityType.AttendancePage:
                    activityDescription = "Visited Attendance Page";
                    break;
                case MCASUserActivityType.BehaviourPage:
                    activityDescription = "Visited Behaviour Page";
                    break;
                case MCASUserActivityType.ExamTimetablePage:
                    activityDescription = "Visited Exam Timetable Page";
                    break;
                case MCASUserActivityType.HomeworkExtendedPage:
                    activityDescription = "Visited Homework Extended Page";
                    break;
                case MCASUserActivityType.HomeworkBehaviourPage:
                    activityDescription = "Visited Homework Behaviour Page";
                    break;
                case MCASUserActivityType.ParentsEveningPage:
                    activityDescription = "Visited Parents Evening Page";
                    break;
                case MCASUserActivityType.ParentalConsentsPage:
                    activityDescription = "Visited Parental Consents Page";
                    break;
                case MCASUserActivityType.OutstandingPaymentsPage:
                    activityDescription = "Visited Outstanding Payments Page";
                    break;
                case MCASUserActivityType.ReportsPage:
                    activityDescription = "Visited Reports Page";
                    break;
                case MCASUserActivityType.TimetablePage:
                    activityDescription = "Visited Timetable Page";
                    break;
                case MCASUserActivityType.AcademicCalendarPage:
                    activityDescription = "Visited Academic Calender Page";
                    break;
                case MCASUserActivityType.AnnouncementsPage:
                    activityDescription = "Visited Announcements Page";
                    break;
                case MCASUserActivityType.MessagesPage:
                    activityDescription = "Visited Message Page";
                    break;
            }

            // Newtonsoft serializes an anonymous type's property names as written, so these names
            // are exactly the JSON keys posted. ActivityPageName is always empty. ActivityDateTime
            // uses server local time, 24-hour with no offset, so 2:05 pm becomes 14:05:00.
            var request = new
            {
                UserID = userId,
                StudentID = studentId,
                ActivityDescription = activityDescription,
                ActivityTypeID = activityTypeId,
                ActivitySource = Mcas,
                ActivityPageName = "",
                ActivityDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };

            // Goes through the authenticated POST overload that reads no response. A failure
            // status throws to the caller, and the activity is not retried here.
            await _serviceExecutor.PostAsync("api/v1/mcas/user/saveUserActivity", request, serviceToken);
        }
    }
}
