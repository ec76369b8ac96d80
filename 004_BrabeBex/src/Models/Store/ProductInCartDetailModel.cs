using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace BrabeBex.Models.Store
{
    /// <summary>
    /// One basket line. TypeId 1 = product (or product instalment), 2 = dinner money, 3 = club/trip.
    /// </summary>
    public class ProductInCartDetailModel : INotifyPropertyChanged
    {
        private int _productCount = 1;
        private bool _isAmountToBeEditted;
        private string _expiryCountdownTimer;

        /// <summary>Position of the line in the basket layout.</summary>
        public int Index { get; set; }
        /// <summary>Product ID, club's product/club ID, or "0" for dinner money.</summary>
        public string ItemId { get; set; }
        public string ProductName { get; set; }
        public string ProductDetail { get; set; }
        public double Price { get; set; }
        public string IsOfflinePaymentEnabled { get; set; }
        public int TypeId { get; set; }
        public bool IsItemOfTypeProduct { get; set; }
        public bool IsItemOfTypeDiningMoney { get; set; }
        public bool IsItemOfTypeClubsAndTrips { get; set; }
        public bool IsItemOfTypeRunningClub { get; set; }
        /// <summary>-1 = unlimited.</summary>
        public int ProductAvailableQuantity { get; set; }
        public string StudentId { get; set; }
        /// <summary>0 = no limit.</summary>
        public int PerStudentLimit { get; set; }
        public int ProductVariantID { get; set; }
        public bool IsDeposit { get; set; }
        public bool IsPartPay { get; set; }
        /// <summary>Payment instalment paid by this line (0 = none).</summary>
        public int InstalmentID { get; set; }
        /// <summary>0 shows the basket-hold countdown of a club/trip line.</summary>
        public int HideClubTimer { get; set; }
        public int BasketReservationID { get; set; }
        public DateTime ExpiryDateTime { get; set; }

        public int ProductCount
        {
            get => _productCount;
            set { _productCount = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsItemPresentMoreThanOne)); }
        }

        public bool IsAmountToBeEditted
        {
            get => _isAmountToBeEditted;
            set { _isAmountToBeEditted = value; OnPropertyChanged(); OnPropertyChanged(nameof(BorderColor)); }
        }

        public string ExpiryCountdownTimer
        {
            get => _expiryCountdownTimer;
            set { _expiryCountdownTimer = value; OnPropertyChanged(); }
        }

        public string ProductDetailDisplayString => ProductDetail;

        /// <summary>Amount without the currency sign; not re-raised while the amount is typed.</summary>
        public string PriceString => Price.ToString("0.00");

        public Color BorderColor => IsAmountToBeEditted ? Color.FromHex("#E75158") : Color.Transparent;

        /// <summary>Quantity and countdown controls are shown for products and clubs, not dinner money.</summary>
        public bool IsHideAndShowButtonStack => !IsItemOfTypeDiningMoney;

        public bool IsItemPresentMoreThanOne => ProductCount > 1;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
