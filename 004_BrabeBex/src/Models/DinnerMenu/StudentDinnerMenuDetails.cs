using System;
using System.Collections.Generic;

namespace BrabeBex.Models.DinnerMenu
{
    public class DinnerHiddenMenu
    {
        public int DinnerRegisterID { get; set; }
        public DateTime DinnerDate { get; set; }
        public int DinnerMenuID { get; set; }
        public string MenuName { get; set; }
    }

    /// <summary>
    /// Response model for dinner menus by students
    /// </summary>
    public class StudentDinnerMenuDetails
    {
        /// <summary>
        /// Menu details for dinners
        /// </summary>
        public List<DinnerMenuDetails> Table { get; set; }
        
        /// <summary>
        /// Dinner payment details
        /// </summary>
        public List<DinnerPaymentDetails> Table1 { get; set; }
    }
    
    /// <summary>
    /// Menu detail model for dinners
    /// </summary>
    public class DinnerMenuDetails
    {
        /// <summary>
        /// Date of the dinner menu
        /// </summary>
        public DateTime DinnerDate { get; set; }
        
        /// <summary>
        /// Additional details
        /// </summary>
        public string Detail { get; set; }
        
        /// <summary>
        /// Cost of the dinner
        /// </summary>
        public Decimal? Cost { get; set; }
    }

    /// <summary>
    /// Payment model for dinners
    /// </summary>
    public class DinnerPaymentDetails
    {
        /// <summary>
        /// Date of the payment
        /// </summary>
        public DateTime PaymentDate { get; set; }
        
        /// <summary>
        /// Additional details
        /// </summary>
        public string Detail { get; set; }
        
        /// <summary>
        /// Amount paid
        /// </summary>
        public Decimal? Amount { get; set; }
    }
}
