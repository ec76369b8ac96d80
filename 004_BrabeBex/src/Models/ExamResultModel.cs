/*
 * Turns rows of the exam-results, exam-timetable and lesson-timetable responses into display
 * objects. Each constructor reads named fields with SelectToken, and a missing field leaves a
 * string null. The exam timetable also depends on two static switches shared by every row, which
 * decide how much of the room and seat ExamLocation shows.
 */
using System;
using BrabeBex.Helpers;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    /// <summary>
    /// One exam result of the pupil; the detail page shows the optional grades the school enables.
    /// </summary>
    public class ExamResultModel
    {
        public string SchoolID { get; set; }
        public string SchoolName { get; set; }
        public string Exam { get; set; }
        public string ExamLavel { get; set; }
        public string Grade { get; set; }
        public string Season { get; set; }
        public string BackgroudColor { get; set; }
        /// <summary>
        /// Neither constructor sets this, so it stays false unless a caller sets it.
        /// </summary>
        public bool ShouldShowBlankLabel { get; set; }
        public string CourseworkGrade { get; set; }
        public string ForecastGrade { get; set; }
        public string Result1 { get; set; }
        public string Result2 { get; set; }
        public string MarkGrade { get; set; }
        public string Board { get; set; }

        /// <summary>
        /// Leaves every property null for callers that fill the object themselves.
        /// </summary>
        public ExamResultModel() { }

        public ExamResultModel(JToken data)
        {
            SchoolID = (string)data.SelectToken("SchoolID");
            SchoolName = (string)data.SelectToken("SchoolName");
            Exam = (string)data.SelectToken("Exam");
            ExamLavel = (string)data.SelectToken("ExamLavel");
            Grade = (string)data.SelectToken("Grade");
            Season = (string)data.SelectToken("Season");
            // The raw colour text passes through ColorHelper.WithHash before it is stored; a
            // missing value reaches it as null.
            BackgroudColor = ColorHelper.WithHash((string)data.SelectToken("BackgroudColor"));
            CourseworkGrade = (string)data.SelectToken("CourseworkGrade");
            ForecastGrade = (string)data.SelectToken("ForecastGrade");
            Result1 = (string)data.SelectToken("Result1");
            Result2 = (string)data.SelectToken("Result2");
            MarkGrade = (string)data.SelectToken("MarkGrade");
            Board = (string)data.SelectToken("Board");
        }
    }

    /// <summary>
    /// One exam of the pupil's exam timetable. Room and seat show only as far as the school allows
    /// (the two static switches, set before the rows are built).
    /// </summary>
    public class StudentExamTimeTableModel
    {
        /// <summary>
        /// Static, so one value applies to all rows. ExamLocation reads these on each access, so
        /// their values at read time count, not those at construction.
        /// </summary>
        public static bool ShowExamRooms;
        public static bool ShowSeatLocationInExamRooms;

        string _room, _seat;

        public DateTime Date { get; set; }
        public string SchoolName { get; set; }
        public string ExamName { get; set; }
        public string DateString { get; set; }
        public string ExamDuration { get; set; }
        public bool ShouldShowMinutesLabel { get; set; }

        /// <summary>
        /// Example: room "R1", seat "7" and both switches on give "R1, Seat 7". With the seat
        /// switch off, or no seat, the result is just "R1". With rooms off, or no room, it is ""
        /// even when a seat is known.
        /// </summary>
        public string ExamLocation =>
            !ShowExamRooms || string.IsNullOrEmpty(_room) ? "" : !ShowSeatLocationInExamRooms || string.IsNullOrEmpty(_seat) ? _room : _room + ", Seat " + _seat;

        public StudentExamTimeTableModel(JToken data)
        {
            // A missing or null Date gives DateTime.MinValue instead of failing.
            Date = (DateTime?)data.SelectToken("Date") ?? DateTime.MinValue;
            SchoolName = (string)data.SelectToken("SchoolName");
            ExamName = (string)data.SelectToken("ExamName");
            DateString = (string)data.SelectToken("DateString");
            _room = (string)data.SelectToken("ExamRoom");
            _seat = (string)data.SelectToken("SeatLocation");
            ExamDuration = (string)data.SelectToken("ExamDuration");
            // Only the exact text "0" counts as zero: "45" shows the label, while null, "" and "0"
            // hide it.
            ShouldShowMinutesLabel = !string.IsNullOrEmpty(ExamDuration) && ExamDuration != "0";
        }
    }

    /// <summary>
    /// One lesson of the pupil's timetable.
    /// </summary>
    public class StudentTimeTableModel
    {
        public DateTime StartDate { get; set; }
        /// <summary>
        /// The constructor never changes this default grey.
        /// </summary>
        public string LineColor { get; set; } = "#D7D7D7";
        public string SubjectColour { get; set; }
        public string TimeAndPeriods { get; set; }
        public string SchoolName { get; set; }
        public string Class { get; set; }
        public string Subject { get; set; }
        public string TeacherName { get; set; }

        public StudentTimeTableModel(JToken data)
        {
            // Unlike the exam timetable, there is no fallback here: StartDate must be present and
            // convertible to a date for the row to be built.
            StartDate = (DateTime)data.SelectToken("StartDate");
            SubjectColour = ColorHelper.ConvertToBlackIfWhite((string)data.SelectToken("SubjectColour"));
            TimeAndPeriods = (string)data.SelectToken("TimeAndPeriods");
            SchoolName = (string)data.SelectToken("SchoolName");
            Class = (string)data.SelectToken("Class");
            Subject = (string)data.SelectToken("Subject");
            TeacherName = (string)data.SelectToken("TeacherName");
        }
    }
}
