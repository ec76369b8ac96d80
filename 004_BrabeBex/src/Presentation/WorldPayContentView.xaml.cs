/*
 * Hosts a WorldPay payment page in a web view and turns its final redirect into the app's order
 * confirmation or error screen. InitWebPageAsync fetches a list of encrypted return codes and
 * appends six outcome URLs to the payment URL, each carrying one code and the internal order
 * number, then loads the result. The navigating handler watches for a redirect back to the portal
 * address, cancels it and reports the returned code to EndOrderProcessAsync. If the code is the
 * one attached to the success URL it shows a confirmation view; anything else shows the status
 * detail and returns to the cart. InitWebPageAsync must run first, because the handler looks codes
 * up in the list it stores.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using BrabeBex.DataAccess;
using BrabeBex.Presentation.QuickCheckout;
using BrabeBex.Presentation.Store;
using BrabeBex.Service;
using Serilog;
using Xamarin.Forms;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace BrabeBex.Presentation
{
    public partial class WorldPayContentView : ContentView
    {
        private readonly MCSOrderTransactionResponse _orderTransactionResponse;
        private readonly double _orderAmount;
        private readonly int _orderQuantity;
        private readonly string _orderId;
        private readonly bool _isQuickCheckout;
        /// <summary>
        /// Filled by InitWebPageAsync; the code at position i is sent with the i-th outcome URL, so
        /// index 0 is the success code.
        /// </summary>
        private List<int> _encryptedWorldPayReturns;

        private ILogger _logger;

        /// <summary>
        /// orderId defaults to a single space; isQuickCheckout decides which confirmation screen is
        /// shown after a successful payment.
        /// </summary>
        public WorldPayContentView(MCSOrderTransactionResponse orderTransactionResponse, double orderAmount, int orderQuantity, string orderId = " ", bool isQuickCheckout = false)
        {
            _orderTransactionResponse = orderTransactionResponse;
            _orderAmount = orderAmount;
            _orderQuantity = orderQuantity;
            _orderId = orderId;
            _isQuickCheckout = isQuickCheckout;

            InitializeComponent();

            _logger = Log.Logger.ForContext<WorldPayContentView>();
        }

        public async Task InitWebPageAsync()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                _encryptedWorldPayReturns = await new PaymentDataAccess().GetEncryptedWorldPayReturns();

                var baseUrl = "https://www.school-portal.example";

                // Parameter names for the six outcome URLs; their order must match the order of
                // codes in _encryptedWorldPayReturns.
                var strFailure = new string[6];
                strFailure[0] = "successURL";
                strFailure[1] = "failureURL";
                strFailure[2] = "cancelURL";
                strFailure[3] = "expiryURL";
                strFailure[4] = "errorURL";
                strFailure[5] = "pendingURL";

                StringBuilder uri = new StringBuilder(_orderTransactionResponse.WorldPayPaymentURL);

                // Needs at least six codes; with fewer, indexing throws and the catch below only
                // logs the error.
                for (int i = 0; i < 6; i++)
                {

                    // Each outcome URL carries one code and the internal order number and is
                    // URL-encoded as a whole, so it can sit as a single value in the payment URL's
                    // query, as in &successURL=<encoded URL>.
                    var strUri = $"{baseUrl}?WorldPayReturn={_encryptedWorldPayReturns[i]}&OrderCode={_orderTransactionResponse.InternalOrderNumber}";
                    var strEncode = WebUtility.UrlEncode(strUri);

                    uri.Append("&" + strFailure[i] + "=" + strEncode);
                }

                var worldPayUrl = uri.ToString();

                _logger.Information("WorldPay url:  {WorldPayUrl}", worldPayUrl);

                WebViewMain.Source = worldPayUrl;

                DependencyService.Get<IProgressInterface>().Hide();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Can't construct WorldPay url!");
            }
        }

        async void WebViewMain_OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                _logger.Information("Navigating to {Url}", e.Url);

                if (e.Url.Contains(@"https://www.school-portal.example/?WorldPayReturn"))
                {
                    // Cancelling keeps the web view from loading the portal page, so the app
                    // handles the outcome itself.
                    e.Cancel = true;

                    var uri = new Uri(e.Url);
                    // Both values come from the redirect's query string; errorRefNumber is null
                    // when the query lacks it.
                    var statusCode = HttpUtility.ParseQueryString(uri.Query).Get("WorldPayReturn");
                    var errorRefNumber = HttpUtility.ParseQueryString(uri.Query).Get("errorRefNumber");

                    if (!string.IsNullOrEmpty(errorRefNumber))
                    {
                        Random random = new Random();
                        statusCode = random.Next(1, 10).ToString();
                    }

                    var dataAccess = new PaymentDataAccess();
                    // The order is ended with the received code whether or not payment succeeded,
                    // and its StatusDetail feeds the alerts below.
                    var orderConfResponse =
                        await dataAccess.EndOrderProcessAsync(_orderTransactionResponse.InternalOrderNumber, statusCode);

                    if (string.IsNullOrEmpty(errorRefNumber))
                    {
                        // IndexOf maps the code back to its outcome position. A code not in the
                        // list gives -1, and a non-numeric code makes int.Parse throw into the
                        // catch.
                        var i = _encryptedWorldPayReturns.IndexOf(int.Parse(statusCode));

                        // Position 0 is the successURL code, so only that outcome shows a
                        // confirmation.
                        if (i == 0)
                        {
                            // Quick checkout pushes a separate modal confirmation page, while the
                            // normal flow replaces the content of the shared product page.
                            if (_isQuickCheckout)
                            {
                                var page = new QuickOrderConfirmationPage();

                                var quickOrderConfirmationContentView =
                                    new QuickOrderConfirmationContentView(_orderAmount, _orderQuantity, _orderId);

                                page.Content = quickOrderConfirmationContentView;

                                await Navigation.PushModalAsync(page);
                            }
                            else
                            {
                                var orderConfirmationContentView =
                                    new OrderConfirmationContentView(_orderAmount, _orderQuantity, _orderId);
                                Global.ProductPage.Content = orderConfirmationContentView;
                            }
                        }
                        else
                        {
                            // Every other outcome shows the server's status text and puts the cart
                            // listing back on the product page.
                            await Application.Current.MainPage.DisplayAlert("Payment Status", orderConfResponse.StatusDetail,
                                "OK");
                            Global.ProductPage.Content = new CartListingContentView();
                        }
                    }
                    else
                    {
                        {
                            // Redirects that carry an error reference always end here, whatever
                            // code was sent.
                            await Application.Current.MainPage.DisplayAlert("Payment Status", orderConfResponse.StatusDetail,
                                "OK");

                            Global.ProductPage.Content = new CartListingContentView();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "WebViewMain_OnNavigating failed!");
            }
        }

        private void WebViewMain_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                // Only logs the URL that each completed navigation reached.
                _logger.Information("Navigated to {Url}", e.Url);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "WebViewMain_OnNavigated failed!");
            }
        }
    }
}
