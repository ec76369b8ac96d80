/*
 * Holds a student's year-to-date attendance counts per category as strings and derives a
 * percentage for each. The JArray constructor reads the elements in turn and overwrites the same
 * properties each time, so the stored values come from the last element. An empty array leaves
 * every string null and every percentage 0. After copying each element's counts, the constructor
 * calls the five percentage methods; each one parses TotalMarks and one category count, divides,
 * and rounds to two decimals. PresentPercentage also checks a global configuration flag to decide
 * whether late marks count as present.
 */
using System;
using Newtonsoft.Json.Linq;
using BrabeBex.Helpers;

namespace BrabeBex.Models
{
    public class YearToDateAttendanceModel
    {
        public string StudentID { get; set; }
        public string TotalMarks { get; set; }
        public string PresentMarks { get; set; }
        public string PresentColour { get; set; }
        public string PresentMarkMeaningName { get; set; }
        public string PresentMarkMeaning { get; set; }
        public string AbsentMarks { get; set; }
        public string AbsentColour { get; set; }
        public string AbsentMarkMeaningName { get; set; }
        public string AbsentMarkMeaning { get; set; }
        public string UAbsentMarks { get; set; }
        public string UAbsentColour { get; set; }
        public string UAbsentMarkMeaningName { get; set; }
        public string UAbsentMarkMeaning { get; set; }
        public string LateMarks { get; set; }
        public string LateColour { get; set; }
        public string LateMarkMeaningName { get; set; }
        public string LateMarkMeaning { get; set; }
        public string NotTakenMarks { get; set; }
        public string NotTakenColour { get; set; }
        public string NotTakenMarkMeaningName { get; set; }
        public string NotTakenMarkMeaning { get; set; }

        public double Present_Percentage { get; set; }
        public double Authorized_Absent_Percentage { get; set; }
        public double Unauthorized_Absent_Percentage { get; set; }
        public double NotTaken_Percentage { get; set; }
        public double Late_Percentage { get; set; }

        public YearToDateAttendanceModel()
        {

        }

        public YearToDateAttendanceModel(JArray Data)
        {
            foreach (JToken data in Data)
            {
                this.StudentID = (string)data.SelectToken("StudentID");
                this.TotalMarks = (string)data.SelectToken("TotalMarks");

                this.PresentMarks = (string)data.SelectToken("PresentMarks");
                this.PresentColour = (string)data.SelectToken("PresentColour");
                this.PresentMarkMeaningName = (string)data.SelectToken("PresentMarkMeaningName");
                this.PresentMarkMeaning = (string)data.SelectToken("PresentMarkMeaning");

                this.AbsentMarks = (string)data.SelectToken("AbsentMarks");
                this.AbsentColour = (string)data.SelectToken("AbsentColour");
                this.AbsentMarkMeaning = (string)data.SelectToken("AbsentMarkMeaning");
                this.AbsentMarkMeaningName = (string)data.SelectToken("AbsentMarkMeaningName");

                this.UAbsentMarks = (string)data.SelectToken("UAbsentMarks");
                this.UAbsentColour = (string)data.SelectToken("UAbsentColour");
                this.UAbsentMarkMeaningName = (string)data.SelectToken("UAbsentMarkMeaningName");
                this.UAbsentMarkMeaning = (string)data.SelectToken("UAbsentMarkMeaning");

                this.LateMarks = (string)data.SelectToken("LateMarks");
                this.LateColour = (string)data.SelectToken("LateColour");
                this.LateMarkMeaningName = (string)data.SelectToken("LateMarkMeaningName");
                this.LateMarkMeaning = (string)data.SelectToken("LateMarkMeaning");

                this.NotTakenMarks = (string)data.SelectToken("NotTakenMarks");
                this.NotTakenColour = (string)data.SelectToken("NotTakenColour");
                this.NotTakenMarkMeaningName = (string)data.SelectToken("NotTakenMarkMeaningName");
                this.NotTakenMarkMeaning = (string)data.SelectToken("NotTakenMarkMeaning");

                // These calls must follow the string assignments above, because each percentage
                // method reads those properties rather than the token.
                this.Present_Percentage = this.PresentPercentage();
                this.Authorized_Absent_Percentage = this.AuthorizedAbsentPercentage();
                this.Unauthorized_Absent_Percentage = this.UnauthorizedAbsentPercentage();
                this.NotTaken_Percentage = this.NotTakenPercentage();
                this.Late_Percentage = this.LatePercentage();

            }
        }

        public int CalculateAttendance()
        {
            return 0;
        }

        /// <summary>
        /// With IncludeLateIntoPresentFigure on, late marks are added to present marks: TotalMarks
        /// 200, PresentMarks 170 and LateMarks 10 give 180 * 100 / 200 = 90, while with the flag
        /// off the result is 85. Late marks also appear in Late_Percentage, so with the flag on the
        /// five figures can add up to more than 100.
        /// </summary>
        public double PresentPercentage()
        {
            var totalmarks = 0.0;
            var lateMarks = 0.0;

            Double.TryParse(this.TotalMarks, out totalmarks);
            var Total = totalmarks;
            // totalmarks is reused here: once TotalMarks is saved in Total, this overwrites it
            // with PresentMarks, so from this point it holds the present count.
            Double.TryParse(this.PresentMarks, out totalmarks);

            // When the flag is false, lateMarks keeps its starting value of 0, so Present equals
            // the present count alone.
            if (Global.ConfigurationData.IncludeLateIntoPresentFigure == true)
            {
                Double.TryParse(this.LateMarks, out lateMarks);
            }

            var Present = totalmarks + lateMarks;

            var pPercent = ((Present * 100) / Total);
            // Rounds to two decimals by formatting with "0.00" and parsing the text back, both in
            // the current culture. For example, 1 present out of 3 total gives 33.333..., then
            // "33.33", then 33.33.
            var newP = double.Parse(pPercent.ToString("0.00"));
            return newP;
        }
        /// <summary>
        /// The same calculation as PresentPercentage, but over AbsentMarks and with no late
        /// adjustment: AbsentMarks 6 of TotalMarks 200 gives 3.
        /// </summary>
        public double AuthorizedAbsentPercentage()
        {
            var totalmarks = 0.0;
            Double.TryParse(this.TotalMarks, out totalmarks);
            var Total = totalmarks;

            // totalmarks is reused again, this time to hold the absent count.
            Double.TryParse(this.AbsentMarks, out totalmarks);
            var Absent = totalmarks;

            var pPercent = ((Absent * 100) / Total);
            var newP = double.Parse(pPercent.ToString("0.00"));
            return newP;
        }

        /// <summary>
        /// Like the two methods above, these use TryParse, so a null or non-numeric count or total
        /// is read as 0.
        /// </summary>
        public double UnauthorizedAbsentPercentage()
        {
            // Divides UAbsentMarks by TotalMarks and scales to a percentage: 3 of 200 gives 1.5.
            var Total = 0.0;
            Double.TryParse(this.TotalMarks, out Total);
            var Absent = 0.0;
            Double.TryParse(this.UAbsentMarks, out Absent);

            var pPercent = ((Absent * 100) / Total);
            var newP = double.Parse(pPercent.ToString("0.00"));
            return newP;
        }

        /// <summary>
        /// The same pattern over NotTakenMarks; the local named Absent holds the not-taken count.
        /// </summary>
        public double NotTakenPercentage()
        {
            var Total = 0.0;
            Double.TryParse(this.TotalMarks, out Total);
            var Absent = 0.0;
            Double.TryParse(this.NotTakenMarks, out Absent);

            var pPercent = ((Absent * 100) / Total);
            var newP = double.Parse(pPercent.ToString("0.00"));
            return newP;
        }

        /// <summary>
        /// The same pattern over LateMarks, counted here whether or not
        /// IncludeLateIntoPresentFigure is set: 10 of 200 gives 5.
        /// </summary>
        public double LatePercentage()
        {
            var Total = 0.0;
            Double.TryParse(this.TotalMarks, out Total);
            var Absent = 0.0;
            Double.TryParse(this.LateMarks, out Absent);

            var pPercent = ((Absent * 100) / Total);
            var newP = double.Parse(pPercent.ToString("0.00"));
            return newP;
        }
    }
}
