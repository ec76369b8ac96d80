/*
 * Holds the client-side models for a club or trip offer, its file attachments and its instalment
 * plan, each filled from a Newtonsoft JToken by its own Parse method. Scalar values are read key
 * by key through the Common null-check helpers, so the JSON key names must match the strings
 * passed here. The detail model's Parse also rebuilds the list of schedule days. Its instalment,
 * charge, attachment and running-balance collections are left untouched by Parse.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models.ClubsAndTrips
{
    public class AvailableClubsAndTripsDetailModel
    {
        public string CollectionID { get; set; }
        public string CollectionName { get; set; }
        public string CollectionDescription { get; set; }
        public string CollectionTypeName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string YearGroupIDs { get; set; }
        public string StaffID { get; set; }
        public string StaffName { get; set; }
        public string LocationID { get; set; }
        public string DayOfWeek { get; set; }
        public DateTime StartTime { get; set; }
        public int SessionLength { get; set; }
        public string Price { get; set; }
        public double Cost { get; set; }
        public double VariablePriceMin { get; set; }
        public int MembershipLimit { get; set; }
        /// <summary>
        /// True only for a negative MembershipLimit: -1 gives true, while 0 or 20 give false.
        /// </summary>
        public bool IsUnlimited
        {
            get
            {
                return MembershipLimit < 0 ? true : false;
            }
        }
        public int ReservedSpaces { get; set; }
        public int StudentCount { get; set; }
        public string StudentIDs { get; set; }
        public bool IsOfflinePaymentEnabled { get; set; }
        public int NumberOfInstalments { get; set; }
        public int MCASBuyingOption { get; set; }
        public string AttachedProductID { get; set; }
        public bool ConsentRequired { get; set; }
        public string ConsentMessage { get; set; }
        public bool IsWaitingListEnabled { get; set; }
        public bool IsPartPay { get; set; }
        public double PriceOptionMin { get; set; }

        /// <summary>
        /// Parse replaces this with a new collection on every call, so a reference held to the
        /// previous collection stops reflecting the model.
        /// </summary>
        public ObservableCollection<ClubDays> ClubScheduleDays { get; set; }
        /// <summary>
        /// Has no initializer and Parse never sets it, so it stays null until a caller assigns it.
        /// </summary>
        public ObservableCollection<ClubsAndTripsRunningBalanceModel> ClubSchedule { get; set; }
        /// <summary>
        /// These three are public fields, not properties; they start empty and Parse does not add
        /// to them.
        /// </summary>
        public List<ClubInstalmentDetails> ClubInstalmentList = new List<ClubInstalmentDetails>();
        public ObservableCollection<ClubCharges> clubCharges = new ObservableCollection<ClubCharges>();
        public ObservableCollection<ClubAttachment> ClubAttachmentList = new ObservableCollection<ClubAttachment>();
        public AvailableClubsAndTripsDetailModel()
        {
        }


        /// <summary>
        /// Reads every scalar property from data, then builds ClubScheduleDays; calling it again on
        /// the same instance overwrites all of them.
        /// </summary>
        public void Parse(JToken data)
        {
            CollectionID = Common.CheckNullValueForString(data, "CollectionID");
            CollectionName = Common.CheckNullValueForString(data, "CollectionName");
            CollectionDescription = Common.CheckNullValueForString(data, "CollectionDescription");
            CollectionTypeName = Common.CheckNullValueForString(data, "CollectionTypeName");
            StartDate = Common.CheckNullValueForDateTime(data, "StartDate");
            EndDate = Common.CheckNullValueForDateTime(data, "EndDate");
            YearGroupIDs = Common.CheckNullValueForString(data, "YearGroupIDs");
            StaffID = Common.CheckNullValueForString(data, "StaffID");
            StaffName = Common.CheckNullValueForString(data, "StaffName");
            LocationID = Common.CheckNullValueForString(data, "LocationID");
            DayOfWeek = Common.CheckNullValueForString(data, "DayOfWeek");
            StartTime = Common.CheckNullValueForDateTime(data, "StartTime");
            SessionLength = Common.CheckNullValueForInt(data, "SessionLength");
            Price = Common.CheckNullValueForString(data, "Price");
            Cost = Common.CheckNullValueForDouble(data, "Cost");
            VariablePriceMin = Common.CheckNullValueForDouble(data, "VariablePriceMin");
            MembershipLimit = Common.CheckNullValueForInt(data, "MembershipLimit");
            ReservedSpaces = Common.CheckNullValueForInt(data, "ReservedSpaces");
            StudentCount = Common.CheckNullValueForInt(data, "StudentCount");
            StudentIDs = Common.CheckNullValueForString(data, "StudentIDs");
            IsOfflinePaymentEnabled = Common.CheckNullValueForBool(data, "IsOfflinePaymentEnabled");
            NumberOfInstalments = Common.CheckNullValueForInt(data, "NumberOfInstalments");
            MCASBuyingOption = Common.CheckNullValueForInt(data, "MCASBuyingOption");
            AttachedProductID = Common.CheckNullValueForString(data, "AttachedProductID");
            ConsentRequired = Common.CheckNullValueForBool(data, "ConsentRequired");
            ConsentMessage = Common.CheckNullValueForString(data, "ConsentMessage");
            IsWaitingListEnabled = Common.CheckNullValueForBool(data, "IsWaitingListEnabled");
            IsPartPay = Common.CheckNullValueForBool(data, "IsPartPay");
            PriceOptionMin = Common.CheckNullValueForDouble(data, "PriceOptionMin");

            // Built in a local and assigned only at the end, so ClubScheduleDays keeps its old
            // value if the cast below throws.
            var clubScheduleDays = new ObservableCollection<ClubDays>();
            // The cast assumes ClubScheduleDays, when present and not null, is an array. If it is
            // absent or null, no days are added; any other token type makes
            // the cast throw.
            JToken scheduleDaysToken = data.SelectToken("ClubScheduleDays");
            JArray scheduleDays = scheduleDaysToken == null || scheduleDaysToken.Type == JTokenType.Null ? new JArray() : (JArray)scheduleDaysToken;
            foreach (JToken day in scheduleDays)
            {
                // Each day gets the token's ToString text, so a string token "Monday" yields
                // Monday without quotes. Every day starts with the same Message_Deselected.png
                // image.
                var clubDays = new ClubDays()
                {
                    Day = day.ToString(),
                    Image = "Message_Deselected.png"
                };

                clubScheduleDays.Add(clubDays);
            }
            ClubScheduleDays = clubScheduleDays;
        }
    }

    public class ClubAttachment
    {
        public int ClubAttachmentID { get; set; }
        public int ClubID { get; set; }
        public string FileData { get; set; }
        public string FileName { get; set; }


        /// <summary>
        /// The IDs here are read as ints, while the detail model reads its IDs as strings.
        /// </summary>
        public void Parse(JToken data)
        {
            ClubAttachmentID = Common.CheckNullValueForInt(data, "ClubAttachmentID");
            ClubID = Common.CheckNullValueForInt(data, "ClubID");
            FileData = Common.CheckNullValueForString(data, "FileData");
            FileName = Common.CheckNullValueForString(data, "FileName");
        }
    }

    public class ClubInstalmentDetails
    {
        public double InstalmentAmount { get; set; }

        /// <summary>
        /// Nullable, so an instalment without a usable due date holds null rather than DateTime's
        /// default.
        /// </summary>
        public DateTime? InstalmentDueDate { get; set; }
        public int InstalmentNumber { get; set; }
        public string InstalmentTitle { get; set; }

        public void Parse(JToken data)
        {
            this.InstalmentNumber = Common.CheckNullValueForInt(data, "InstalmentNumber");
            // The JSON key is Amount, not InstalmentAmount.
            this.InstalmentAmount = Common.CheckNullValueForDouble(data, "Amount");
            // The helper is called twice. The date is kept only when the result differs from
            // default(DateTime), 1 January 0001; a result equal to that default leaves
            // InstalmentDueDate null.
            if (Common.CheckNullValueForDateTime(data, "DueDate") != new DateTime())
            {
                this.InstalmentDueDate = Common.CheckNullValueForDateTime(data, "DueDate");
            }
            // Numbers above zero are titled by number, so 2 gives "Instalment 2"; 0 or a negative
            // number gives "Deposit".
            if (this.InstalmentNumber > 0)
            {
                this.InstalmentTitle = "Instalment " + this.InstalmentNumber;
            }
            else
            {
                this.InstalmentTitle = "Deposit";
            }
        }
    }

}
