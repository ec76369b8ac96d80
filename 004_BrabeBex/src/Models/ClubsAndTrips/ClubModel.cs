/*
 * Holds club and trip data received as JSON and shapes some of it for display.
 * AvailableClubsAndTripsModel, ClubsAndTripsRunningBalanceModel and
 * StudentClubsAndTripsPreferences each fill themselves through a Parse method that reads one key
 * per property with the Common helpers. PriceString turns the parsed cost fields into price text.
 * ClubChargeSelected and StudentClubsAndTripsSchedule have no parsing and are filled by callers.
 * EnrolledRunningBalanceClubDetails, nested inside the preferences class, gathers charges, a
 * running-balance schedule and one preferences object into a single container.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Net.Http.Headers;

namespace BrabeBex.Models.ClubsAndTrips
{
    /// <summary>
    /// Pairs a schedule, held by its integer ID, with a charge whose ID is held as a string; no
    /// parsing or checks are done here.
    /// </summary>
    public class ClubChargeSelected
    {
        public int ScheduleID { get; set; }
        public string ClubChargeID { get; set; }
    }

    /// <summary>
    /// Avaliable Clubs and trips model
    /// </summary>
    public class AvailableClubsAndTripsModel
    {
        /// <summary>
        /// ClubID
        /// </summary>
        
        public int ClubID { get; set; }

        /// <summary>
        /// ClubName
        /// </summary>
        
        public string ClubName { get; set; }

        /// <summary>
        /// Teacher
        /// </summary>
        
        public string Teacher { get; set; }

        /// <summary>
        /// NextSession
        /// </summary>
        
        public string NextSession { get; set; }

        /// <summary>
        /// Day of the week
        /// </summary>
        
        public string DayOfTheWeek { get; set; }

        /// <summary>
        /// start time
        /// </summary>
        
        public DateTime StartTime { get; set; }

        /// <summary>
        /// duration
        /// </summary>
        
        public string Duration { get; set; }

        /// <summary>
        /// Cost
        /// </summary>

        public double Cost { get; set; }

        /// <summary>
        /// Spaces avaliable for club
        /// </summary>
        
        public string SpacesAvailable { get; set; }

        /// <summary>
        /// Waiting list able to join when no spaces avaliable
        /// </summary>
        
        public bool IsWaitingListEnabled { get; set; }

        /// <summary>
        /// Minimun Cost if variable cost enabled
        /// </summary>
        public double VariablePriceMin { get; set; }

        /// <summary>
        /// ChargeType from ClubCharges
        /// </summary>
        public string ChargeType { get; set; }
        /// <summary>
        /// Built on every read from the current Cost, ChargeType and VariablePriceMin, so it
        /// reflects later changes to them. For example, Cost 12.5 with ChargeType "Variable" and
        /// VariablePriceMin 5 gives "£5.00 to £12.50", Cost 3 with any other ChargeType gives
        /// "£3.00", and Cost 0 gives "Free". The "0.00" format uses the current culture's decimal
        /// separator.
        /// </summary>
        public string PriceString
        {
            get
            {
                // Zero is tested before ChargeType, so a zero cost reads Free even for a variable
                // charge; the comparison with "Variable" is exact and case-sensitive.
                if (this.Cost == 0)
                    return "Free";
                else if (this.ChargeType == "Variable")
                    return "£" + this.VariablePriceMin.ToString("0.00") + " to £" + this.Cost.ToString("0.00");
                else
                    return "£" + this.Cost.ToString("0.00");
            }
        }

        /// <summary>
        /// Parse data from JSON result
        /// </summary>
        /// <param name="data"></param>
        public void Parse(JToken data)
        {
            // Every property is assigned from the key of the same name, so Parse overwrites all
            // earlier values; how a missing or null key becomes a value is decided by the Common
            // helpers.
            ClubID = Common.CheckNullValueForInt(data, "ClubID");
            ClubName = Common.CheckNullValueForString(data, "ClubName");
            Teacher = Common.CheckNullValueForString(data, "Teacher");
            NextSession = Common.CheckNullValueForString(data, "NextSession");
            DayOfTheWeek = Common.CheckNullValueForString(data, "DayOfTheWeek");
            StartTime = Common.CheckNullValueForDateTime(data, "StartTime");
            Duration = Common.CheckNullValueForString(data, "Duration");
            Cost = Common.CheckNullValueForDouble(data, "Cost");
            VariablePriceMin = Common.CheckNullValueForDouble(data, "VariablePriceMin");
            SpacesAvailable = Common.CheckNullValueForString(data, "SpacesAvailable");
            IsWaitingListEnabled = Common.CheckNullValueForBool(data, "IsWaitingListEnabled");
            ChargeType = Common.CheckNullValueForString(data, "ChargeType");
        }
    }

    /// <summary>
    /// Clubs and trips running balance model
    /// </summary>
    public class ClubsAndTripsRunningBalanceModel
    {
        
        /// <summary>
        /// WeekBeginning and WeekBeginningString come from separate JSON keys in Parse; neither is
        /// computed from the other, so they can disagree if the source sends different values.
        /// </summary>
        public DateTime WeekBeginning { get; set; }

        /// <summary>
        /// WeekBeginningString
        /// </summary>
        
        public string WeekBeginningString { get; set; }

        /// <summary>
        /// DayOfTheWeek
        /// </summary>
        
        public string DayOfTheWeek { get; set; }

        /// <summary>
        /// ClubScheduleID
        /// </summary>
        
        public int ClubScheduleID { get; set; }

        /// <summary>
        /// SessionDate
        /// </summary>
        
        public DateTime SessionDate { get; set; }

        /// <summary>
        /// IsDayUnavailable
        /// </summary>
        
        public bool IsDayUnavailable { get; set; }

        /// <summary>
        /// IsClubAvailable
        /// </summary>
        
        public bool IsClubAvailable { get; set; }

        /// <summary>
        /// IsScheduled
        /// </summary>
        
        public bool IsScheduled { get; set; }

        /// <summary>
        /// ChargeCode
        /// </summary>
        
        public string ChargeCode { get; set; }

        /// <summary>
        /// ChargeName
        /// </summary>
        
        public string ChargeName { get; set; }

        /// <summary>
        /// ChargeCost
        /// </summary>
        
        public double ChargeCost { get; set; }

        /// <summary>
        /// IsDayRemovable
        /// </summary>
        
        public bool IsDayRemovable { get; set; }

        /// <summary>
        /// Parse data from JSON result
        /// </summary>
        /// <param name="data"></param>
        public void Parse(JToken data)
        {
            // Reads one key per property in the same way as the other Parse methods, replacing all
            // twelve values. The three availability flags are stored as received, and nothing here
            // combines them.
            WeekBeginning = Common.CheckNullValueForDateTime(data, "WeekBeginning");
            WeekBeginningString = Common.CheckNullValueForString(data, "WeekBeginningString");
            DayOfTheWeek = Common.CheckNullValueForString(data, "DayOfTheWeek");
            ClubScheduleID = Common.CheckNullValueForInt(data, "ClubScheduleID");
            SessionDate = Common.CheckNullValueForDateTime(data, "SessionDate");
            IsDayUnavailable = Common.CheckNullValueForBool(data, "IsDayUnavailable");
            IsClubAvailable = Common.CheckNullValueForBool(data, "IsClubAvailable");
            IsScheduled = Common.CheckNullValueForBool(data, "IsScheduled");
            ChargeCode = Common.CheckNullValueForString(data, "ChargeCode");
            ChargeName = Common.CheckNullValueForString(data, "ChargeName");
            ChargeCost = Common.CheckNullValueForDouble(data, "ChargeCost");
            IsDayRemovable = Common.CheckNullValueForBool(data, "IsDayRemovable");
        }
    }
    /// <summary>
    /// A plain holder with no Parse. ClubID is a string here, while AvailableClubsAndTripsModel
    /// keeps it as an int, so callers convert between them.
    /// </summary>
    public class StudentClubsAndTripsSchedule
    {
        public string ClubID { get; set; }
        public string Preferences { get; set; }
        public string RemovedPreferences { get; set; }
    }

    /// <summary>
    /// Keeps one flag per weekday next to a free-text Preferences value; Parse reads them
    /// separately, and nothing in this class keeps the two in step.
    /// </summary>
    public class StudentClubsAndTripsPreferences
    {
        public string ClubID { get; set; }
        public string StudentID { get; set; }
        public string ModifiedBy { get; set; }
        public string Preferences { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }

        /// <summary>
        /// ClubID and StudentID are read as strings through the string helper rather than as
        /// numbers.
        /// </summary>
        public void Parse(JToken data)
        {
            ClubID = Common.CheckNullValueForString(data, "ClubID");
            StudentID = Common.CheckNullValueForString(data, "StudentID");
            ModifiedBy = Common.CheckNullValueForString(data, "ModifiedBy");
            Preferences = Common.CheckNullValueForString(data, "Preferences");
            Monday = Common.CheckNullValueForBool(data, "Monday");
            Tuesday = Common.CheckNullValueForBool(data, "Tuesday");
            Wednesday = Common.CheckNullValueForBool(data, "Wednesday");
            Thursday = Common.CheckNullValueForBool(data, "Thursday");
            Friday = Common.CheckNullValueForBool(data, "Friday");
            Saturday = Common.CheckNullValueForBool(data, "Saturday");
            Sunday = Common.CheckNullValueForBool(data, "Sunday");
        }

        /// <summary>
        /// This is used for exisitng model
        /// This is container model that comprises of clubdetails, running balance month, club preference if existing, club schedules if any
        /// </summary>
        /// 
        public class EnrolledRunningBalanceClubDetails
        {
            /// <summary>
            /// Starts as an empty collection, so it can be added to at once, while
            /// StudentClubSchedule and StudentClubPreferences stay null until assigned.
            /// ObservableCollection raises change notifications, so bound views update as items are
            /// added or removed.
            /// </summary>
            public ObservableCollection<ClubCharges> clubCharges = new ObservableCollection<ClubCharges>();
            
            public int MCASBuyingOption { get; set; }
            public double Cost { get; set; }
            /// <summary>
            /// Filled by callers with rows of ClubsAndTripsRunningBalanceModel; it has no
            /// initializer.
            /// </summary>
            public ObservableCollection<ClubsAndTripsRunningBalanceModel> StudentClubSchedule { get; set; }
            public StudentClubsAndTripsPreferences StudentClubPreferences { get; set; }
        }
    }
}
