/*
 * Holds announcements read from JSON tokens: posting and event dates, sender, title, message,
 * type, read flag and a list of attachment models, plus a date string formatted for display. The
 * constructors that take a JToken fill properties in a fixed order inside a try block. When a cast
 * throws, the properties set before it keep their values and the rest keep their defaults. The
 * JToken constructor does not fill AttachmentList, so it stays as the empty list it starts with
 * until a caller adds to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BrabeBex.Models
{
    public class AnnouncementListModel
    {
        #region Variables
        public DateTime Date { get; set; }
        public DateTime EventDate { get; set; }
        public string From { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string AnnouncementType { get; set; }
        public int AnnouncementID { get; set; }

        #region ADDED FOR MCAS
        public string EventDateString
        {
            get
            {
                // Diary events show their event date; every other type shows the posting date. A
                // null AnnouncementType shows the posting date.
                DateTime dateString_Var = "DiaryEvent".Equals(AnnouncementType) ? EventDate : Date;
                // Builds the day number with an English ordinal suffix, then adds the current
                // culture's month name and the four-digit year; 22 March 2024 under an English
                // culture gives "22nd March 2024". Days 11, 12 and 13 fall through to the default
                // branch and get "th".
                string dateString = "" + dateString_Var.Day;
                switch (dateString_Var.Day)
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
                dateString += " " + CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(dateString_Var.Month) + " " + dateString_Var.ToString("yyyy");
                return dateString;
            }
        }


        #endregion
        public List<AnnouncementAttachmentModel> AttachmentList { get; set; } = new List<AnnouncementAttachmentModel>();
        public bool IsRead {get; set;}
        #endregion
        public AnnouncementListModel () {}
        public AnnouncementListModel(Newtonsoft.Json.Linq.JToken obj)
        {
            try
            {
                // A missing or null AnnouncementID token converts to a null int and becomes 0
                // instead of throwing.
                AnnouncementID = (int?)obj.SelectToken("AnnouncementID") ?? 0;
                Title = (string)obj.SelectToken("Title");
                // Date and EventDate both pass through Common.ExtractDateFromString; if that call
                // throws, the catch leaves every property after it at its default.
                Date = Common.ExtractDateFromString((string)obj.SelectToken("Date"));
                From = (string)obj.SelectToken("From");
                Message = (string)obj.SelectToken("Message");
                // A missing or null IsRead token reads as false, so EventDate and
                // AnnouncementType are still filled.
                IsRead = (bool?)obj.SelectToken("IsRead") ?? false;
                EventDate = Common.ExtractDateFromString((string)obj.SelectToken("EventDate"));
                AnnouncementType = (string)obj.SelectToken("AnnouncementType");
            }
            catch (Exception ex) { }
        }
    }
    public class AnnouncementAttachmentModel
    {
        public int AnnouncementID { get; set; }
        public int AnnouncementAttachmentID { get; set; }
        public string FileName { get; set; }
        public string AttachmentsType { get; set; }

        public AnnouncementAttachmentModel()
        {

        }

        public AnnouncementAttachmentModel(Newtonsoft.Json.Linq.JToken jToken)
        {
            try
            {
                // AnnouncementID is cast to a non-nullable int, so a missing token throws here.
                // Because it is read first, all four properties then stay at their defaults; a
                // missing AnnouncementAttachmentID leaves only AnnouncementID set.
                AnnouncementID = (int)jToken.SelectToken("AnnouncementID");
                AnnouncementAttachmentID = (int)jToken.SelectToken("AnnouncementAttachmentID");
                FileName = (string)jToken.SelectToken("FileName");
                AttachmentsType = (string)jToken.SelectToken("AttachmentsType");
            }
            catch (Exception ex) { }
        }

    }
}
