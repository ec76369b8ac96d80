/*
 * Code-behind for a page whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.QuickCheckout
{
    public partial class QuickPaymentPage : ContentPage
    {
        public QuickPaymentPage()
        {
            InitializeComponent();
        }
    }
}
