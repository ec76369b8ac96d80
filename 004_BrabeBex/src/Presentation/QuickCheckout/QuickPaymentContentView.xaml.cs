/*
 * Runs a card payment inside a WebView and turns the page's answer into the next step of the quick
 * checkout. The constructor subscribes to connectivity changes and loads the payment URL. About
 * three seconds later, a one-second timer starts asking the page for its status through the
 * getstatusfromapp() script. The shared _shouldRepeat flag is the single stop signal: the first of
 * the status check, a failed navigation, a lost network or an exception to clear it decides the
 * outcome, and the others then stand down. Each outcome calls the after-3-D-Secure service in the
 * background, and each failing outcome may also remove a card that was being saved.
 */
using AsyncAwaitBestPractices;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.Store;
using BrabeBex.Presentation.Store;
using BrabeBex.Service;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ILogger = Serilog.ILogger;

namespace BrabeBex.Presentation.QuickCheckout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickPaymentContentView : ContentView
    {
        #region Properties

        /// <summary>
        /// The quantity and the amount are only passed on to the confirmation view on success. The
        /// order number appears in every problem message shown to the user.
        /// </summary>
        public int _totalProductQuantity;
        private readonly string _orderNumber;
        /// <summary>
        /// The SagePay parameter is modified in place by ExecuteAfter3DSecurityCheck before it is
        /// sent. The transaction response supplies only the TokenID.
        /// </summary>
        private readonly SagePayParameter _sagePayParameter;
        private readonly MCSOrderTransactionResponse _orderTransactionResponse;
        public double _tottalProductAmount;
        public ILogger Logger { get; set; }
        #endregion


        #region Variables

        private string Url = "";

        /// <summary>
        /// This flag is true while the payment is open. The timer callback returns it, so clearing
        /// it stops the timer at its next tick. It also tells overlapping checks and event handlers
        /// that an outcome has already been handled.
        /// </summary>
        private bool _shouldRepeat = true;

        #endregion

        public QuickPaymentContentView(string url, double productTotalAmount, int totalProductQuantity, string orderNumber,
            SagePayParameter sagePayParameter, MCSOrderTransactionResponse orderTransactionResponse)
        {
            InitializeComponent();
            // This static event stays subscribed until a change arrives after the flow has ended.
            // At that point the handler removes itself.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            Logger = Serilog.Log.Logger.ForContext("Event", "payment")
                .ForContext<PaymentContentView>();
            Logger.Information("{@ContentPage} created with url: {url}, productTotalAmount: {productTotalAmount}, totalProductQuantity: {totalProductQuantity}",
                "PaymentContentView", url, productTotalAmount, totalProductQuantity);

            _totalProductQuantity = totalProductQuantity;
            _orderNumber = orderNumber;
            _sagePayParameter = sagePayParameter;
            _orderTransactionResponse = orderTransactionResponse;
            _tottalProductAmount = productTotalAmount;
            Url = url;
            SetOSLevelProperties();
            // LoadPaymentUrl is not awaited. Its exceptions are caught and logged inside it, and
            // the constructor returns before polling starts.
            LoadPaymentUrl();
        }

        #region Methods

        private void SetOSLevelProperties()
        {
            if (Device.RuntimePlatform == Device.iOS)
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

        private async Task LoadPaymentUrl()
        {
            try
            {
                webviewPayment.Source = Url;
                // Polling begins only three seconds after the source is set, so the first script
                // calls are made to a page that has had time to load.
                await Task.Delay(3000);
                // Each tick posts CheckStatusAsync to the main thread and does not wait for it. A
                // check that is slow to get the script result can therefore overlap the next one,
                // which is why the flag is checked again after the await.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    Device.BeginInvokeOnMainThread(CheckStatusAsync);
                    return _shouldRepeat;
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", "LoadPaymentUrl");
            }
        }

        private async void CheckStatusAsync()
        {
            string result = "";
            try
            {
                if (!_shouldRepeat)
                {
                    return;
                }

                // Without the WebView, the status can never be read. The flow is therefore treated
                // as failed: polling stops, the user is warned, the cart is cleared and the
                // quick-checkout pages close.
                if (webviewPayment == null)
                {
                    _shouldRepeat = false;
                    Logger.Warning("WebView is NULL!!!");

                    var message =
                        "There has been a problem whilst paying for your order (order number " + _orderNumber +
                        "). Please contact the school and ask them to check your order status with the bank.";
                    await Application.Current.MainPage.DisplayAlert("Payment Status", message, "OK");


                    LogHelper.LogCartListWillClear("PaymentContentView - CheckStatusAsync");
                    Global.cartListing.Clear();
                    Global.ProductPage.Content = new CartListingContentView();
                    await CloseQuickCheckoutAsync();
                    if (Global.IsSavingNewCard)
                    {
                        await DeleteCard();
                    }

                    return;
                }

                // An empty result means the page has no status yet. The flag stays set, so the
                // next tick asks again.
                result = await webviewPayment.EvaluateJavaScriptAsync("getstatusfromapp()");
                // A check still waiting for the page when another one ended polling leaves the
                // outcome to that one.
                if (!_shouldRepeat)
                {
                    return;
                }

                if (result != null && !string.IsNullOrEmpty(result))
                {
                    Global.NewCardCVV = "";
                    Global.NewCardModel = null;
                    // The result is split on commas, and the third part is split on colons: its
                    // second piece is the status and an optional third piece is the detail. For
                    // example, "a:1,b:2,c:failed:Error" gives status "failed" with detail "Error",
                    // which takes the error branch. A result with too few parts throws an index
                    // error and ends in the catch block.
                    var res = result.Split(',');
                    var resStatus = res[2].Split(':');
                    var resStatus_Value = resStatus[1].Trim();
                    var transactionStatusDetail = "";
                    if (resStatus.Length >= 3)
                    {
                        transactionStatusDetail = resStatus[2].Trim();
                    }

                    // The status must match this exact literal to count as success. Every other
                    // status goes to one of the two failure branches.
                    if (resStatus_Value == "successfull")
                    {
                        // The flag is cleared before any await, so checks already waiting on the
                        // script return without acting again.
                        _shouldRepeat = false;
                        var orderID = res[0].Split(':');
                        var orderIdFinal = orderID[1];
                        
                        Logger.Information("Order {@OrderId} confirmed", orderIdFinal);

                        webviewPayment.IsVisible = false;

                        // The after-3-D-Secure call runs alongside the confirmation push and is
                        // not awaited. If it fails after all retries, this handler hides the
                        // progress dialog, because the method's own Hide call is then skipped.
                        ExecuteAfter3DSecurityCheck(res, true).SafeFireAndForget(ex =>
                        {
                            DependencyService.Get<IProgressInterface>().Hide();
                            Logger.Error(ex, "ExecuteAfter3DSecurityCheck failed");
                        });
                        

                        // The confirmation view's constructor clears the cart and the badge
                        // itself, so this branch does not clear them here.
                        var resContent = new QuickOrderConfirmationPage();
                        resContent.Content = new QuickOrderConfirmationContentView(_tottalProductAmount,
                            _totalProductQuantity, orderIdFinal);
                        await Navigation.PushModalAsync(resContent);
                    }
                    else if (transactionStatusDetail == "Error" || transactionStatusDetail=="undefined")
                    {
                        _shouldRepeat = false;

                        Logger.Warning("Order failed! Result: {Result}", result);

                        webviewPayment.IsVisible = false;
                        var message =
                            "There has been a problem whilst paying for your order (order number " + _orderNumber +
                            "). Please contact the school and ask them to check your order status with the bank.";
                        await Application.Current.MainPage.DisplayAlert("Payment Status", message, "OK");

                        ExecuteAfter3DSecurityCheck(res, false).SafeFireAndForget(ex =>
                        {
                            DependencyService.Get<IProgressInterface>().Hide();
                            Logger.Error(ex, "ExecuteAfter3DSecurityCheck failed");
                        });

                        LogHelper.LogCartListWillClear("PaymentContentView - CheckStatusAsync");
                        Global.cartListing.Clear();
                        Global.ProductPage.Content = new CartListingContentView();
                        await CloseQuickCheckoutAsync();
                        if (Global.IsSavingNewCard)
                        {
                            await DeleteCard(); 
                        }
                    }
                    else
                    {   
                        // Any other non-success status is shown as wrong card details. The basket
                        // is kept so the user can try again from the cart.
                        _shouldRepeat = false;

                        Logger.Warning("Order failed! Result: {Result}", result);

                        webviewPayment.IsVisible = false;
                        var message = "You have entered incorrect card details, please try again.";
                        await Application.Current.MainPage.DisplayAlert("Payment Status", message, "OK");

                        ExecuteAfter3DSecurityCheck(res, false).SafeFireAndForget(ex =>
                        {
                            DependencyService.Get<IProgressInterface>().Hide();
                            Logger.Error(ex, "ExecuteAfter3DSecurityCheck failed");
                        });

                        Global.ProductPage.Content = new CartListingContentView();
                        await CloseQuickCheckoutAsync();
                        if (Global.IsSavingNewCard)
                        {
                            await DeleteCard();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A parsing or script failure also stops polling, so a bad result is not retried
                // every second. When no outcome was handled yet, the parent is told and the
                // quick-checkout pages close, leaving the basket as it is.
                var isOutcomeHandled = !_shouldRepeat;
                _shouldRepeat = false;

                Logger.Error(ex, "{Method} Failed for {Result}", "CheckStatusAsync", result);
                if (!isOutcomeHandled)
                {
                    var message = "There has been a problem whilst paying for your order (order number " + _orderNumber +
                                  "). Please contact the school and ask them to check your order status with the bank.";
                    await Application.Current.MainPage.DisplayAlert("Payment Status", message, "OK");
                    Global.ProductPage.Content = new CartListingContentView();
                    await CloseQuickCheckoutAsync();
                }
            }
        }


        /// <summary>
        /// Closes the quick-checkout pages (this payment page and the checkout under it), as the flow is left
        /// after a payment.
        /// </summary>
        private async Task CloseQuickCheckoutAsync()
        {
            // The main page's navigation: this view's own one ends with its page.
            var navigation = Application.Current.MainPage.Navigation;
            // Only this payment page and the checkout page are popped, without animation. Popping
            // stops at the first other page, or when the modal stack is empty.
            while (navigation.ModalStack.LastOrDefault() is QuickPaymentPage || navigation.ModalStack.LastOrDefault() is QuickCheckoutPage)
            {
                await navigation.PopModalAsync(false);
            }
        }

        private async Task ExecuteAfter3DSecurityCheck(string[] info, bool isSuccess)
        {
            int retryTimes = 5;
            TimeSpan pauseBetweenFailures = TimeSpan.FromSeconds(1);
            // The policy retries any exception five times with one second between attempts, so the
            // block runs at most six times. Parsing errors are retried as well.
            AsyncRetryPolicy retryPolicy = Policy.Handle<Exception>().WaitAndRetryAsync(retryTimes, i => pauseBetweenFailures);

            
            DependencyService.Get<IProgressInterface>().Show("Please wait");
            await retryPolicy.ExecuteAsync(async () =>
            {
                // The order id is the text after the first hyphen of the first result part, parsed
                // as an int. For example, "id:12-345" gives 345, and "id:12-34-5" gives 34. Text
                // that is not numeric throws and is retried.
                var orderIdResponse = info[0].Split('-');
                var orderIdData = orderIdResponse[1];
                var orderId = int.Parse(orderIdData);
                var transactionIDStatus = info[1].Split(':');
                var transactionID = transactionIDStatus[1].ToString();

                // The literal text "null" as transaction id skips the server call. This return
                // counts as success, so there is no retry and the progress dialog is hidden.
                if (transactionID == "null")
                {
                    Serilog.Log.Logger.Information("transactionId is null - Skip ExecuteAfter3DSecurityCheck");
                    return;
                }

                Serilog.Log.Logger.Information("Will Execute After3DCheck with Order ID: {OrderId} and TransactionId: {TransactionId}", orderId, transactionID);

                _sagePayParameter.OrderID = orderId;
                _sagePayParameter.TransactionID = transactionID;
                _sagePayParameter.TokenID = _orderTransactionResponse.TokenID;
                // A card is only saved on a successful payment that has a token. Otherwise the
                // request is changed to not save it.
                if (!isSuccess || string.IsNullOrEmpty(_orderTransactionResponse.TokenID))
                {
                    _sagePayParameter.SaveThisCard = false;
                }

                var paymentResult = await new PaymentDataAccess().After3DSecurity(_sagePayParameter);
                // An empty status code and the code "2000" are both turned into exceptions, so the
                // policy sends the request again.
                if (string.IsNullOrEmpty(paymentResult.StatusCode))
                {
                    throw new Exception("Status Code is null or empty - Try ExecuteAfter3DSecurityCheck again");
                }

                if (paymentResult.StatusCode == "2000")
                {
                    throw new Exception("Status Code 2000 - Try ExecuteAfter3DSecurityCheck again");
                }
            });
            DependencyService.Get<IProgressInterface>().Hide();
        }

        private async Task DeleteCard()
        {
            try
            {
                // The flag is cleared first, so a later failure path does not try to delete the
                // card again, even if the lookup below throws.
                Global.IsSavingNewCard = false;
                StoreDataAccess storeDataAccess = new StoreDataAccess();
                var savedCards = await storeDataAccess.GetSavedCardsListing();
                // Saved cards are matched to the new card by their last four digits, and the first
                // match is deleted. A card number shorter than four characters throws, and the
                // error is logged in the catch block.
                var getCards = savedCards.Where(c => c.CardNumber.Substring(c.CardNumber.Length - 4, 4) ==
                                                     Global.IsSavingNewCardNumber.Substring(
                                                         Global.IsSavingNewCardNumber.Length - 4, 4));

                // When no saved card matches, the method returns, and IsSavingNewCardNumber keeps
                // its value.
                if (getCards == null || getCards.ToList() == null || getCards.ToList().Count == 0)
                {
                    return;
                }

                var newCard = getCards.ToList()[0];
                Global.IsSavingNewCardNumber = "";

                var userCardDetailsID = newCard.UserCardDetailID.ToString();
                var shouldDeleteCard = await new StoreDataAccess().DeleteUserCardDetails(userCardDetailsID);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", "DeleteCard");
            }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Losing the network during payment ends the flow (and the polling) and clears the cart.
        /// </summary>
        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Once the payment has ended the handler detaches itself.
            if (!_shouldRepeat)
            {
                Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
                return;
            }
            // Only a change to NetworkAccess.None ends the payment. Every other network state is
            // ignored while polling goes on.
            switch (e.NetworkAccess)
            {
                case NetworkAccess.None:
                    Logger.Warning("Connectivity_ConnectivityChanged to NetworkAccess.None");
                    _shouldRepeat = false;

                    // The main layout is hidden before the alert, so the payment page can no
                    // longer be used while the message is shown.
                    StackLayoutMain.IsVisible = false;
                    var message =
                        "There has been a problem whilst paying for your order (order number " + _orderNumber +
                        "). Please contact the school and ask them to check your order status with the bank.";
                    await Application.Current.MainPage.DisplayAlert("Payment Status", message, "OK");
                    LogHelper.LogCartListWillClear("PaymentContentView - Connectivity_ConnectivityChanged");
                    Global.cartListing.Clear();
                    Global.ProductPage.Content = new CartListingContentView();
                    await CloseQuickCheckoutAsync();
                    break;
            }
        }

        private async void WebviewPayment_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                // A page that fails to load ends the payment (and the polling) and sends the user
                // back to the cart, and the cart is kept.
                if (e.Result != WebNavigationResult.Success)
                {
                    _shouldRepeat = false;
                    Logger.Error("WebviewPayment_OnNavigated returned NOT SUCCESS with {Url}", e.Url);
                    StackLayoutMain.IsVisible = false;
                    var message = "There has been a problem whilst paying for your order (order number " + _orderNumber +
                                  "). Please contact the school and ask them to check your order status with the bank.";

                    await Application.Current.MainPage.DisplayAlert("Payment Status", message, "OK");
                    Global.ProductPage.Content = new CartListingContentView();
                    await CloseQuickCheckoutAsync();
                }
                else
                {
                    // A successful navigation is only logged. The payment outcome is still read by
                    // the polling timer.
                    Logger.Information("Navigated to {Url}", e.Url);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "WebviewPayment_OnNavigated() failed");
            }
        }

        #endregion
    }
}
