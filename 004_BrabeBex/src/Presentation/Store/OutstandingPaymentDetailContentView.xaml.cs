/*
 * Shows one outstanding payment's details and, when the pay button is clicked, sends that payment
 * to checkout. The constructor stores the model and fills the labels; any failure there is only
 * written to the console. The click handler stops any OutstandingPaymentsPage in the navigation
 * stack from reloading, pops back, stores the payment in Global.IsDirectCheckout and switches to
 * the third bottom tab. On Android it also copies the cart and builds the checkout view itself.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using BrabeBex.Models.Store;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutstandingPaymentDetailContentView : ContentView
    {
        OutstandingPaymentModel _oustandingPayment = new OutstandingPaymentModel();

        public OutstandingPaymentDetailContentView(OutstandingPaymentModel item)
        {
            try
            {
                InitializeComponent();
                _oustandingPayment = item;
                PopulatePayemntDetails(_oustandingPayment);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        void PopulatePayemntDetails(OutstandingPaymentModel item)
        {
            try
            {
                lblStudentName.Text = item.StudentName;
                lblOrderNumber.Text = item.OrderNumber;
                lblOrderStatus.Text = item.OrderStatus;
                // The "<br />" markers become line breaks. If ItemName is null, Replace throws and
                // the price label is left unset.
                lblOrderItem.Text = item.ItemName.Replace("<br />", Environment.NewLine);
                // "C" formats with the current culture's currency, so 12.5 shows as 12.50 with
                // that culture's symbol.
                lblOrderPrice.Text = item.OrderPrice.ToString("C");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        async void PayByCardButtonClicked(object sender, EventArgs e)
        {
            try
            {
                Global.ProductPage.IsComingFromOutstandingBalanceDetailView = true;

                OutstandingPaymentsPage page = null;

                // Every page in the stack is checked, so if several match, the last one found is
                // kept.
                foreach (var _page in Navigation.NavigationStack)
                {
                    if (_page is OutstandingPaymentsPage paymentsPage)
                    {
                        page = paymentsPage;
                        page._shouldReloadPage = false;
                    }
                }
                // The reload flag is cleared before this pop, so it is already false when the
                // payments page reappears.
                await Navigation.PopAsync();
                // Read by the Basket tab when it appears (it sets its own content then, on every platform)
                Global.IsDirectCheckout = _oustandingPayment;

                Global.bottomBarPage.CurrentPage = Global.bottomBarPage.Children[2];


                if (Device.RuntimePlatform == Device.Android)
                {
                    Global.CheckoutCartList = new ObservableCollection<ProductInCartModel>();
                    foreach (ProductInCartModel item in Global.cartListing)
                    {
                        // The checkout list is a new collection, so later adds or removes on it
                        // leave cartListing unchanged.
                        Global.CheckoutCartList.Add(item.ShallowCopy());
                    }

                    if (page != null)
                    {
                        page._shouldReloadPage = false;
                    }
                    Global.ProductPage.Content = new CheckOutContentView(_oustandingPayment.OrderPrice.ToString(), "1", _oustandingPayment);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Any failure in the handler ends here with an alert, so the tab switch may not
                // have happened.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(" ", "Outstanding payment could not be paid.", Constant.OK_Message);
            }
        }
    }
}
