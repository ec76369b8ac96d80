using Newtonsoft.Json.Linq;
using System.Web;

namespace BrabeBex.Models.Store
{
    /// <summary>
    /// Outstanding Payment Model
    /// </summary>
    public class OutstandingPaymentModel
    {
        /// <summary>
        /// School Order ID
        /// </summary>
        public int OrderID { get; set; }
        
        /// <summary>
        /// Order Number
        /// </summary>
        public string OrderNumber { get; set; }

        /// <summary>
        /// Order Status
        /// </summary>
        public string OrderStatus { get; set; }
        
        /// <summary>
        /// Order Price
        /// </summary>
        public double OrderPrice { get; set; }
        
        /// <summary>
        /// Student Name
        /// </summary>
        public string StudentName { get; set; }
        
        /// <summary>
        /// Product Item Name
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// Parse Response To object
        /// </summary>
        /// <param name="data"></param>
        public void Parse(JToken data)
        {
            OrderID = Common.CheckNullValueForInt(data, "OrderID");
            OrderNumber = Common.CheckNullValueForString(data, "OrderNumber");
            OrderStatus = Common.CheckNullValueForString(data, "OrderStatus");
            OrderPrice = Common.CheckNullValueForDouble(data, "OrderPrice");
            StudentName = Common.CheckNullValueForString(data, "StudentName");
            // The item name arrives HTML-encoded and is decoded here, so for example "&amp;" shows
            // as "&". The other string fields are kept as received.
            ItemName =  HttpUtility.HtmlDecode(Common.CheckNullValueForString(data, "ItemName"));
        }
    }
}
