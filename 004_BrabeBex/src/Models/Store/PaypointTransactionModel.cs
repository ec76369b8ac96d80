/*
 * Carries the outcome of a transaction call. Parse reads the status code, status detail, balance
 * and order ID, each from its own key of a JSON object, and overwrites any values already set.
 */
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models.Store
{
    public class PaypointTransactionModel
    {
        public string OrderID { get; set; }
        public int statusCode { get; set; }
        public string statusDetail { get; set; }
        public double payPointBalance { get; set; }

        public void Parse(JObject data)
        {
            statusCode = Common.CheckNullValueForInt(data, "statusCode");
            statusDetail = Common.CheckNullValueForString(data, "statusDetail");
            payPointBalance = Common.CheckNullValueForDouble(data, "payPointBalance");
            OrderID = Common.CheckNullValueForString(data, "OrderID");
        }
    }
}
