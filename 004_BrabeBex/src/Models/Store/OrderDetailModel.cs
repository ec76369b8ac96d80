using Newtonsoft.Json.Linq;

namespace BrabeBex.Models.Store
{
    /// <summary>
    /// Order detail model
    /// </summary>
    public class OrderDetailModel
    {
        /// <summary>
        /// School Order ID
        /// </summary>
        public int OrderID { get; set; }

        /// <summary>
        /// Ordered item description
        /// </summary>
        public string OrderItemDescription { get; set; }

        /// <summary>
        /// Ordered item price
        /// </summary>
        public double OrderItemPrice { get; set; }

        /// <summary>
        /// Quantity of the order placed
        /// </summary>
        public int OrderItemQuantity { get; set; }

        /// <summary>
        /// String value of the ordered item price
        /// </summary>
        public string OrderItemPriceString
        {
            // Two decimals with no currency sign, e.g. 3 gives "3.00". Only the unit price is
            // formatted; quantity is not applied.
            get
            {
                return this.OrderItemPrice.ToString("0.00");
            }
        }


        /// <summary>
        /// Parse response to object
        /// </summary>
        /// <param name="data"></param>
        public void Parse(JToken data)
        {
            // Fields left out of the JSON fall back to the Common helper's defaults, such as zero
            // for price and quantity.
            OrderID = Common.CheckNullValueForInt(data, "OrderID");
            OrderItemDescription = Common.CheckNullValueForString(data, "OrderItemDescription");
            OrderItemPrice = Common.CheckNullValueForDouble(data, "OrderItemPrice");
            OrderItemQuantity = Common.CheckNullValueForInt(data, "OrderItemQuantity");
        }
    }
}
