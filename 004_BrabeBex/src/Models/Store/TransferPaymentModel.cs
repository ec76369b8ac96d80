/*
 * Describes a student's club or dinner balance that can be offered as a payment source, with the
 * text shown for a selectable list row. The public isDinnerBalancePayment field switches both text
 * properties between the dinner and the club wording. Only RadioButtonImage raises
 * PropertyChanged.
 */
using System.ComponentModel;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models.Store
{
    public class TransferPaymentModel : INotifyPropertyChanged
    {
        #region Initialise
        public TransferPaymentModel()
        {

        }

        public int StudentID { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public int ClubID { get; set; }

        public string ClubName { get; set; }

        public decimal ClubBalance { get; set; }

        public decimal DinnerBalance { get; set; }

        /// <summary>
        /// A plain field, so changing it raises no notification and bound text is not refreshed.
        /// </summary>
        public bool isDinnerBalancePayment = false;
        string _radioButtonImage = "UnselectedOval.png";
        public string RadioButtonImage
        {
            get { return _radioButtonImage; }
            set
            {
                _radioButtonImage = value;
                NotifyPropertyChanged("RadioButtonImage");
            }
        }

        public string ClubBalanceText
        {
            get
            {
                // The pound sign is fixed text and the decimal uses default formatting, so a
                // DinnerBalance of 12.50m shows "Use existing dinner balance (£12.50)" under a UK
                // culture.
                if (isDinnerBalancePayment)
                    return $"Use existing dinner balance (£{DinnerBalance})";
                else
                    return $"Use existing club balance (£{ClubBalance})";
            }
        }

        public string ClubDetailsText
        {
            get
            {
                if (isDinnerBalancePayment)
                    return $"{LastName}, {FirstName}";
                else
                    return $"{ClubName} ({LastName}, {FirstName})";
            }
        }

        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies only the seven data properties; whatever the source holds, the clone has
        /// isDinnerBalancePayment false and the unselected radio image.
        /// </summary>
        public static TransferPaymentModel Clone(TransferPaymentModel source)
        {
            TransferPaymentModel cloned = new TransferPaymentModel();
            cloned.StudentID = source.StudentID;
            cloned.LastName = source.LastName;
            cloned.FirstName = source.FirstName;
            cloned.ClubID = source.ClubID;
            cloned.ClubName = source.ClubName;
            cloned.ClubBalance = source.ClubBalance;
            cloned.DinnerBalance = source.DinnerBalance;
            return cloned;
        }
        #endregion
    }
}
