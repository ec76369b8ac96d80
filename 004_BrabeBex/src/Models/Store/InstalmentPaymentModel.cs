using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace BrabeBex.Models.Store
{
    /// <summary>
    /// Payment Instalment
    /// </summary>
    public class InstalmentPaymentModel
    {

        /// <summary>
        /// Instalment Guid
        /// </summary>
        public string InstalmentGuid { get; set; }

        /// <summary>
        /// Product ID
        /// </summary>
        public int ProductID { get; set; }

        /// <summary>
        /// Product Item Name
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// Total Amount paid
        /// </summary>
        public double TotalAmount { get; set; }

        /// <summary>
        /// Number of Installments
        /// </summary>
        public int Instalments { get; set; }

        /// <summary>
        /// Next Payment Date
        /// </summary>
        public DateTime? NextPaymentDue { get; set; }

        /// <summary>
        /// Instalment Amount
        /// </summary>
        public double NextPaymentAmount { get; set; }

        /// <summary>
        /// Instalment Details 
        /// </summary>
        public List<InstalmentDetailModel> InstalmentDetails = new List<InstalmentDetailModel>();

        /// <summary>
        /// Item Type
        /// </summary>
        public string ItemType { get; set; }

        /// <summary>
        /// Instalment Title
        /// </summary>
        public string InstalmentTitle { get; set; }

        /// <summary>
        /// Not read in Parse, so IsPaid stays false unless set elsewhere.
        /// </summary>
        public bool IsPaid { get; set; }
        /// <summary>
        /// Parse Instalment Response to Payment Instalment Object
        /// </summary>
        /// <param name="data"></param>
        public void Parse(JToken data)
        {
            InstalmentGuid = Common.CheckNullValueForString(data, "InstalmentGuid");
            ProductID = Common.CheckNullValueForInt(data, "ProductID");
            ItemName = Common.CheckNullValueForString(data, "ItemName");
            TotalAmount = Common.CheckNullValueForDouble(data, "TotalAmount");
            Instalments = Common.CheckNullValueForInt(data, "Instalments");
            // A missing due date stays null instead of holding the default DateTime, so a nullable
            // check can detect "no next payment". The value is read twice: once for the test and
            // once for the assignment.
            if (Common.CheckNullValueForDateTime(data, "NextPaymentDue") != default(DateTime))
                NextPaymentDue = Common.CheckNullValueForDateTime(data, "NextPaymentDue");
            NextPaymentAmount = Common.CheckNullValueForDouble(data, "NextPaymentAmount");
            ItemType = Common.CheckNullValueForString(data, "ItemType");
            // The title is always set to "Deposit" whatever the JSON holds, and InstalmentDetails
            // is not filled here.
            InstalmentTitle = "Deposit";
        }
    }
}
