using System.Collections.Generic;

namespace BrabeBex.Models.Store
{
    /// <summary>
    /// Product stock model
    /// </summary>
    public class ProductStockModel
    {
        /// <summary>
        /// Product id
        /// </summary>
        public int ProductID { get; set; }

        /// <summary>
        /// Product variation id
        /// </summary>
        public int ProductVariationID { get; set; }

        /// <summary>
        /// Product name
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Available quantity
        /// </summary>
        public int AvailableQuantity { get; set; }
    }

    /// <summary>
    /// Stock response holding two result tables: "Table" maps to product stock and "Table1" to
    /// variation stock.
    /// </summary>
    public class ProductStockList 
    {
        /// <summary>
        /// The JSON names are fixed by these attributes, so renaming the properties does not change
        /// deserialisation; changing the attribute strings does.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Table")]
        public List<ProductStockModel> ProductStockItems { get; set; }

        [Newtonsoft.Json.JsonProperty("Table1")]
        public List<ProductStockModel> ProductVariationStockItems { get; set; }
    }
}
