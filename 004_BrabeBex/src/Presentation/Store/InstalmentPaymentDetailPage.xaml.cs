/*
 * Shows one instalment payment's detail view, then replaces it with a fresh view on later
 * appearances, using a per-platform count.
 */
using BrabeBex.Models.Store;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Store
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InstalmentPaymentDetailPage : ContentPage
	{
        /// <summary>
        /// Static, so every instance shares this count; each constructor call resets it to zero.
        /// </summary>
        static int refreshPage = 0;

		public InstalmentPaymentDetailPage (InstalmentPaymentModel paymentInstalment)
		{
			InitializeComponent ();
            this.Title = paymentInstalment.ItemName + " - Instalments";
            refreshPage = 0;
            this.Content = new InstalmentPaymentDetailContentView(paymentInstalment);
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            refreshPage++;

            // iOS rebuilds from the second appearance onward and Android from the third.
            if ((Device.RuntimePlatform == Device.iOS && refreshPage > 1) || (Device.RuntimePlatform == Device.Android && refreshPage > 2))
            {
                // This view is built without the payment model that the constructor received.
                this.Content = new InstalmentPaymentDetailContentView();
            }
        }
    }
}
