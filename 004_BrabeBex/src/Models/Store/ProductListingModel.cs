/*
 * Store listing models: ProductListingModel holds observable category and product collections,
 * ProductDetailModel fills its fields from a JSON token through Parse, and
 * ProductDetailListingModel adds an image for display. Parse reads fields in a fixed order with
 * explicit Newtonsoft conversions and catches any exception, so a failed read ends parsing partway
 * through.
 */
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices.ComTypes;
using Xamarin.Forms;

namespace BrabeBex.Models.Store
{
    public class ProductListingModel
    {
        /// <summary>
        /// Both collections are created here, so they exist before anything fills them.
        /// </summary>
        public ObservableCollection<ProductCategotyModel> ProductCategory = new ObservableCollection<ProductCategotyModel>();
        public ObservableCollection<ProductDetailListingModel> ProductListing = new ObservableCollection<ProductDetailListingModel>();

    }

    public class ProductDetailModel
    {
        public int ProductID { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public int ProductCategoryID { get; set; }
        public string ProductCategoryName { get; set; }
        public string ProductDescription { get; set; }
        public bool IsPublished { get; set; }
        public int PerStudentLimit { get; set; }
        public int PriceOption { get; set; }
        public double PriceOptionMin { get; set; }
        public double PriceOptionMax { get; set; }
        public int AvailableQuantity { get; set; }
        public bool RequiresParentalResponsibility { get; set; }
        public DateTime? DisplayStartDate { get; set; }
        public DateTime? DisplayEndDate { get; set; }
        public double Deposit { get; set; }
        public int NumberOfInstalments { get; set; }
        public string IsOfflinePaymentEnabled { get; set; }
        public bool HasVariations { get; set; }
        public string ProductVariationPricing { get; set; }
        public bool ConsentRequired { get; set; }
        public string ConsentMessage { get; set; }
        public bool IsPartPay { get; set; }

        /// <summary>
        /// Each field is read by its JSON name with SelectToken and an explicit cast. A missing or
        /// null token gives null for string fields but throws for int, double and bool fields, and
        /// the empty catch then stops at that field. Fields assigned before the failure keep their
        /// new values and later ones keep their prior values, so the display dates, read last, stay
        /// unset whenever an earlier read fails.
        /// </summary>
        public void Parse(Newtonsoft.Json.Linq.JToken response)
        {
            try
            {
                ProductID = (int)response.SelectToken("ProductID");
                ProductCode = (string)response.SelectToken("ProductCode");
                ProductName = (string)response.SelectToken("ProductName");
                ProductCategoryID = (int)response.SelectToken("ProductCategoryID");
                ProductCategoryName = (string)response.SelectToken("ProductCategoryName");
                ProductDescription = (string)response.SelectToken("ProductDescription");
                IsPublished = (bool)response.SelectToken("IsPublished");
                PerStudentLimit = (int)response.SelectToken("PerStudentLimit");
                PriceOption = (int)response.SelectToken("PriceOption");
                PriceOptionMin = (double)response.SelectToken("PriceOptionMin");
                PriceOptionMax = (double)response.SelectToken("PriceOptionMax");
                AvailableQuantity = (int)response.SelectToken("AvailableQuantity");
                RequiresParentalResponsibility = (bool)response.SelectToken("RequiresParentalResponsibility");
                Deposit = (double)response.SelectToken("Deposit");
                NumberOfInstalments = (int)response.SelectToken("NumberOfInstalments");
                IsOfflinePaymentEnabled = (string)response.SelectToken("IsOfflinePaymentEnabled");
                HasVariations = (bool)response.SelectToken("HasVariations");
                ProductVariationPricing = (string)response.SelectToken("ProductVariationPricing");
                ConsentRequired = (bool)response.SelectToken("ConsentRequired");
                ConsentMessage = (string)response.SelectToken("ConsentMessage");
                IsPartPay = (bool)response.SelectToken("IsPartPay");
                // The casts to nullable DateTime leave either display date null when its token is
                // missing or null, so each date is read independently of the other.
                DisplayStartDate = (DateTime?)response.SelectToken("DisplayStartDate");
                DisplayEndDate = (DateTime?)response.SelectToken("DisplayEndDate");
            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Parse does not set the ImageSource, so the image is assigned separately from the parsed
    /// fields.
    /// </summary>
    public class ProductDetailListingModel : ProductDetailModel
    {
        public ImageSource ProductImage { get; set; }
    }
}
