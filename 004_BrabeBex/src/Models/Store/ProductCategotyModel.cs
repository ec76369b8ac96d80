/*
 * Holds one product category read from a JSON token. It exposes a label that joins the name and
 * the count, and a checkbox image that raises PropertyChanged, so a bound list row redraws when
 * the filter selection is toggled.
 */
using System.ComponentModel;
using Newtonsoft.Json.Linq;

namespace BrabeBex.Models.Store
{
    /// <summary>
    /// A product category row ("Table" of findProductCatalogue); CheckBoxImage holds the filter selection.
    /// </summary>
    public class ProductCategotyModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Every category starts unselected. The setter below notifies bindings on every
        /// assignment, even when the same image name is assigned again.
        /// </summary>
        private string _checkBoxImage = "EmptyBox.png";

        public int ProductCategoryID { get; set; }
        public string ProductCategoryName { get; set; }
        public int ProductCount { get; set; }

        /// <summary>
        /// Example: name "Uniform" with count 12 gives "Uniform (12)". A null name gives " (12)",
        /// because string concatenation treats null as empty.
        /// </summary>
        public string ProductCtegoryNameAndCount => ProductCategoryName + " (" + ProductCount + ")";

        public string CheckBoxImage
        {
            get => _checkBoxImage;
            set
            {
                _checkBoxImage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CheckBoxImage)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Parse(JToken data)
        {
            // A missing or null ID or count falls back to 0 through the nullable casts. A missing
            // name stays null.
            ProductCategoryID = (int?)data["ProductCategoryID"] ?? 0;
            ProductCategoryName = (string)data["ProductCategoryName"];
            ProductCount = (int?)data["ProductCount"] ?? 0;
        }
    }
}
