/*
 * Shows a product's details as a page whose whole content is a ProductDetailContentView built from
 * the given listing model.
 */
using BrabeBex.Models.Store;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
        
namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDetailContentPage : ContentPage
    {
        public ProductDetailContentPage(ProductDetailListingModel selectedMOde)
        {
            InitializeComponent();

            var contentView = new ProductDetailContentView(selectedMOde);

            // Assigned after InitializeComponent, so it replaces any content the XAML set.
            Content = contentView;
        }
    }
}
