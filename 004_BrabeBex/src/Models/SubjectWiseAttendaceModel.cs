using System;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    /// <summary>
    /// One registered session of the school year (Table1 of the attendance details), used to colour
    /// the days of the attendance calendar.
    /// </summary>
    public class SubjectWiseAttendaceModel
    {
        public DateTime AttendanceDate { get; set; }
        public string MarkSign { get; set; }
        public string Colour { get; set; }
        public string TextColour { get; set; }

        public SubjectWiseAttendaceModel(JToken data)
        {
            AttendanceDate = (DateTime)data.SelectToken("AttendanceDate");
            MarkSign = (string)data.SelectToken("MarkSign");
            Colour = (string)data.SelectToken("Colour");
            TextColour = (string)data.SelectToken("TextColour");
        }
    }
}
