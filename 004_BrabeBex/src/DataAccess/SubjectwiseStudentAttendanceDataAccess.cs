/*
 * Loads one day's per-subject attendance for the student selected in Settings and returns it as a
 * collection for display, with the separator line of the last row made transparent.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrabeBex.Helpers;
using BrabeBex.Models;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    public class SubjectwiseStudentAttendanceDataAccess
    {
        private ObservableCollection<SubjectwiseStudentAttendanceModel> subjectAttendanceCollection = new ObservableCollection<SubjectwiseStudentAttendanceModel>();

        /// <summary>
        /// Read once, when the instance is built, so a student chosen in Settings later is not seen
        /// by this instance.
        /// </summary>
        SelectChildModel _selectedStudentInfo = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);

        public SubjectwiseStudentAttendanceDataAccess()
        {

        }

        public async Task<ObservableCollection<SubjectwiseStudentAttendanceModel>> GetAttendanceOnSelectedDate(DateTime dt)
        {
            //Declare Variables
            string token = await DataAccess.GetToken();
            // A fresh collection on each call leaves collections returned by earlier calls
            // unchanged.
            subjectAttendanceCollection = new ObservableCollection<SubjectwiseStudentAttendanceModel>();

            // Year, month and day are written without zero padding, so month 3 and day 7 give
            // .../3/7/-1 rather than .../03/07/-1.
            string Url = Constant.SUBJECTWISE_ATTENDANCE + _selectedStudentInfo.studentID + "/" + dt.Year.ToString() + "/" + dt.Month.ToString() + "/" + dt.Day.ToString() + "/" + "-1";
            JObject response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Url, token, "");

            // The indicator is hidden before the null check, so both paths hide it. There is no
            // try here, so exceptions from the token, the request or a missing "Table" reach the
            // caller.
            DependencyService.Get<IProgressInterface>().Hide();

            if (response != null)
            {
                JArray table = (JArray)response.GetValue("Table");

                for (int i = 0; i < table.Count; i++)
                {
                    SubjectwiseStudentAttendanceModel details = new SubjectwiseStudentAttendanceModel(table[i]);

                    // Only the last row's separator is made transparent; in a four-row table that
                    // happens at i == 3.
                    if (i == table.Count - 1)
                        details.LineColor = "Transparent";

                    subjectAttendanceCollection.Add(details);
                }
                return subjectAttendanceCollection;
            }
            else
            {
                return null;
            }
        }
    }
}
