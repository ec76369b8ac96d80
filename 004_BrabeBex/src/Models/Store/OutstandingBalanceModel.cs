using Newtonsoft.Json.Linq;

namespace BrabeBex.Models.Store
{
    /// <summary>
    /// Club item Model
    /// </summary>
    public class OutstandingBalanceModel
    {
        /// <summary>
        /// ClubID
        /// </summary>
        public string ClubID { get; set; } 

        /// <summary>
        /// Club Name
        /// </summary>
        public string ClubName { get; set; }

        /// <summary>
        /// Total Number of Sessions
        /// </summary>
        public int NumberOfSessions { get; set; }

        /// <summary>
        /// Total Cost
        /// </summary>
        public double TotalCost { get; set; }

        /// <summary>
        /// Payment Received
        /// </summary>
        public double PaymentReceived { get; set; }

        /// <summary>
        /// Total Outstanding
        /// </summary>
        public double TotalOutstanding { get; set; }
        /// <summary>
        /// True only when TotalOutstanding is below zero; a zero balance is not counted as
        /// negative.
        /// </summary>
        public bool IsNegativeBalance { get; set; }

        /// <summary>
        /// Derives IsNegativeBalance from TotalOutstanding, so TotalOutstanding has to be parsed
        /// before it.
        /// </summary>
        public void Parse(JToken data)
        {
            ClubID = Common.CheckNullValueForString(data, "ClubID");
            ClubName = Common.CheckNullValueForString(data, "ClubName");
            NumberOfSessions = Common.CheckNullValueForInt(data, "NumberOfSessions");
            TotalCost = Common.CheckNullValueForDouble(data, "TotalCost");
            PaymentReceived = Common.CheckNullValueForDouble(data, "PaymentReceived");
            TotalOutstanding = Common.CheckNullValueForDouble(data, "TotalOutstanding");
            IsNegativeBalance = TotalOutstanding < 0 ? true : false;
        }
    }
}
