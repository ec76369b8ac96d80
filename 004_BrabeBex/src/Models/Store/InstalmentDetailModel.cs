/*
 * Models one payment instalment read from a JSON token and works out how its status is shown.
 * Parse copies the fields from the token, skipping default and end-of-time due dates, and sets
 * OrderStatus only after IsPaid and DueDate. The OrderStatus setter uses those two values to
 * choose DisplayOrderStatus and StatusColor, then raises change notifications for the status and
 * both derived values. IsOutstanding is also derived in Parse from the paid flag and the status.
 */
using System;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace BrabeBex.Models.Store
{
    public class InstalmentDetailModel : INotifyPropertyChanged
    {
        public InstalmentDetailModel()
        {

        }
        public string InstalmentGuid { get; set; }

        public int PaymentInstalmentID { get; set; }

        public int ProductID { get; set; }

        public int StudentID { get; set; }

        public string ItemName { get; set; }

        public int InstalmentNumber { get; set; }

        public string InstalmentName { get; set; }

        public double Amount { get; set; }

        public DateTime? DueDate { get; set; }

        public bool IsPaid { get; set; }

        public string OrderNumber { get; set; }

        public bool IsOfflinePaymentEnabled { get; set; }

        string _orderStatus;
        /// <summary>
        /// The derived text uses IsPaid and DueDate as they are when this setter runs; changing
        /// either afterwards does not recompute it, so set them first.
        /// </summary>
        public string OrderStatus
        {
            get
            {
                return _orderStatus;
            }
            set
            {
                _orderStatus = value;
                NotifyPropertyChanged("OrderStatus");
                // Branches are checked in order: paid wins over everything, then "Processing",
                // then a missing or minimum due date counts as not due; otherwise the date
                // decides, e.g. a due date of tomorrow gives "Not Due" in Black and today or
                // earlier gives "Due" in Red.
                if (IsPaid)
                {
                    DisplayOrderStatus = "Paid";
                    StatusColor = "Black";
                }
                else if (OrderStatus == "Processing")
                {
                    DisplayOrderStatus = "Processing";
                    StatusColor = "Red";
                }
                else if (!IsPaid && (DueDate == null || DueDate == DateTime.MinValue))
                {
                    DisplayOrderStatus = "Not Due";
                    StatusColor = "Black";
                }
                else if (!IsPaid && DueDate.Value.Date > DateTime.Today.Date)
                {
                    DisplayOrderStatus = "Not Due";
                    StatusColor = "Black";
                }
                else if (!IsPaid && DueDate.Value.Date <= DateTime.Today.Date)
                {
                    DisplayOrderStatus = "Due";
                    StatusColor = "Red";
                }
                else
                {
                    DisplayOrderStatus = "";
                    StatusColor = "Black";
                }
                // DisplayOrderStatus and StatusColor are plain auto-properties, so their
                // notifications have to be raised here by hand.
                NotifyPropertyChanged("DisplayOrderStatus");
                NotifyPropertyChanged("StatusColor");
            }
        }

        public string DisplayOrderStatus { get; set; } = "";
        public string StatusColor { get; set; } = "Black";

        public string ItemType { get; set; }

        public int ClubID { get; set; }

        public bool IsPartPay { get; set; }

        public bool IsLastItem { get; set; }

        public bool _IsItemEnabled = true;
        public bool IsItemEnabled
        {
            get
            {
                return _IsItemEnabled;
            }
            set
            {
                _IsItemEnabled = value;
                NotifyPropertyChanged("IsItemEnabled");
            }
        }

        public bool IsOutstanding { get; set; }

        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void Parse(JToken data)
        {
            InstalmentGuid = Common.CheckNullValueForString(data, "InstalmentGuid");
            PaymentInstalmentID = Common.CheckNullValueForInt(data, "PaymentInstalmentID");
            ProductID = Common.CheckNullValueForInt(data, "ProductID");
            StudentID = Common.CheckNullValueForInt(data, "StudentID");
            ItemName = Common.CheckNullValueForString(data, "ItemName");
            InstalmentNumber = Common.CheckNullValueForInt(data, "InstalmentNumber");
            InstalmentName = Common.CheckNullValueForString(data, "InstalmentName");
            Amount = Common.CheckNullValueForDouble(data, "Amount");
            // A default DateTime from this read means there is no usable due date, and DueDate is
            // then left as it was, which is null on a new object.
            DateTime dt = Common.CheckNullValueForDateTime(data, "DueDate");
            DateTime min;
            min = new DateTime();
            if (dt != min)
            {
                // Need to add this check for dashboard paymebts returned by Sims API.
                // When Payment item is delete it shows orphanted item with DueDate as DateTime.Max.
                min = Common.CheckNullValueForDateTime(data, "DueDate");
                // Only a value equal to midnight of the largest date is filtered out; any other
                // date is read again and stored.
                if (!min.Equals(DateTime.MaxValue.Date))
                    DueDate = Common.CheckNullValueForDateTime(data, "DueDate");
            }

            IsPaid = Common.CheckNullValueForBool(data, "IsPaid");
            OrderNumber = Common.CheckNullValueForString(data, "OrderNumber");
            IsOfflinePaymentEnabled = Common.CheckNullValueForBool(data, "IsOfflinePaymentEnabled");
            // Must follow IsPaid and DueDate because this setter derives the display status from
            // them.
            OrderStatus = Common.CheckNullValueForString(data, "OrderStatus");
            ItemType = Common.CheckNullValueForString(data, "ItemType");
            // Groups as (paid || "Processing") ? false : true, so an item is outstanding only when
            // it is unpaid and not processing; e.g. IsPaid false with status "Pending" gives true.
            IsOutstanding = Common.CheckNullValueForBool(data, "IsPaid") || OrderStatus == "Processing" ? false : true;
            ClubID = Common.CheckNullValueForInt(data, "ClubID");
            IsPartPay = Common.CheckNullValueForBool(data, "IsPartPay");
            MinPaymentAmount = Common.CheckNullValueForDouble(data, "MinPaymentAmount");
        }

        public double MinPaymentAmount { get; set; }
    }
}
