/*
 * Holds one product variation read from a JSON token. It has a price-labelled display name and a
 * selection image whose setter raises PropertyChanged, so the bound row redraws when another
 * variation is picked.
 */
using System.ComponentModel;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models.Store
{
    /// <summary>
    /// A product variation row ("Table" of getProductVariations); Image marks the chosen one.
    /// </summary>
    public class ProductVariationDetailModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Every variation starts deselected. The setter notifies on every assignment.
        /// </summary>
        private string _image = "Message_Deselected.png";

        public int ProductVariationID { get; set; }
        public string Name { get; set; }
        public double Price { get; set; }
        public int Quantity { get; set; }

        /// <summary>
        /// ToString("C") formats with the current culture's currency, so a price of 4.5 becomes
        /// "£4.50" under an en-GB culture.
        /// </summary>
        public string DisplayName => Name + " - " + Price.ToString("C");

        public string Image
        {
            get => _image;
            set
            {
                _image = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Image)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Parse(JToken data)
        {
            // A missing ID, price or quantity becomes 0. A missing name stays null.
            ProductVariationID = (int?)data["ProductVariationID"] ?? 0;
            Name = (string)data["Name"];
            Price = (double?)data["Price"] ?? 0;
            Quantity = (int?)data["Quantity"] ?? 0;
        }
    }
}
