/*
 * Extends cart detail data with a product image and a part-pay flag; ShallowCopy uses
 * MemberwiseClone, so the copy shares ProductImage and any other referenced objects with the
 * original.
 */
using Xamarin.Forms;

namespace BrabeBex.Models.Store
{
    public class ProductInCartModel : ProductInCartDetailModel
    {
        public ImageSource ProductImage { get; set; }

        public ProductInCartModel ShallowCopy() 
        {
            return (ProductInCartModel)MemberwiseClone();
        }
        public bool IsPartPaySelected { get; set; }
    }
}
