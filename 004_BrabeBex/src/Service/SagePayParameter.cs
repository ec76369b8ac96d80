/*
 * Plain data carriers for a card payment, with no logic of their own. SagePayParameter holds the
 * order, card and browser details that go out. AccessKey identifies the payer to the 3-D Secure
 * page. MCSOrderTransactionResponse brings back the status and, when asked for, the 3-D Secure
 * details.
 */
namespace BrabeBex.Service
{
    /// <summary>
    /// Card, billing address and browser details of a card payment (startOrderProcess, after3DSecurityCheck).
    /// </summary>
    public class SagePayParameter
    {
        public int OrderID { get; set; }
        public string TokenID { get; set; }
        public string SchoolID { get; set; }
        public int UserID { get; set; }
        /// <summary>
        /// The card number, expiry and security code are strings, so leading zeros stay exactly as
        /// typed.
        /// </summary>
        public string cardNumber { get; set; }
        /// <summary>MMyy</summary>
        public string expiryDate { get; set; }
        public string cardholderName { get; set; }
        /// <summary>
        /// cardType is a number, while the other card fields are text.
        /// </summary>
        public int cardType { get; set; }
        public string securityCode { get; set; }
        public string address1 { get; set; }
        public string city { get; set; }
        public string postalCode { get; set; }
        public string country { get; set; }
        public bool UseNewCard { get; set; }
        public bool SaveThisCard { get; set; }
        public string SchoolName { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerLastName { get; set; }
        /// <summary>
        /// The total is a decimal, so pence amounts carry no binary rounding.
        /// </summary>
        public decimal OrderTotalAmount { get; set; }
        public string TransactionID { get; set; }
        public string OriginURL { get; set; }
        /// <summary>
        /// Colour depth is numeric; the screen width and height are carried as text.
        /// </summary>
        public short BrowserColorDepth { get; set; }
        public string BrowserScreenWidth { get; set; }
        public string BrowserScreenHeight { get; set; }
        public string BrowserUserAgent { get; set; }
        public string OrderTime { get; set; }
    }

    /// <summary>
    /// Identifies the payer to the 3-D Secure page (JSON, then base64, in its AccessKey parameter).
    /// </summary>
    public class AccessKey
    {
        public string Password { get; set; }
        public string SchoolID { get; set; }
        public decimal OrderTotalAmount { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// UserID is a string here, although SagePayParameter.UserID is an int.
        /// </summary>
        public string UserID { get; set; }
    }

    /// <summary>
    /// Answer of startOrderProcess / after3DSecurityCheck / endOrderProcess.
    /// StatusCode: "0000"/"1" paid, "2007"/"2021" 3-D Secure needed, "WORLDPAY", "ALREADYPAID", "-1"/"2000"/other failed.
    /// </summary>
    public class MCSOrderTransactionResponse
    {
        public string StatusCode { get; set; }
        public string StatusDetail { get; set; }
        public string InternalOrderID { get; set; }
        public string InternalOrderNumber { get; set; }
        /// <summary>
        /// In 3-D Secure, PaReq belongs to version 1 and cReq to version 2, and AcsUrl is the
        /// issuer's page that receives them.
        /// </summary>
        public string AcsUrl { get; set; }
        public string TransactionId { get; set; }
        public string PaReq { get; set; }
        public string cReq { get; set; }
        public string TokenID { get; set; }
        public string WorldPayPaymentURL { get; set; }
    }
}
