using System.Collections.Generic;

namespace BrabeBex.Service
{
    /// <summary>
    /// How an order is paid; sent as its number in startOrderProcess.
    /// </summary>
    public enum MCSPaymentMethods
    {
        None = 0,
        Online = 1,
        Offline = 2,
        PayPoint = 3,
        ClubTransfer = 4
    }

    public enum MCSOrderCreatedVia
    {
        MCAS_App = 2
    }

    /// <summary>
    /// The order sent to orders/startOrderProcess. OrderID 0 and an empty OrderNumber mean a new order.
    /// </summary>
    public class MCSOrder
    {
        public int OrderID { get; set; }
        public string OrderNumber { get; set; }
        public int OrderedBy { get; set; }
        public decimal OrderTotalAmount { get; set; }
        public int OrderStateID { get; set; }
        public MCSPaymentMethods PaymentMethodID { get; set; }
        public MCSPaymentMethods NewPaymentMethodID { get; set; }
        public string OrderDate { get; set; }
        public MCSOrderCreatedVia OrderCreatedVia { get; set; }
        public List<MCSOrderItem> OrderItems { get; set; } = new List<MCSOrderItem>();
    }

    /// <summary>
    /// One basket line; OrderItemTypeID 1 club/trip, 2 dinner money, 3 product.
    /// </summary>
    public class MCSOrderItem
    {
        public int OrderItemTypeID { get; set; }
        public decimal OrderItemPrice { get; set; }
        public int OrderItemQuantity { get; set; }
        public int ProductID { get; set; }
        public int PersonID { get; set; }
        public int ProductVariantID { get; set; }
        public bool IsDeposit { get; set; }
        public int PaymentInstalmentID { get; set; }
        public bool IsPartPay { get; set; }
        public int RunningBalanceClubID { get; set; }
    }

    /// <summary>
    /// Pays an order from a club balance (TransferFromSourceID = club) or the dinner balance (-1).
    /// </summary>
    public class MCSTransferBalance
    {
        public int TransferFromStudentID { get; set; }
        public int TransferFromSourceID { get; set; }
        public int TransferToStudentID { get; set; }
        public int TransferToDestinationID { get; set; }
        public decimal TransferAmount { get; set; }
        public string TransferComment { get; set; }
        public int CurrentUserID { get; set; }
        public int OrderItemID { get; set; }
    }

    public class PaymentProcessObj
    {
        public MCSOrder order { get; set; }
        public SagePayParameter sagePayParameter { get; set; }
        public MCSTransferBalance transferData { get; set; }
    }
}
