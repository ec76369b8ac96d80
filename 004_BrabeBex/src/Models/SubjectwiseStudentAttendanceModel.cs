/*
 * Turns one JSON attendance record for a subject period into values ready for display. The JToken
 * constructor hands the record to parsing, which does four things: it copies the record's fields;
 * it builds the period label from a global configuration setting; it makes the text colour start
 * with '#'; and it maps MarkSign to a StatusCode and a configured colour. ImageURL and StatusText
 * read StatusCode on every access and look up the matching string in
 * Global.attenanceStatusColorList, so they follow any later change to StatusCode.
 */
using BrabeBex.Helpers;
using System;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    public class SubjectwiseStudentAttendanceModel
    {
        /// <summary>
        /// The attendance states that MarkSign maps onto. Present is the first member, so it is
        /// also the value StatusCode holds before anything sets it.
        /// </summary>
        public enum Code
        {
            Present,
            AuthorisedAbsent,
            UnauthorisedAbsent,
            NotTaken,
            Late
        }
        public Code StatusCode { get; set; }
        public string SubjectID { get; set; }
        public string SubjectName { get; set; }
        public string SubjectColor { get; set; }
        public string Mark { get; set; }
        public string Minute { get; set; }
        public string PeriodName { get; set; }
        public DateTime AttendanceDate { get; set; }
        public string AttendanceTime { get; set; }
        public string PeriodTimeDisplayText { get; set; }
        public string Color { get; set; }
        public string MarkMeaning { get; set; }
        public string AttendanceMonth { get; set; }
        public string AttendanceYear { get; set; }
        public string TextColor { get; set; }
        public string MarkSign { get; set; }
        public string color { get; set; }

        /// <summary>
        /// Despite its name, this returns the colour string from Global.attenanceStatusColorList
        /// for the current StatusCode. The default branch is reached only when StatusCode holds a
        /// value outside the five named members.
        /// </summary>
        public string ImageURL
        {
            get
            {
                string returnString = "";
                switch (this.StatusCode)
                {
                    case Code.Present:
                        returnString = Global.attenanceStatusColorList.PresentColor;
                        break;
                    case Code.AuthorisedAbsent:

                        returnString = Global.attenanceStatusColorList.AuthorizedAbsentColor;
                        break;
                    case Code.UnauthorisedAbsent:
                        returnString = Global.attenanceStatusColorList.UAuthorizedAbsentColor;
                        break;
                    case Code.NotTaken:
                        returnString = Global.attenanceStatusColorList.NotTakenColor;
                        break;
                    case Code.Late:
                        returnString = Global.attenanceStatusColorList.LateColor;
                        break;
                    default:
                        returnString = Global.attenanceStatusColorList.DefaultColour;
                        break;
                }
                return returnString;
            }
        }

        /// <summary>
        /// Returns the icon string for StatusCode from the same global list, not the colour, using
        /// the same five cases and fallback as ImageURL.
        /// </summary>
        public string StatusText
        {
            get
            {
                string returnString = "";
                switch (this.StatusCode)
                {
                    case Code.Present:
                        returnString = Global.attenanceStatusColorList.PresentIcon;
                        break;
                    case Code.AuthorisedAbsent:
                        returnString = Global.attenanceStatusColorList.AuthorizedAbsentIcon;
                        break;
                    case Code.UnauthorisedAbsent:
                        returnString = Global.attenanceStatusColorList.UAuthorizedAbsentIcon;
                        break;
                    case Code.NotTaken:
                        returnString = Global.attenanceStatusColorList.NotTakenIcon;
                        break;
                    case Code.Late:
                        returnString = Global.attenanceStatusColorList.LateIcon;
                        break;
                    default:
                        returnString = Global.attenanceStatusColorList.DefaultIcon;
                        break;
                }
                return returnString;
            }
        }

        public string LineColor { get; set; }

        /// <summary>
        /// Leaves every property at its default, so StatusCode is Present and every string is null.
        /// </summary>
        public SubjectwiseStudentAttendanceModel()
        {

        }

        public SubjectwiseStudentAttendanceModel(JToken data)
        {
            parsing(data);
        }

        /// <summary>
        /// Can also be called again on an existing instance, where it overwrites each field it
        /// reads. StatusCode and Color are set only when MarkSign matches one of the five signs, so
        /// otherwise their earlier values survive.
        /// </summary>
        public void parsing(JToken data)
        {
            this.SubjectID = (string)data.SelectToken("SubjectID");
            this.SubjectName = (string)data.SelectToken("SubjectName");
            var colour = (string)data.SelectToken("SubjectColour");
            // The raw SubjectColour is passed through ColorHelper.ConvertToBlackIfWhite before it
            // is stored.
            this.SubjectColor = ColorHelper.ConvertToBlackIfWhite(colour); 
            this.Mark = (string)data.SelectToken("Mark");
            this.MarkMeaning = (string)data.SelectToken("MarkMeaning");
            this.AttendanceDate = (DateTime)data.SelectToken("AttendanceDate");
            // Derived from the parsed date using the current culture's short time format, so it
            // must come after AttendanceDate is set.
            this.AttendanceTime = this.AttendanceDate.ToShortTimeString();
            this.PeriodName = (string)data.SelectToken("PeriodName");
            this.MarkSign = (string)data.SelectToken("MarkSign");

            var hidePeroiodTimes = Global.ConfigurationData.MCASAttendanceModuleHidePeriodTimes;
            // The label starts as PeriodName. The time is appended in brackets when the setting is
            // "0", or when it is "1" and SubjectID is not "-1"; any other setting leaves the bare
            // name. For example, PeriodName "P1" with a 09:00 time and setting "1" gives "P1
            // (09:00)" for SubjectID "12", but just "P1" for SubjectID "-1".
            this.PeriodTimeDisplayText = this.PeriodName;
            if (hidePeroiodTimes == "0" || (hidePeroiodTimes == "1" && this.SubjectID != "-1"))
            {
                this.PeriodTimeDisplayText = PeriodTimeDisplayText + " (" + this.AttendanceTime + ")";
            }

            var markMeaningTextColor = (string)data.SelectToken("TextColour");
            // Makes TextColor start with '#': "FF0000" becomes "#FF0000", while "#FF0000" is kept
            // as it is.
            if (markMeaningTextColor.StartsWith("#") == false)
            {
                this.TextColor = "#" + (string)data.SelectToken("TextColour");
            }
            else {
                this.TextColor = (string)data.SelectToken("TextColour");
            }

            this.AttendanceMonth = (string)data.SelectToken("AttendanceMonth");
            this.AttendanceYear = (string)data.SelectToken("AttendanceYear");
            this.Minute = (string)data.SelectToken("Minute");
            this.MarkSign = (string)data.SelectToken("MarkSign");

            this.LineColor = "#D7D7D7";
            // MarkSign decides both StatusCode and Color. Each colour is element [1] of the
            // matching configuration entry with '#' put in front. A sign other than P, A, U, ? or
            // L matches no case, which leaves StatusCode at its prior value and Color unset;
            // LineColor is fixed whatever the sign.
            switch (this.MarkSign)
            {
                case "P":
                    this.StatusCode = Code.Present;
                    this.Color = "#" + Global.ConfigurationData.MCASAttendanceModulePresentAttendance[1];
                    break;
                case "A":
                    this.StatusCode = Code.AuthorisedAbsent;
                    this.Color = "#" + Global.ConfigurationData.MCASAttendanceModuleAuthorisedAbsentAttendance[1];
                    break;
                case "U":
                    this.StatusCode = Code.UnauthorisedAbsent;
                    this.Color = "#" + Global.ConfigurationData.MCASAttendanceModuleUnauthorisedAbsentAttendance[1];
                    break;
                case "?":
                    this.StatusCode = Code.NotTaken;
                    this.Color = "#" + Global.ConfigurationData.MCASAttendanceModuleNotTakenAttendance[1];
                    break;
                case "L":
                    this.StatusCode = Code.Late;
                    this.Color = "#" + Global.ConfigurationData.MCASAttendanceModuleLateAttendance[1];
                    break;
            }


        }
    }
}
