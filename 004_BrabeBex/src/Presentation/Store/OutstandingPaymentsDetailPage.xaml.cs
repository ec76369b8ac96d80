/*
 * Shows one outstanding payment's details by replacing the page's XAML content with a content view
 * built from the given item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrabeBex.Models.Store;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutstandingPaymentsDetailPage : ContentPage
    {
        #region Constructor
        public OutstandingPaymentsDetailPage(OutstandingPaymentModel item)
        {
            InitializeComponent();
            // Runs after InitializeComponent, so this view replaces whatever content the XAML set.
            Content = new OutstandingPaymentDetailContentView(item);
        }
        #endregion
    }
}
