/*
 * Turns the calendar service's JSON rows into view models: one per day, one per legend status and
 * one per diary event. Each JSON constructor reads named fields with SelectToken and explicit
 * casts, and passes colours through ColorHelper.WithHash. The constructors never fill a day's
 * event list or background, nor an event's display-only fields, so these keep their initial values
 * until other code sets them.
 */
using System;
using System.Collections.ObjectModel;
using BrabeBex.Helpers;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models
{
    /// <summary>
    /// One day of the school's academic calendar with its status and, when it has diary events, the
    /// events starting that day.
    /// </summary>
    public class WholeAcademicYearCalendeModel
    {
        public DateTime Day { get; set; }
        public bool HasDiaryEvents { get; set; }
        public string DayStatusCode { get; set; }
        public string DayStatusDescription { get; set; }
        public string BackgroundColor { get; set; } = "#FFFFFF";
        public string AMTextColour { get; set; }
        /// <summary>
        /// Starts empty rather than null, so bindings and adds need no null check.
        /// </summary>
        public ObservableCollection<AcademicCalenderEventdescriptionModel> eventdescriptionList { get; set; } = new ObservableCollection<AcademicCalenderEventdescriptionModel>();

        /// <summary>
        /// Builds an empty day without JSON; Day is then DateTime.MinValue until set.
        /// </summary>
        public WholeAcademicYearCalendeModel() { }

        public WholeAcademicYearCalendeModel(JToken data)
        {
            // The DateTime cast throws if Day is missing or null, while the nullable bool cast
            // lets a missing HasDiaryEvents read as false.
            Day = (DateTime)data.SelectToken("Day");
            HasDiaryEvents = (bool?)data.SelectToken("HasDiaryEvents") ?? false;
            DayStatusCode = (string)data.SelectToken("DayStatusCode");
            DayStatusDescription = (string)data.SelectToken("DayStatusDescription");
            AMTextColour = ColorHelper.WithHash((string)data.SelectToken("AMTextColour"));
        }
    }

    /// <summary>
    /// One entry of the calendar's legend: a day status code with its colours.
    /// </summary>
    public class AcademicCalenderModel
    {
        public string DayStatusCode { get; set; }
        public string DayStatusDescription { get; set; }
        public string ColourCode { get; set; }
        public string TextColour { get; set; }
        /// <summary>
        /// A fixed default that the JSON constructor does not read.
        /// </summary>
        public string LineColor { get; set; } = "#D7D7D7";

        public AcademicCalenderModel(JToken data)
        {
            DayStatusCode = (string)data.SelectToken("DayStatusCode");
            DayStatusDescription = (string)data.SelectToken("DayStatusDescription");
            ColourCode = ColorHelper.WithHash((string)data.SelectToken("ColourCode"));
            TextColour = ColorHelper.WithHash((string)data.SelectToken("TextColour"));
        }
    }

    /// <summary>
    /// A diary event of the academic calendar; EventDisplayText is HTML.
    /// </summary>
    public class AcademicCalenderEventdescriptionModel
    {
        public DateTime EventStartDate { get; set; }
        public string EventDescriptionBackgroundColor { get; set; }
        public string EventDescriptionTitleInformation { get; set; }
        /// <summary>
        /// Defaults to true, and no JSON field sets it.
        /// </summary>
        public bool ShouldDisplayLine { get; set; } = true;
        public string EventName { get; set; }
        public string EventDescription { get; set; }
        public string Location { get; set; }
        public string EventDateAndTimeString { get; set; }
        public string EventDisplayText { get; set; }

        public AcademicCalenderEventdescriptionModel() { }

        public AcademicCalenderEventdescriptionModel(JToken data)
        {
            // EventStartDate is required in the same way as Day: the cast throws if it is absent,
            // whereas the text fields below read as null.
            EventStartDate = (DateTime)data.SelectToken("EventStartDate");
            EventName = (string)data.SelectToken("EventName");
            EventDescription = (string)data.SelectToken("EventDescription");
            Location = (string)data.SelectToken("Location");
            EventDateAndTimeString = (string)data.SelectToken("EventDateAndTimeString");
            EventDisplayText = (string)data.SelectToken("EventDisplayText");
        }
    }
}
