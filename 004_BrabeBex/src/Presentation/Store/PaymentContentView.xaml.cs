/*
 * Hosts a payment web page in a WebView and polls it once a second through a JavaScript call to
 * learn the outcome, then moves the app to an order confirmation or back to the basket. The
 * constructor stores the order data, styles the header for the platform and starts loading.
 * LoadPaymentUrl sets the page source, waits three seconds, then starts a timer that posts
 * CheckStatusAsync to the main thread while _shouldRepeat is true. _shouldRepeat is the shared
 * stop flag: the status check, a failed navigation, a network loss or an exception sets it false,
 * which stops the timer and makes later checks return early. When a status is parsed,
 * ExecuteAfter3DSecurityCheck reports the transaction to the backend in the background with
 * retries, and DeleteCard removes a card saved during this payment on the failure paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BrabeBex.Helpers;
using BrabeBex.Service;
using BrabeBex.DataAccess;
using BrabeBex.Models.Store;
using System.Collections.ObjectModel;
using Serilog;
using AsyncAwaitBestPractices;
using Polly;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentContentView : ContentView
    {
        /// <summary>
        /// Passed on to OrderConfirmationContentView when the payment succeeds.
        /// </summary>
        public int _totalProductQuantity;

        private readonly string _orderNumber;

        /// <summary>
        /// Filled in with order ID, transaction ID and token inside ExecuteAfter3DSecurityCheck
        /// before being sent to the backend.
        /// </summary>
        private readonly SagePayParameter _sagePayParameter;

        /// <summary>
        /// Only its TokenID is read, to copy into _sagePayParameter and to decide whether the card
        /// may be saved.
        /// </summary>
        private readonly MCSOrderTransactionResponse _orderTransactionResponse;

        public ILogger Logger { get; set; }

        /// <summary>
        /// Passed on to OrderConfirmationContentView with the quantity and order ID.
        /// </summary>
        public double _tottalProductAmount;

        private string Url = ""; //url will be stored here

        /// <summary>
        /// True while the payment outcome is unknown. The timer callback returns it, so the
        /// one-second polling stops on the first tick after it turns false.
        /// </summary>
        bool _shouldRepeat = true;

        public PaymentContentView(string url,
            double productTotalAmount,
            int totalProductQuantity,
            string orderNumber,
            SagePayParameter sagePayParameter,
            MCSOrderTransactionResponse orderTransactionResponse)
        {
            InitializeComponent();
            // The handler stays attached after the outcome is reached and detaches only on the
            // next connectivity event.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            Logger = Log.Logger.ForContext("Event", "payment")
                       .ForContext<PaymentContentView>();
            Logger.Information("{@ContentPage} created with url: {url}, productTotalAmount: {productTotalAmount}, " +
            "totalProductQuantity: {totalProductQuantity}",
                nameof(PaymentContentView),
                url,
                productTotalAmount,
                totalProductQuantity);
            _totalProductQuantity = totalProductQuantity;
            _orderNumber = orderNumber;
            _sagePayParameter = sagePayParameter;
            _orderTransactionResponse = orderTransactionResponse;
            _tottalProductAmount = productTotalAmount;
            this.Url = url;
            // Both calls need InitializeComponent to have created navigationGrid, headingLabel and
            // webviewPayment. LoadPaymentUrl is not awaited, so the constructor returns while it
            // waits.
            SetOSLevelProperties();
            LoadPaymentUrl();
        }

        //checks for what OS the user has on their device and maintains a common theme for all neccassry
        void SetOSLevelProperties()
        {
            // iOS gets a light 44-unit bar with a centred red title; other platforms get a red
            // 56-unit bar with a white, left-aligned title.
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                navigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                navigationGrid.HeightRequest = 44;
                headingLabel.HorizontalOptions = LayoutOptions.Center;
                headingLabel.TextColor = Color.FromHex("#E75158");
            }
            else
            {
                navigationGrid.BackgroundColor = Color.FromHex("#E75158");
                navigationGrid.HeightRequest = 56;
                headingLabel.TextColor = Color.White;
                headingLabel.HorizontalOptions = LayoutOptions.Start;
                headingLabel.Margin = new Thickness(0, 10, 0, 0);
            }
        }

        async Task LoadPaymentUrl()
        {
            try
            {
                // Setting the source starts loading; each load result is reported to
                // WebviewPayment_OnNavigated.
                webviewPayment.Source = Url;

                // Polling begins only three seconds after the source is set.
                await Task.Delay(3000);

                // Each check is posted rather than awaited, so if the script call takes longer
                // than a second, several checks can be in flight at once.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    Device.BeginInvokeOnMainThread(CheckStatusAsync);
                    return _shouldRepeat;
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(LoadPaymentUrl));
            }
        }

        /// <summary>
        /// async void, so every failure must be caught here; an exception escaping would not reach
        /// the timer.
        /// </summary>
        private async void CheckStatusAsync()
        {
            string result = "";

            try
            {
                // The timer can still post one check after another path has ended the payment.
                if (!_shouldRepeat)
                {
                    return;
                }

                // With no WebView the status can never be read, so the payment is treated as
                // failed: the cart is cleared and a card saved during this payment is deleted.
                if (webviewPayment is null)
                {
                    _shouldRepeat = false;
                    Logger.Warning("WebView is NULL!!!");

                    string msg = string.Format("There has been a problem whilst paying for your order (order number {0}). Please contact the school and ask them to check your order status with the bank.", _orderNumber);
                    await Application.Current.MainPage.DisplayAlert("Payment Status", msg, "OK");
                    LogHelper.LogCartListWillClear(nameof(PaymentContentView) + " - " + nameof(CheckStatusAsync));
                    Global.cartListing.Clear();
                    Global.ProductPage.Content = new CartListingContentView();

                    if (Global.IsSavingNewCard)
                    {
                        await DeleteCard();
                    }
                    return;
                }

                // Example of the expected reply: "id:X-42,tx:T9,status:failed:Error" gives orderId
                // "X-42", order number 42 and transaction "T9" in ExecuteAfter3DSecurityCheck,
                // status "failed" and errorMessage "Error".
                result = await webviewPayment.EvaluateJavaScriptAsync("getstatusfromapp()");
                // A check still waiting for the page when another one ended polling leaves the
                // outcome to that one.
                if (!_shouldRepeat)
                {
                    return;
                }

                // A null or empty reply means the page has no result yet; _shouldRepeat stays true
                // and the next tick asks again.
                if (result is not null && !string.IsNullOrEmpty(result))
                {
                    // The pending new-card data is dropped as soon as the page reports any result.
                    Global.NewCardCVV = "";
                    Global.NewCardModel = null;

                    string[] aResult = result.Split(',');
                    // A reply with fewer than three comma parts or no colon in the third throws
                    // here and ends polling through the catch block.
                    string[] statusStringArray = aResult[2].Split(':');
                    string status = statusStringArray[1].Trim();
                    string errorMessage = "";

                    // The error marker is optional, so a two-part status leaves errorMessage
                    // empty.
                    if (statusStringArray.Length >= 3)
                    {
                        errorMessage = statusStringArray[2].Trim();
                    }

                    // Only this exact string counts as success; any other status falls through to
                    // the failure branches.
                    if (status == "successfull")
                    {
                        _shouldRepeat = false;

                        string[] aOrderId = aResult[0].Split(':');
                        string orderId = aOrderId[1];

                        Logger.Information("Order {@OrderId} confirmed", orderId);
                        // The confirmation view is shown at once while the backend report runs in
                        // the background; if it finally fails, the handler only hides the progress
                        // indicator and logs. No saved card is deleted on success.
                        webviewPayment.IsVisible = false;

                        ExecuteAfter3DSecurityCheck(aResult, true)
                            .SafeFireAndForget((ex) =>
                            {
                                DependencyService.Get<IProgressInterface>().Hide();
                                Logger.Error(ex, "ExecuteAfter3DSecurityCheck failed");
                            });
                        Global.ProductPage.Content = new OrderConfirmationContentView(_tottalProductAmount, _totalProductQuantity, orderId);
                    }
                    else if (errorMessage == "Error" || errorMessage == "undefined")
                    {
                        _shouldRepeat = false;

                        Logger.Warning("Order failed! Result: {Result}", result);
                        webviewPayment.IsVisible = false;

                        string msg = string.Format("There has been a problem whilst paying for your order (order number {0}). Please contact the school and ask them to check your order status with the bank.", _orderNumber);
                        await Application.Current.MainPage.DisplayAlert("Payment Status", msg, "OK");

                        ExecuteAfter3DSecurityCheck(aResult, false)
                            .SafeFireAndForget((ex) =>
                            {
                                DependencyService.Get<IProgressInterface>().Hide();
                                Logger.Error(ex, "ExecuteAfter3DSecurityCheck failed");
                            });

                        LogHelper.LogCartListWillClear(nameof(PaymentContentView) + " - " + nameof(CheckStatusAsync));
                        Global.cartListing.Clear();
                        Global.ProductPage.Content = new CartListingContentView();

                        if (Global.IsSavingNewCard)
                        {
                            await DeleteCard();
                        }
                    }
                    else
                    {
                        _shouldRepeat = false;

                        Logger.Warning("Order failed! Result: {Result}", result);
                        webviewPayment.IsVisible = false;

                        string msg = "You have entered incorrect card details, please try again.";
                        await Application.Current.MainPage.DisplayAlert("Payment Status", msg, "OK");

                        ExecuteAfter3DSecurityCheck(aResult, false)
                            .SafeFireAndForget((ex) =>
                            {
                                DependencyService.Get<IProgressInterface>().Hide();
                                Logger.Error(ex, "ExecuteAfter3DSecurityCheck failed");
                            });
                        Global.ProductPage.Content = new CartListingContentView();

                        if (Global.IsSavingNewCard)
                        {
                            await DeleteCard();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or script failure stops polling for good. When no outcome was handled
                // yet, the parent is told and sent back to the basket, which is kept.
                var isOutcomeHandled = !_shouldRepeat;
                _shouldRepeat = false;
                Logger.Error(ex, "{Method} Failed for {Result}", nameof(CheckStatusAsync), result);
                if (!isOutcomeHandled)
                {
                    string msg = string.Format("There has been a problem whilst paying for your order (order number {0}). Please contact the school and ask them to check your order status with the bank.", _orderNumber);
                    await Application.Current.MainPage.DisplayAlert("Payment Status", msg, "OK");
                    Global.ProductPage.Content = new CartListingContentView();
                }
            }
        }

        /// <summary>
        /// Reports the outcome through PaymentDataAccess.After3DSecurity, retrying on any
        /// exception, including failures to parse info. If every attempt fails, the exception skips
        /// the final Hide and reaches the caller's SafeFireAndForget handler, which hides the
        /// indicator instead.
        /// </summary>
        async Task ExecuteAfter3DSecurityCheck(string[] info, bool isSuccess)
        {
            const int numOfRetries = 5;
            TimeSpan pauseBetweenFailures = TimeSpan.FromSeconds(1);

            // Five retries one second apart give up to six attempts in all.
            var policy = Policy.Handle<Exception>().WaitAndRetryAsync(numOfRetries, i => pauseBetweenFailures);

            DependencyService.Get<IProgressInterface>().Show("Please wait");

            await policy.ExecuteAsync(async () =>
            {
                //first array item is Order ID
                string sOrderId = info[0].Split('-')[1];
                // A non-numeric order number throws here and is retried like a network failure,
                // failing the same way each time.
                int iOrderId = Int32.Parse(sOrderId);

                //second array item is Transaction ID
                string sTransactionId = info[1].Split(':')[1];
                // The return only leaves the retried lambda, so the progress indicator is still
                // hidden below.
                if (sTransactionId == "null")
                {
                    Log.Logger.Information("transactionId is null - Skip ExecuteAfter3DSecurityCheck");
                    return;
                }

                Log.Logger.Information("Will Execute After3DCheck with Order ID: {OrderId} and TransactionId: {TransactionId}", iOrderId, sTransactionId);

                //UPDATE SAGEPAY PARAMS
                _sagePayParameter.OrderID = iOrderId;
                _sagePayParameter.TransactionID = sTransactionId;
                _sagePayParameter.TokenID = _orderTransactionResponse.TokenID; //SET TOKENID VALUE HERE, it is a hack

                // The card is kept for later use only when the payment succeeded and a token
                // exists.
                if (!isSuccess || string.IsNullOrEmpty(_orderTransactionResponse.TokenID))
                {
                    _sagePayParameter.SaveThisCard = false; //CLEAR SAVE CARD PARAM
                }

                PaymentDataAccess paymentDataAccess = new();
                MCSOrderTransactionResponse result = await paymentDataAccess.After3DSecurity(_sagePayParameter);

                // An empty status code or "2000" counts as not done and triggers a retry; any
                // other code ends the loop.
                if (string.IsNullOrEmpty(result.StatusCode))
                {
                    throw new Exception("Status Code is null or empty - Try ExecuteAfter3DSecurityCheck again");
                }

                if (result.StatusCode == "2000")
                {
                    throw new Exception("Status Code 2000 - Try ExecuteAfter3DSecurityCheck again");
                }
            });

            DependencyService.Get<IProgressInterface>().Hide();
        }

        /// <summary>
        /// Deletes the first saved card whose last four digits match Global.IsSavingNewCardNumber,
        /// e.g. a stored "4111111111111111" matches on "1111". The flag is cleared first so the
        /// deletion is attempted once. Numbers shorter than four characters throw, and the
        /// exception is logged.
        /// </summary>
        async Task DeleteCard()
        {
            try
            {
                Global.IsSavingNewCard = false;
                StoreDataAccess storeDataAccess = new StoreDataAccess();
                ObservableCollection<CardDetailsModel> savedCardList = await storeDataAccess.GetSavedCardsListing();
                IEnumerable<CardDetailsModel> cardfilter = savedCardList.Where(c => (c.CardNumber.Substring(c.CardNumber.Length - 4, 4)
                                   == Global.IsSavingNewCardNumber.Substring(Global.IsSavingNewCardNumber.Length - 4, 4)));
                // With no match the method returns and Global.IsSavingNewCardNumber keeps its
                // value.
                if (cardfilter == null || cardfilter.ToList() == null || cardfilter.ToList().Count == 0)
                    return;
                CardDetailsModel model = cardfilter.ToList()[0];
                Global.IsSavingNewCardNumber = "";
                string guid = model.UserCardDetailID.ToString();

                var status = await new StoreDataAccess().DeleteUserCardDetails(guid);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(DeleteCard));
            }
        }

        /// <summary>
        /// Only a full loss of network is handled; it ends the payment (and the polling).
        /// </summary>
        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Once the payment has ended the handler detaches itself.
            if (!_shouldRepeat)
            {
                Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
                return;
            }
            // Only NetworkAccess.None ends the payment; limited or local access leaves polling
            // running.
            NetworkAccess accessType = e.NetworkAccess;

            if (accessType == NetworkAccess.None)
            {
                Logger.Warning("Connectivity_ConnectivityChanged to NetworkAccess.None");
                _shouldRepeat = false;

                // Hides the whole view, WebView included, before the alert.
                StackLayoutMain.IsVisible = false;

                string msg = string.Format("There has been a problem whilst paying for your order (order number {0}). Please contact the school and ask them to check your order status with the bank.", _orderNumber);
                await Application.Current.MainPage.DisplayAlert("Payment Status", msg, "OK");
                LogHelper.LogCartListWillClear(nameof(PaymentContentView) + " - " + nameof(Connectivity_ConnectivityChanged));
                Global.cartListing.Clear();
                Global.ProductPage.Content = new CartListingContentView();
            }
        }
        private async void WebviewPayment_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                // Any navigation result other than Success ends the payment (and the polling) and
                // sends the parent back to the basket, which here is not cleared.
                if (e.Result.ToString() != "Success")
                {
                    _shouldRepeat = false;
                    Logger.Error("WebviewPayment_OnNavigated returned NOT SUCCESS with {Url}", e.Url);
                    StackLayoutMain.IsVisible = false;

                    string msg = string.Format("There has been a problem whilst paying for your order (order number {0}). Please contact the school and ask them to check your order status with the bank.", _orderNumber);
                    await Application.Current.MainPage.DisplayAlert("Payment Status", msg, "OK");
                    Global.ProductPage.Content = new CartListingContentView();
                }
                else
                {
                    // A successful load is only logged; the payment result still comes from
                    // polling.
                    Logger.Information("Navigated to {Url}", e.Url);
                }
            }
            catch (Exception ex)
            {
                // Logs through the static logger, so this entry lacks the payment context added to
                // Logger.
                Log.Error(ex, "WebviewPayment_OnNavigated() failed");
            }
        }
    }
}
