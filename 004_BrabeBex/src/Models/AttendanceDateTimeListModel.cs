/*
 * Holds plain string data for the parent attendance calendar: one entry per day with its month
 * name, year, month start date and status code. AttendanceStatusColorModel keeps a colour and an
 * icon for each of the present, absent, authorized absent, UAuthorized absent, late, not taken and
 * default states.
 */
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    public class AttendanceDateTimeListModel
    {
        #region Parent Attendance Calendar
        public string MonthName { get; set; }
        public string Year { get; set; }
        /// <summary>
        /// Year, Day and MonthStartDate are stored as strings, so no date or number checking
        /// happens in this model.
        /// </summary>
        public string MonthStartDate { get; set; }
        public string Day { get; set; }
        public string DayStatusCode { get; set; }
        #endregion
    }

    public class AttendanceStatusColorModel
    {
        #region Variables
        public string PresentColor { get; set; }
        public string AbsentColor { get; set; }
        public string AuthorizedAbsentColor { get; set; }
        public string UAuthorizedAbsentColor { get; set; }
        public string LateColor { get; set; }
        public string NotTakenColor { get; set; }
        public string DefaultColour { get; set; }
        public string PresentIcon { get; set; }
        public string AbsentIcon { get; set; }
        public string AuthorizedAbsentIcon { get; set; }
        public string UAuthorizedAbsentIcon { get; set; }
        public string LateIcon { get; set; }
        public string NotTakenIcon { get; set; }
        public string DefaultIcon { get; set; }
        #endregion

        public AttendanceStatusColorModel(JToken table)
        {
        }
        public AttendanceStatusColorModel() { }

        public async void ParseData(JToken table) { }
    }
}
