using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace BrabeBex.Models.Store
{
    /// <summary>
    /// Order History Model
    /// </summary>
    public class OrderHistoryModel
    {
        /// <summary>
        /// School Order ID
        /// </summary>
        public int OrderID { get; set; }

        /// <summary>
        /// Guardian ID
        /// </summary>
        public int OrderedBy { get; set; }

        /// <summary>
        /// Guardian Name
        /// </summary>
        public string OrderedByName { get; set; }

        /// <summary>
        /// Order Number
        /// </summary>
        public string OrderNumber { get; set; }

        /// <summary>
        /// Order Total Amount
        /// </summary>
        public double OrderTotalAmount { get; set; }

        /// <summary>
        /// Order Status
        /// </summary>
        public string OrderStateDescription { get; set; }

        /// <summary>
        /// Date of the order
        /// </summary>
        public DateTime OrderDate { get; set; }

        /// <summary>
        /// String Value of the order date
        /// </summary>
        public string OrderDateString
        {
            // Fixed day-first format with 24-hour time, e.g. "05/03/2024 15:30:00"; an unparsed
            // date prints as "01/01/0001 00:00:00".
            get
            {
                return this.OrderDate.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }

        /// <summary>
        /// String Value of the order total amount
        /// </summary>
        public string OrderTotalAmountString
        {
            // Always two decimals with no currency sign, e.g. 12.5 gives "12.50".
            get
            {
                return this.OrderTotalAmount.ToString("0.00");
            }
        }

        /// <summary>
        /// Transaction ID of the payment
        /// </summary>
        public string TransactionID { get; set; }

        /// <summary>
        /// Preauthorization ID of the payment
        /// </summary>
        public string AuthorizationCode { get; set; }

        /// <summary>
        /// Bank authorization ID of the payment
        /// </summary>
        public string BankAuthorizationCode { get; set; }

        /// <summary>
        /// Count of the order items
        /// </summary>
        public int ItemCount { get; set; }

        /// <summary>
        /// Payment Method Type
        /// </summary>
        public string PaymentMethod { get; set; }

        /// <summary>
        /// Order Detail model
        /// </summary>
        public List<OrderDetailModel> OrderDetailList = new List<OrderDetailModel>();


        /// <summary>
        /// Parse the Order history response
        /// </summary>
        /// <param name="data"></param>
        public void Parse(JToken data)
        {
            // OrderDetailList is not filled by this method; it starts empty and stays so until
            // details are added separately.
            OrderID = Common.CheckNullValueForInt(data, "OrderID");
            OrderedBy = Common.CheckNullValueForInt(data, "OrderedBy");
            OrderedByName = Common.CheckNullValueForString(data, "OrderedByName");
            OrderNumber = Common.CheckNullValueForString(data, "OrderNumber");
            OrderTotalAmount = Common.CheckNullValueForDouble(data, "OrderTotalAmount");
            OrderStateDescription = Common.CheckNullValueForString(data, "OrderStateDescription");
            OrderDate = Common.CheckNullValueForDateTime(data, "OrderDate");
            TransactionID = Common.CheckNullValueForString(data, "TransactionID");
            AuthorizationCode = Common.CheckNullValueForString(data, "AuthorizationCode");
            BankAuthorizationCode = Common.CheckNullValueForString(data, "BankAuthorizationCode");
            ItemCount = Common.CheckNullValueForInt(data, "ItemCount");
            PaymentMethod = Common.CheckNullValueForString(data, "PaymentMethod");
        }
    }
}
