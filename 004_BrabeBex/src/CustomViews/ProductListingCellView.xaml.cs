/*
 * Builds a product cell from a listing model by copying its name, category and image into the view
 * and attaching the model to the button. Button clicks are passed on through ProductClicked with
 * the button as sender.
 */
namespace BrabeBex.CustomViews {
    
    
    /// <summary>
    /// ProductListingCellView
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ProductListingCellView : global::Xamarin.Forms.ContentView {
        
        public event System.EventHandler ProductClicked;
        
        public ProductListingCellView(BrabeBex.Models.Store.ProductDetailListingModel model)
        {
            InitializeComponent();
            lblProductName.Text = model.ProductName;
            lblProductPrice.Text = "";
            lblProductCategoryName.Text = model.ProductCategoryName;
            btnProduct.Clicked += HandleClicked;
            imageProduct.Source = model.ProductImage;
            // Handlers can read the model back from the sender's CommandParameter.
            btnProduct.CommandParameter = model;
        }
        
        private void HandleClicked(object sender, System.EventArgs e)
        {
            try
            {
                // Does nothing when no handler has subscribed.
                ProductClicked?.Invoke(sender, e);
            }
            catch (System.Exception)
            {}
        }
    }
}
