using Newtonsoft.Json.Linq;
using System;
using System.Net.Http.Headers;

namespace BrabeBex.Models.ClubsAndTrips
{
    /// <summary>
    /// Student Clubs and trips model
    /// </summary>
    class StudentsClubsAndTrips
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
        public DateTime NextSession { get; set; }

        /// <summary>
        /// Text for the next session. The default DateTime, meaning no date was parsed, gives an
        /// empty string; a value at exactly midnight shows only the date, e.g. "05/03/2024";
        /// anything else adds the time, e.g. "05/03/2024 15:30:00".
        /// </summary>
        public string NextSessionDateTimeString 
        {
            get
            {
                // A real session at 01/01/0001 00:00:00 cannot be told apart from an unset date
                // and would also show as empty.
                if (this.NextSession == new System.DateTime())
                    return "";
                else if (this.NextSession.Second == 0 && this.NextSession.Minute == 0 && this.NextSession.Hour == 0)
                    return this.NextSession.ToString("dd/MM/yyyy");
                else
                    return this.NextSession.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }

        /// <summary>
        /// StartTime
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// SessionLength in minutes
        /// </summary>
        public int SessionLength { get; set; }

        /// <summary>
        /// Room
        /// </summary>
        public string Room { get; set; }

        /// <summary>
        /// Cost
        /// </summary>
        public double Cost { get; set; }

        /// <summary>
        /// ContactTeacher
        /// </summary>
        public int ContactTeacher { get; set; }

        /// <summary>
        /// Day of the week
        /// </summary>
        public string DayOfTheWeek { get; set; }

        /// <summary>
        /// StartDate
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// EndDate
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Price
        /// </summary>
        public string Price { get; set; }

        /// <summary>
        /// IsWaitingState
        /// </summary>
        public bool IsWaitingState { get; set; }

        /// <summary>
        /// IsOutstandingDeposit
        /// </summary>
        public bool IsOutstandingDeposit { get; set; }

        /// <summary>
        /// IsTrip
        /// </summary>
        public bool IsTrip { get; set; }

        /// <summary>
        /// The session label shows only when SessionLength is positive; zero, which is also what a
        /// missing value parses to, and negative values hide it.
        /// </summary>
        public bool ShouldShowSessionLabel
        {
            get
            {
                if (this.SessionLength <= 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Parse data from JSON result
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isWaitingList">true if parsing waiting list session dates</param>
        public void Parse(JToken data, bool isWaitingList = false)
        {
            // For waiting-list rows NextSession is read from "SessionDate" rather than
            // "NextSession", and IsWaitingState is set from the same flag at the end of this
            // method.
            ClubID = Common.CheckNullValueForInt(data, "ClubID");
            ClubName = Common.CheckNullValueForString(data, "ClubName");
            Teacher = Common.CheckNullValueForString(data, "Teacher");
            // if it is a waiting list, we will give some dates acording to the sessions of the club
            if(isWaitingList)
                NextSession = Common.CheckNullValueForDateTime(data, "SessionDate");
            else
                NextSession = Common.CheckNullValueForDateTime(data, "NextSession");
            StartTime = Common.CheckNullValueForDateTime(data, "StartTime");
            SessionLength = Common.CheckNullValueForInt(data, "SessionLength");
            Room = Common.CheckNullValueForString(data, "Room");
            Cost = Common.CheckNullValueForDouble(data, "Cost");
            ContactTeacher = Common.CheckNullValueForInt(data, "ContactTeacher");
            DayOfTheWeek = Common.CheckNullValueForString(data, "DayOfTheWeek");
            StartDate = Common.CheckNullValueForDateTime(data, "StartDate");
            EndDate = Common.CheckNullValueForDateTime(data, "EndDate");
            Price = Common.CheckNullValueForString(data, "Price");
            IsOutstandingDeposit = Common.CheckNullValueForBool(data, "IsOutstandingDeposit");
            IsTrip = Common.CheckNullValueForBool(data, "IsTrip");
            // Taken from the caller's flag rather than the JSON, so a waiting-list row is marked
            // only when isWaitingList is passed as true.
            IsWaitingState = isWaitingList;
        }
    }
}
