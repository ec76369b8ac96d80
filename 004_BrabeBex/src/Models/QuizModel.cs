/*
 * Holds one quiz assignment with its dates, scores, collection and school details. From these it
 * derives a display status, a status colour and ordinal-style date strings. Status and StatusColor
 * run the same three-way check in the same order, so a quiz gets the colour that matches its
 * status text: submitted first, then past due, otherwise still open. Both compare DueDate with
 * DateTime.Now at the moment they are read, so the result can change between two reads without any
 * property being set.
 */
using System;

namespace BrabeBex.Models
{
    public class QuizModel
    {
        public int QuizID { get; set; }
        public string QuizTitle { get; set; }
        public string QuizDescription { get; set; }
        public DateTime AvailableFrom { get; set; }
        public DateTime DueDate { get; set; }
        public int CollectionID { get; set; }
        public string CollectionDescription { get; set; }
        public double MaximumScore { get; set; }
        public double Score { get; set; }
        /// <summary>
        /// Only the value 1 counts as submitted; 0 or any other value falls through to the due-date
        /// check.
        /// </summary>
        public int IsQuizSubmitted { get; set; }
        public bool ShowTeacherReviewedIndicator { get; set; }
        public string AssignedBy { get; set; }
        public string SchoolName { get; set; }


        public string Status
        {
            get
            {
                if (IsQuizSubmitted == 1)
                {
                    return "Marked";
                }
                else if (DateTime.Now > DueDate)
                {
                    return "Missed";
                }
                else
                {
                    return "Outstanding";
                }
            }
        }

        public string StatusColor
        {
            get
            {
                // Reads Global.ConfigurationData on every access, so a replaced configuration
                // object is used on the next read.
                ConfigurationModel configurationData = Global.ConfigurationData;
                if (IsQuizSubmitted == 1)
                {
                    // Marked maps to the Completed colour, Missed to the Missed colour and
                    // Outstanding to the NotCompleted colour.
                    return configurationData.MCASHomeworkModule_HomeworkStatusType_Completed_BackgroundColour;
                }
                else if (DateTime.Now > DueDate)
                {
                    return configurationData.MCASHomeworkModule_HomeworkStatusType_Missed_BackgroundColour;
                }
                else
                {
                    return configurationData.MCASHomeworkModule_HomeworkStatusType_NotCompleted_BackgroundColour;
                }
            }
        }

        #region Date String
        public string AssignedDateString
        {
            get
            {
                // Formats AvailableFrom as the day with an ordinal suffix, the current-culture
                // month name and the year. For example, the 3rd gives "3rd", while the 13th goes
                // through the default branch and gives "13th".
                string dateString = "" + AvailableFrom.Day;
                switch (AvailableFrom.Day)
                {
                    case 1:
                    case 21:
                    case 31:
                        dateString = dateString + "st";
                        break;
                    case 2:
                    case 22:
                        dateString = dateString + "nd";
                        break;
                    case 3:
                    case 23:
                        dateString = dateString + "rd";
                        break;
                    default:
                        dateString = dateString + "th";
                        break;
                }
                dateString += " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(AvailableFrom.Month) + " " + AvailableFrom.ToString("yyyy");
                return dateString;
            }
        }

        public string DueDateString
        {
            get
            {
                // Same formatting as AssignedDateString, applied to DueDate; 31 December 2025
                // gives "31st December 2025" under an English culture.
                string dateString = "" + DueDate.Day;
                switch (DueDate.Day)
                {
                    case 1:
                    case 21:
                    case 31:
                        dateString = dateString + "st";
                        break;
                    case 2:
                    case 22:
                        dateString = dateString + "nd";
                        break;
                    case 3:
                    case 23:
                        dateString = dateString + "rd";
                        break;
                    default:
                        dateString = dateString + "th";
                        break;
                }
                dateString += " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(DueDate.Month) + " " + DueDate.ToString("yyyy");
                return dateString;
            }
        }
        #endregion
    }
}
