using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    /// <summary>
    /// One school year of the pupil; the selected one is kept as JSON in Settings.SelectedYearRecord.
    /// </summary>
    public class OverallStudentAttendanceModel
    {
        public string YearID { get; set; }
        public DateTime YearStartDate { get; set; }

        public OverallStudentAttendanceModel() { }

        /// <summary>
        /// Picks the current year from the years response ({"Table":[{YearID, YearStartDate}]}): the
        /// latest year already started, or the earliest one when none has. No rows leave YearID null.
        /// </summary>
        public OverallStudentAttendanceModel(JObject json)
        {
            var years = (json?.GetValue("Table") as JArray)?
                .Select(y => new { ID = (string)y.SelectToken("YearID"), Start = (DateTime?)y.SelectToken("YearStartDate") ?? DateTime.MinValue })
                .OrderBy(y => y.Start).ToList();
            if (years == null || years.Count == 0)
                return;
            var year = years.LastOrDefault(y => y.Start <= DateTime.Today) ?? years[0];
            YearID = year.ID;
            YearStartDate = year.Start;
        }
    }
}
