/*
 * Gates the store's cart page behind the online-payment setting and the parent app's minimum
 * version, and swaps its content between the cart listing, checkout and payment views. OnAppearing
 * uses shared state in Global: a pending direct-checkout item is used once, by rebuilding
 * Global.CheckoutCartList from Global.cartListing and showing checkout on Global.ProductPage.
 * IsPresenting marks that an alert or version check is in progress. The back button steps payment
 * back to checkout and checkout back to the listing, and every path returns true.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.LatestVersion;
using BrabeBex.Helpers;
using BrabeBex.Models.Store;
using Serilog;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartListingPageView : ContentPage
    {
        /// <summary>
        /// Tab restored on Global.bottomBarPage after a blocking alert; when null the user stays on
        /// this page.
        /// </summary>
        public Page PreviousPage { get; set; }
        public bool IsPresenting { get; set; }
        /// <summary>
        /// When true on a non-iOS device, the next OnAppearing skips the version check and clears
        /// the flag.
        /// </summary>
        public bool IsComingFromOutstandingBalanceDetailView { get; set; }

        public CartListingPageView()
        {
            InitializeComponent();
            IsPresenting = false;
            IsComingFromOutstandingBalanceDetailView = false;

        }

        /// <summary>
        /// Below the minimum version, shows a blocking alert, then returns to PreviousPage, holding
        /// IsPresenting true while the alert is up.
        /// </summary>
        async System.Threading.Tasks.Task CheckAppVersion()
        {
            bool isMinimumVersion = await Global.CheckParentAppMinimumVersion();
            if (isMinimumVersion == false)
            {
                IsPresenting = true;
                await Application.Current.MainPage.DisplayAlert("Alert", "You are not currently using the latest version of the MyChildAtSchool App. Please go to your app store and download the latest version before you can continue to make any online payments", Constant.OK_Message);
                if (PreviousPage != null)
                {
                    Global.bottomBarPage.CurrentPage = PreviousPage;
                }
                IsPresenting = false;
            }
        }

        protected async override void OnAppearing()
        {
            if (Global.ConfigurationData.MCASOnlinePaymentModuleEnabled == false && IsPresenting == false)
            {
                IsPresenting = true;
                await DisplayAlert("Alert", "Online Payment is not available to use.", "OK");
                if (PreviousPage != null)
                {
                    Global.bottomBarPage.CurrentPage = PreviousPage;
                }
                IsPresenting = false;

            }
            else
            {
                // A non-null direct-checkout item makes this appearance open checkout directly;
                // otherwise the cart listing is rebuilt.
                if (Global.IsDirectCheckout != null)
                {
                    // A new collection is assigned, and each cart item is added through its
                    // ShallowCopy.
                    Global.CheckoutCartList = new ObservableCollection<ProductInCartModel>();
                    foreach (var product in Global.cartListing)
                    {
                        LogHelper.LogCheckoutCartListWillAddItem(product, "CartListingPageView - OnAppearing");
                        Global.CheckoutCartList.Add(product.ShallowCopy());

                    }
                    // Checkout receives the order price as the total and "1" as the quantity.
                    Global.ProductPage.Content = new CheckOutContentView((Global.IsDirectCheckout.OrderPrice).ToString(), "1", Global.IsDirectCheckout);
                    // Cleared so the next appearance shows the cart listing.
                    Global.IsDirectCheckout = null;
                }
                else
                {
                    Content = new CartListingContentView();
                }
                // On iOS the version check runs on every appearance without checking or setting
                // IsPresenting.
                if (Device.RuntimePlatform == "iOS")
                {
                    await CheckAppVersion();
                    IsComingFromOutstandingBalanceDetailView = false;
                }
                else if (IsComingFromOutstandingBalanceDetailView == true)
                {
                    IsComingFromOutstandingBalanceDetailView = false;
                }
                else if (IsPresenting == false)
                {
                    IsPresenting = true;
                    await CheckAppVersion();
                    IsPresenting = false;
                }
            }
        }

        // Back button
        protected override bool OnBackButtonPressed()
        {
            try
            {

                // Exact type comparison, so a subclass of either view matches neither branch.
                if (Content.GetType() == typeof(CheckOutContentView))
                {
                    Content = new CartListingContentView();
                }
                else if (Content.GetType() == typeof(PaymentContentView))
                {
                    Global.CheckoutCartList = new ObservableCollection<ProductInCartModel>();
                    foreach (var product in Global.cartListing)
                    {
                        LogHelper.LogCheckoutCartListWillAddItem(product, "CartListingPageView - OnBackButtonPressed");
                        Global.CheckoutCartList.Add(product.ShallowCopy());
                    }
                    var paymentView = Content as PaymentContentView;
                    // The payment view's stored amount and quantity become the checkout totals.
                    Content = new CheckOutContentView(paymentView._tottalProductAmount.ToString(), paymentView._totalProductQuantity.ToString(), null);
                    return true;
                }
                return true;

            }
            catch (Exception)
            {
                // Any exception, for example from a null Content, is swallowed and the press still
                // counts as handled.
                return true;
            }

        }
    }
}
