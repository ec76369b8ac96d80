/*
 * Runs checkout either for the basket or for one outstanding order. It parses the amount and
 * quantity, wires the form controls, and loads saved cards, club and dinner transfer sources and
 * the payPointBalance, then preselects a payment option. On confirm, StartOrderProcess drops
 * expired club holds and checks the amount and balance limits. It then turns the checkout lines
 * into order items, fills a card request when neither offline nor balance payment is chosen, and
 * sends the order after a version check and a stock check. The response status code decides which
 * view replaces Global.ProductPage.Content. State is shared through fields set by the subscribed
 * event handlers and through Global, whose CheckoutCartList and cartListing are both edited here.
 */
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.Store;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Store
{
    public partial class CheckOutContentView : ContentView
    {
        private bool _isBusy;
        /// <summary>
        /// Amount to pay, parsed from the constructor text. CheckItemTimers lowers it. It is sent
        /// as OrderTotalAmount and drives the £1 minimum and the default option choice.
        /// </summary>
        private double _totalAmount;
        /// <summary>
        /// Item count passed on to the confirmation and payment views. CheckItemTimers lowers it
        /// together with the amount.
        /// </summary>
        private int _productQuantity;
        /// <summary>The offline order being paid (from Outstanding Payments); null for a basket checkout.</summary>
        private OutstandingPaymentModel IsDirectCheckout;
        /// <summary>
        /// Stays 0 until GetPaypointBalance parses the server value, so after a failed fetch a
        /// positive total is never treated as covered by the balance.
        /// </summary>
        private double payPointBalance;
        /// <summary>
        /// This flag and the next choose the payment method in StartOrderProcess. When both are
        /// false the order goes as Online and a card request is built.
        /// </summary>
        private bool _isPaypointAccountSelected;
        private bool _isOfflinePaymentSelected;
        /// <summary>
        /// When set, StartOrderProcess skips the address validation and sends the order as
        /// ClubTransfer, with an MCSTransferBalance naming this source.
        /// </summary>
        private TransferPaymentModel selectedTransferPaymentModel;
        /// <summary>
        /// True sends the typed card details instead of the selected saved card's TokenID.
        /// </summary>
        private bool isUseNewCard;
        private bool isListViewOpen = true;
        private bool isCardAddFieldShow = true;
        private bool userNewCardIsShow;
        /// <summary>
        /// Copied into SaveThisCard, which then decides whether Global.IsSavingNewCard is raised.
        /// </summary>
        private bool _shouldSaveCard;
        /// <summary>
        /// CVC read by Validation on the saved-card path. Its length must be 4 for card type 2 and
        /// 3 for types 1 and 3.
        /// </summary>
        private string _cvv = "";
        /// <summary>
        /// This field and the next two hold what was picked for a new card. An empty string or 0
        /// means nothing was chosen, which CheckValidation reports.
        /// </summary>
        private string _selectedExpMonthId = "";
        private string _selectedExpYear = "";
        private int _selectedCardTypeId;
        /// <summary>
        /// The card in use. Starts as a new model and is replaced by a saved card from the
        /// collection, or filled from the form for a new card.
        /// </summary>
        private CardDetailsModel _selectedModel = new CardDetailsModel();
        private CardDetailsModel model;
        /// <summary>
        /// Saved cards for the list. GetCardDetails replaces the whole collection rather than
        /// editing it, and SelectDefaultPaymentOptions may pick its first entry.
        /// </summary>
        private ObservableCollection<CardDetailsModel> collection = new ObservableCollection<CardDetailsModel>();
        public ILogger Logger { get; set; } = Log.Logger.ForContext<CheckOutContentView>();

        /// <summary>
        /// Shows or hides the new-card entry area by reading and writing the XAML element directly,
        /// keeping no separate state.
        /// </summary>
        private bool IsAddCardFieldStackViewVisible
        {
            get => addCardFieldStackView.IsVisible;
            set => addCardFieldStackView.IsVisible = value;
        }

        private bool IsAddCardCVCNumberVisible
        {
            get => AddCardCVCNumber.IsVisible;
            set => AddCardCVCNumber.IsVisible = value;
        }

        /// <summary>
        /// Basket checkout: the amount comes as shown in the basket ("£12.00"), the quantity as the item count.
        /// </summary>
        public CheckOutContentView(string totalAmountText, string quantity) : this(totalAmountText, quantity, null)
        {
        }

        /// <summary>
        /// directCheckout set: pays that outstanding (offline) order; amount and quantity as text ("12", "1").
        /// </summary>
        public CheckOutContentView(string totalAmountText, string quantity, OutstandingPaymentModel directCheckout) : this()
        {
            // Stored first because the offline-payment visibility rule below reads it.
            IsDirectCheckout = directCheckout;
            // Strips the pound sign and surrounding spaces, then parses with the current culture,
            // so "£12.50" gives 12.5. Text that is still not numeric throws here and the view is
            // not built.
            _totalAmount = double.Parse(totalAmountText.Replace("£", "").Trim(), NumberStyles.Any, CultureInfo.CurrentCulture);
            // Throws on text that is not a whole number, such as "1.0".
            _productQuantity = int.Parse(quantity);

            btnConfirm.Clicked += BtnConfirm_ClickedAsync;
            btnBack.Clicked += BtnBack_Clicked;
            btnSaveCard.CommandParameter = "0";
            btnSaveCard.Clicked += SaveButtonClicked;
            btnWorldPaySaveCard.CommandParameter = "0";
            btnWorldPaySaveCard.Clicked += SaveButtonClicked;
            btnDropdown.Clicked += DropDownButton_Clicked;
            labelSelectPaymentOptions.Clicked += DropDownButton_Clicked;
            pickerCardType.ItemsSource = new List<string> { "Visa", "American Express", "Mastercard" };
            pickerCardType.SelectedIndexChanged += PickerCardType_SelectedIndexChanged;
            // AbbreviatedMonthNames has 13 entries with an empty last one, so Take(12) keeps only
            // the twelve real months.
            pickerExpMonth.ItemsSource = CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedMonthNames.Take(12).ToList();
            pickerExpMonth.SelectedIndexChanged += PickerExpMonth_SelectedIndexChanged;
            // Offers the current year and the next 14, as text.
            pickerExpYear.ItemsSource = Enumerable.Range(DateTime.Now.Year, 15).Select(y => y.ToString()).ToList();
            pickerExpYear.SelectedIndexChanged += PickerExpYear_SelectedIndexChanged;
            entryAddress.TextChanged += EntryAddress_TextChanged;
            entryCity.TextChanged += City_TextChanged;
            entryPostalCode.TextChanged += EntryPostalCode_TextChanged;

            // Page whose script functions give the browser details a 3-D Secure check needs.
            WebViewColorDepth.Source = new HtmlWebViewSource
            {
                Html = "<html><body><script>function getUserAgent(){return navigator.userAgent;}" +
                       "function getColorDepth(){return String(screen.colorDepth);}" +
                       "function getOrderDate(){return new Date().toISOString();}</script></body></html>"
            };
            // Shows two decimals, so 12.5 appears as "£12.50".
            amountLabel.Text = "£" + _totalAmount.ToString("0.00");

            // These panels follow configuration flags read from Global once, at construction.
            StackLayoutWorldPaySaveCard.IsVisible = Global.ConfigurationData.IsWorldPayEnabled;
            PayPointStatckV.IsVisible = Global.ConfigurationData.QUALEDORPayPointEnabled;
            // Offline payment is offered only when every item allows it, and never to settle an offline order.
            OfflinePaymentStack.IsVisible = IsDirectCheckout == null && Global.CheckoutCartList.Count > 0 &&
                Global.CheckoutCartList.All(i => string.Equals(i.IsOfflinePaymentEnabled, "true", StringComparison.OrdinalIgnoreCase));

            // Started without awaiting, so the constructor returns while cards and balances are
            // still loading. Each fetch logs its own failures.
            Initial();
        }

        /// <summary>
        /// (Re)loads saved cards, club/dinner balances and the PayPoint balance, then picks the default option.
        /// </summary>
        private async Task Initial()
        {
            // The null-conditional lets the load run even where no progress service is registered
            // with DependencyService.
            DependencyService.Get<IProgressInterface>()?.Show("Loading...");
            try
            {
                // Cards load before the balance because the balance step calls
                // SelectDefaultPaymentOptions, which may select collection[0].
                await GetCardDetails();
                await GetPaypointBalance();
                // Rebinds last so the selection mark set during the default choice is drawn.
                AssignCardList();
            }
            finally
            {
                DependencyService.Get<IProgressInterface>()?.Hide();
            }
        }

        /// <summary>
        /// Redraws the saved-card rows so each shows its current selection mark.
        /// </summary>
        private void AssignCardList()
        {
            // Setting null first makes the list rebuild its rows, even though the same collection
            // is assigned again.
            listViewCardListing.ItemsSource = null;
            listViewCardListing.ItemsSource = collection;
        }

        /// <summary>
        /// Drops club/trip lines whose basket hold has run out from the checkout (and the basket),
        /// taking their value off the amount to pay.
        /// </summary>
        private void CheckItemTimers()
        {
            // A line counts as expired when it is a club or trip, its HideClubTimer is 0 and its
            // ExpiryDateTime has passed. ToList lets the loop remove items from the list it
            // filtered.
            var expired = Global.CheckoutCartList.Where(p => p.IsItemOfTypeClubsAndTrips && p.HideClubTimer == 0 && p.ExpiryDateTime < DateTime.Now).ToList();
            foreach (var item in expired)
            {
                Global.CheckoutCartList.Remove(item);
                // The basket line is matched by both Index and ItemId. A checkout line with no
                // basket match is still dropped from checkout and from the totals.
                var inBasket = Global.cartListing.FirstOrDefault(p => p.Index == item.Index && p.ItemId == item.ItemId);
                if (inBasket != null)
                {
                    LogHelper.LogCartListWillRemoveItem(inBasket, "CheckOutContentView - CheckItemTimers");
                    Global.cartListing.Remove(inBasket);
                }
                // Example: price 5.00 with count 2 takes 10.00 off a 25.00 total, leaving 15.00,
                // and takes 2 off the quantity.
                _totalAmount -= item.Price * item.ProductCount;
                _productQuantity -= item.ProductCount;
            }
            // The label is redrawn only when something was removed.
            if (expired.Count > 0)
            {
                amountLabel.Text = "£" + _totalAmount.ToString("0.00");
            }
        }

        /// <summary>
        /// Gives a template factory a way back to this view. root must be set before
        /// LoadDataTemplate runs, or the call throws NullReferenceException.
        /// </summary>
        private sealed class CardListingTemplate
        {
            internal CheckOutContentView root;
            internal object LoadDataTemplate() => root.CreateCardDetailsTemplate();
        }

        /// <summary>
        /// Same pattern as CardListingTemplate, for the club and dinner transfer list.
        /// </summary>
        private sealed class ClubsListTemplate
        {
            internal CheckOutContentView root;
            internal object LoadDataTemplate() => root.LoadClubPaymentTemplate();
        }

        /// <summary>
        /// Checks, builds and sends the order, then routes on the response status. Each early exit
        /// shows an alert and returns. An exception is only logged, and the finally hides the
        /// progress indicator on every path.
        /// </summary>
        private async Task StartOrderProcess()
        {
            try
            {
                // Runs first so the empty-basket, balance and minimum-amount checks below see the
                // totals without expired club holds.
                CheckItemTimers();

                // An outstanding order carries no checkout lines, so an empty list stops only a
                // basket checkout.
                if (Global.CheckoutCartList.Count == 0 && IsDirectCheckout == null)
                {
                    await Application.Current.MainPage.DisplayAlert(" ", "Items removed from cart.", Constant.OK_Message);
                    BtnBack_Clicked(null, null);
                    return;
                }

                // The balance check here covers only an outstanding order. For a basket,
                // SelectDefaultPaymentOptions preselects the balance only when it covers the
                // total.
                if (_isPaypointAccountSelected && IsDirectCheckout != null && _totalAmount > payPointBalance)
                {
                    await Application.Current.MainPage.DisplayAlert(" ", "Insufficient funds", Constant.OK_Message);
                    return;
                }


                // Example: 0.99 stops here and 1.00 goes on. Because expired lines were removed
                // first, dropping them can push a total below this limit.
                if (_totalAmount < 1)
                {
                    DependencyService.Get<IProgressInterface>().Hide();
                    await Application.Current.MainPage.DisplayAlert("Warning", "Your basket total is less than a pound, you cannot proceed to payment unless it is equal or above £1.00", Constant.OK_Message);
                    return;
                }

                // Stays empty for an outstanding order, which the server identifies by OrderID and
                // OrderNumber instead.
                List<Service.MCSOrderItem> orderItems = new List<Service.MCSOrderItem>();
                if (IsDirectCheckout == null)
                {
                    foreach (ProductInCartModel product in Global.CheckoutCartList)
                    {
                        // A line that matches none of the branches below keeps this blank item and
                        // is still added, because orderItem is never null at that point.
                        Service.MCSOrderItem orderItem = new Service.MCSOrderItem();

                        // Products get OrderItemTypeID 3, dining money 2, and clubs and trips 1.
                        // Running clubs must be tested before the general club-and-trip case,
                        // since they are club-and-trip items too.
                        if (product.IsItemOfTypeProduct)
                        {
                            orderItem = new Service.MCSOrderItem
                            {
                                OrderItemTypeID = 3,
                                OrderItemPrice = Convert.ToDecimal(product.Price),
                                OrderItemQuantity = product.ProductCount,
                                ProductID = Convert.ToInt32(product.ItemId),
                                PersonID = Convert.ToInt32(product.StudentId),
                                ProductVariantID = product.ProductVariantID,
                                IsDeposit = product.IsDeposit,
                                PaymentInstalmentID = product.InstalmentID,
                                IsPartPay = product.IsPartPay
                            };
                        }
                        else if (product.IsItemOfTypeDiningMoney)
                        {
                            orderItem = new Service.MCSOrderItem
                            {
                                OrderItemTypeID = 2,
                                OrderItemPrice = Convert.ToDecimal(product.Price),
                                OrderItemQuantity = product.ProductCount,
                                PersonID = Convert.ToInt32(product.StudentId)
                            };
                        }
                        else if (product.IsItemOfTypeClubsAndTrips && product.IsItemOfTypeRunningClub)
                        {
                            // A running-balance club sends its ItemId as RunningBalanceClubID, not
                            // as ProductID, so the later stock check leaves it out.
                            orderItem = new Service.MCSOrderItem
                            {
                                OrderItemTypeID = 1,
                                RunningBalanceClubID = Convert.ToInt32(product.ItemId),
                                PersonID = Convert.ToInt32(product.StudentId),
                                OrderItemPrice = Convert.ToDecimal(product.Price),
                                OrderItemQuantity = product.ProductCount,
                                IsPartPay = product.IsPartPay
                            };
                        }
                        else if (product.IsItemOfTypeClubsAndTrips)
                        {
                            orderItem = new Service.MCSOrderItem
                            {
                                OrderItemTypeID = 1,
                                OrderItemPrice = Convert.ToDecimal(product.Price),
                                OrderItemQuantity = product.ProductCount,
                                PersonID = Convert.ToInt32(product.StudentId),
                                ProductID = Convert.ToInt32(product.ItemId),
                                IsDeposit = product.IsDeposit,
                                PaymentInstalmentID = product.InstalmentID,
                                IsPartPay = product.IsPartPay
                            };
                        }

                        if (orderItem != null)
                        {
                            orderItems.Add(orderItem);
                        }
                    }
                }

                // For an outstanding order, PaymentMethodID stays Offline and the newly chosen
                // method goes in NewPaymentMethodID. A basket order puts the chosen method in
                // PaymentMethodID and None in NewPaymentMethodID. The balance wins over offline,
                // and Online is the fallback.
                Service.MCSOrder order = new Service.MCSOrder
                {
                    OrderID = IsDirectCheckout == null ? 0 : IsDirectCheckout.OrderID,
                    OrderNumber = IsDirectCheckout == null ? "" : IsDirectCheckout.OrderNumber,
                    OrderedBy = Convert.ToInt32(Settings.userID),
                    OrderTotalAmount = Convert.ToDecimal(_totalAmount),
                    OrderStateID = 3,
                    PaymentMethodID = IsDirectCheckout != null ? Service.MCSPaymentMethods.Offline :
                                    _isPaypointAccountSelected ? Service.MCSPaymentMethods.PayPoint :
                                      _isOfflinePaymentSelected ? Service.MCSPaymentMethods.Offline : Service.MCSPaymentMethods.Online,
                    OrderDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    OrderCreatedVia = Service.MCSOrderCreatedVia.MCAS_App,
                    OrderItems = orderItems,
                    NewPaymentMethodID = IsDirectCheckout != null ? 
                       (_isPaypointAccountSelected ? Service.MCSPaymentMethods.PayPoint : _isOfflinePaymentSelected ? Service.MCSPaymentMethods.Offline : Service.MCSPaymentMethods.Online) : 
                       Service.MCSPaymentMethods.None,
                };

                // Left empty when offline or balance payment is chosen, but it is still attached
                // to the order.
                Service.SagePayParameter sagePay = new Service.SagePayParameter();
                try
                {
                    if (!_isOfflinePaymentSelected && !_isPaypointAccountSelected)
                    {
                        // The school stored as JSON in Settings supplies SchoolID, SchoolName and
                        // the origin URL for the request.
                        SchoolInfoModel schoolInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);

                        if (Global.ConfigurationData.IsWorldPayEnabled)
                        {
                            // When a transfer source is chosen, address, city and postcode are not
                            // required.
                            if (selectedTransferPaymentModel == null)
                            {
                                await Task.Delay(200);
                                var message = Validation();
                                if (!string.IsNullOrEmpty(message))
                                {
                                    await Application.Current.MainPage.DisplayAlert(" ", message, Constant.OK_Message);
                                    return;
                                }
                            }
                            // With IsWorldPayEnabled, no card number or CVC is sent from this
                            // view. A saved card travels only as its TokenID, and a new card as an
                            // empty token with UseNewCard set.
                            sagePay.TokenID = isUseNewCard ? "" : _selectedModel.TokenID;
                            sagePay.SchoolID = schoolInfo.SchoolID;
                            sagePay.UserID = Convert.ToInt32(Settings.userID);
                            sagePay.address1 = entryAddress.Text;
                            sagePay.city = entryCity.Text;
                            sagePay.postalCode = entryPostalCode.Text;
                            sagePay.country = "GB";
                            sagePay.UseNewCard = isUseNewCard;
                            sagePay.SaveThisCard = _shouldSaveCard;

                            sagePay.SchoolName = schoolInfo.SchoolName;
                            sagePay.CustomerFirstName = Settings.userFirstName;
                            sagePay.CustomerLastName = Settings.userLastName;
                            sagePay.OrderTotalAmount = Convert.ToDecimal(_totalAmount);
                            sagePay.TransactionID = "";
                            sagePay.OriginURL = Constant.GetMCASBaseUrl(schoolInfo.SchoolID) + "/MCAS";

                            // Adds browser and screen details to the request. A failure here is
                            // caught by the catch below, so with WorldPay the order can go on with
                            // these fields unset.
                            await AddBrowserParams(sagePay);
                        }
                        else
                        {
                            if (isUseNewCard)
                            {
                                // CheckValidation covers the typed card's number, type, expiry,
                                // holder name and CVC before any of it is copied into the request.
                                var strMessage = CheckValidation();
                                if (!string.IsNullOrEmpty(strMessage))
                                {
                                    await Application.Current.MainPage.DisplayAlert(" ", strMessage, Constant.OK_Message);
                                    return;
                                }
                                _selectedModel.ExpiryMonth = _selectedExpMonthId;
                                // Keeps the text after its first two characters, so a four-digit
                                // year becomes its last two digits.
                                _selectedModel.ExpiryYear = Convert.ToInt16(entryExpYear.Text.Substring(2));
                                // Curly apostrophes in the holder name become straight ones.
                                _selectedModel.CardHolderName = entryCardHolderName.Text.Replace("’", "'");
                                _selectedModel.CardType = _selectedCardTypeId;
                                sagePay.cardNumber = entryCardNumber.Text;
                                // Cleared so a token from an earlier saved-card selection is not
                                // sent with the typed card.
                                _selectedModel.TokenID = "";
                            }
                            else
                            {
                                sagePay.cardNumber = _selectedModel.CardNumber;
                            }

                            // The month text directly followed by the year number, with no
                            // separator.
                            sagePay.expiryDate = _selectedModel.ExpiryMonth + _selectedModel.ExpiryYear.ToString();
                            sagePay.cardholderName = _selectedModel.CardHolderName;
                            sagePay.TokenID = _selectedModel.TokenID;
                            sagePay.SchoolID = schoolInfo.SchoolID;
                            sagePay.UserID = Convert.ToInt32(Settings.userID);
                            sagePay.cardType = _selectedModel.CardType;
                            // A new card's CVC comes from entryCVV2 and a saved card's from
                            // entryCVV.
                            sagePay.securityCode = isUseNewCard ? entryCVV2.Text : entryCVV.Text;
                            sagePay.address1 = entryAddress.Text;
                            sagePay.city = entryCity.Text;
                            sagePay.postalCode = entryPostalCode.Text;
                            sagePay.country = "GB";
                            sagePay.UseNewCard = isUseNewCard;
                            sagePay.SaveThisCard = _shouldSaveCard;

                            sagePay.SchoolName = schoolInfo.SchoolName;
                            sagePay.CustomerFirstName = Settings.userFirstName;
                            sagePay.CustomerLastName = Settings.userLastName;
                            sagePay.OrderTotalAmount = Convert.ToDecimal(_totalAmount);
                            sagePay.TransactionID = "";
                            sagePay.OriginURL = Constant.GetMCASBaseUrl(schoolInfo.SchoolID) + "/MCAS";
                             
                            // Here the address validation runs after the request is filled. A
                            // failure still returns before anything is sent.
                            await AddBrowserParams(sagePay);

                            if (selectedTransferPaymentModel == null)
                            {
                                await Task.Delay(200);
                                var message = Validation();
                                if (!string.IsNullOrEmpty(message))
                                {
                                    await Application.Current.MainPage.DisplayAlert(" ", message, Constant.OK_Message);
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger.Error(ex, "Create SagePay Request failed!");
                    // Without WorldPay a failure here leaves the card details unset or skips the
                    // address checks, so the order is not sent.
                    if (!Global.ConfigurationData.IsWorldPayEnabled)
                    {
                        await Application.Current.MainPage.DisplayAlert(" ", Constant.SOMETHING_WENT_WRONG, Constant.OK_Message);
                        return;
                    }
                }

                Service.PaymentProcessObj paymentProcess = new Service.PaymentProcessObj
                {
                    order = order,
                    sagePayParameter = sagePay
                };

                // A transfer source overrides both method fields already set on the order,
                // whichever option flag is on.
                if (selectedTransferPaymentModel != null)
                {
                    paymentProcess.order.PaymentMethodID = Service.MCSPaymentMethods.ClubTransfer;
                    paymentProcess.order.NewPaymentMethodID = Service.MCSPaymentMethods.ClubTransfer; 
                    // A dinner balance is sent as source -1, otherwise the club's ID is the
                    // source. Destination, amount and item ID all go as 0.
                    Service.MCSTransferBalance _mcasTransferData = new Service.MCSTransferBalance
                    {
                        TransferFromStudentID = selectedTransferPaymentModel.StudentID,
                        TransferFromSourceID = selectedTransferPaymentModel.isDinnerBalancePayment ? -1 : selectedTransferPaymentModel.ClubID,

                        TransferToStudentID = 0,
                        TransferToDestinationID = 0,

                        TransferAmount = 0,
                        TransferComment = selectedTransferPaymentModel.isDinnerBalancePayment ? "dinner money" : selectedTransferPaymentModel.ClubName,
                        
                        CurrentUserID = int.Parse(Settings.userID),
                        OrderItemID = 0
                    };

                    paymentProcess.transferData = _mcasTransferData;
                }
                // Shared state always records the current choice. When no card is saved, the
                // stored number is cleared so a value from an earlier attempt does not remain.
                if (sagePay.SaveThisCard)
                {
                    Global.IsSavingNewCard = true;
                    Global.IsSavingNewCardNumber = sagePay.cardNumber;
                }
                else
                {
                    Global.IsSavingNewCard = false;
                    Global.IsSavingNewCardNumber = "";
                }


                // Stops before any payment when the app is below the minimum version, emptying the
                // basket and showing the cart view.
                var parentAppNewVersion = await Global.CheckParentAppMinimumVersion();
                if (!parentAppNewVersion)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "You are not currently using the latest version of the MyChildAtSchool App. Please go to your app store and download the latest version before you can continue to make any online payments", Constant.OK_Message);
                    Global.cartListing.Clear();
                    Global.ProductPage.Content = new CartListingContentView();
                    return;
                }

                // Runs after the request is built so it reads the final order items. A false
                // result empties the whole basket, not just the short items.
                var isItemAvailable = await IsItemInStock(paymentProcess);
                if (!isItemAvailable)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "Items are not available at the moment, and removed from your basket.", Constant.OK_Message);
                    Global.cartListing.Clear();
                    Global.ProductPage.Content = new CartListingContentView();
                    return;
                }

                // Only logs on a mismatch; the order is sent either way.
                ValidateOrder(paymentProcess);
                Service.MCSOrderTransactionResponse response = await new PaymentDataAccess().StartOrderProcess(paymentProcess);

                // The status code picks the next view. "1" leads to the confirmation view in both
                // of its branches, and any unknown code shows the detail as an error and returns
                // to the cart.
                if (response.StatusCode == "WORLDPAY")
                {
                    // The view is placed on the page before its web page is initialised.
                    WorldPayContentView pm = new WorldPayContentView(response, _totalAmount, _productQuantity, response.InternalOrderID ?? response.InternalOrderNumber, false);
                    Global.ProductPage.Content = pm;
                    await pm.InitWebPageAsync();
                }
                else if (response.StatusCode == "-1")
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", response.StatusDetail, Constant.OK_Message);
                }
                else if (response.StatusCode == "2000")
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", response.StatusDetail, Constant.OK_Message);
                }
                else if (response.StatusCode == "0000" || (response.StatusCode == "1" && (_isPaypointAccountSelected || _isOfflinePaymentSelected)))
                {
                    await Application.Current.MainPage.DisplayAlert("Success", response.StatusDetail, Constant.OK_Message);
                    // Uses InternalOrderID, falling back to InternalOrderNumber when it is null.
                    Global.ProductPage.Content = new OrderConfirmationContentView(_totalAmount, _productQuantity, response.InternalOrderID ?? response.InternalOrderNumber);
                }
                else if (response.StatusCode == "2007" || response.StatusCode == "2021")
                {
                    // Both codes go through GetPaymentUrl, which sends paReq for "2007" and cReq
                    // for "2021".
                    string strURL = GetPaymentUrl(response);

                    Global.ProductPage.Content = new PaymentContentView(strURL, _totalAmount, _productQuantity, response.InternalOrderID, paymentProcess.sagePayParameter, response);
                }
                else if (response.StatusCode == "ALREADYPAID")
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", response.StatusDetail, Constant.OK_Message);
                    Helpers.LogHelper.LogCartListWillClear("PaymentContentView - StartOrderProcess");
                    Global.cartListing.Clear();
                    Global.ProductPage.Content = new CartListingContentView();
                }
                else if (response.StatusCode == "1")
                {
                    await Application.Current.MainPage.DisplayAlert("Success", response.StatusDetail, Constant.OK_Message);
                    Global.ProductPage.Content = new OrderConfirmationContentView(_totalAmount, _productQuantity, response.InternalOrderID ?? response.InternalOrderNumber);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error", response.StatusDetail, Constant.OK_Message);
                    Global.ProductPage.Content = new CartListingContentView();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(StartOrderProcess));
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        /// <summary>
        /// Reads the user agent, colour depth and an ISO order time from the hidden page's script
        /// functions, plus the display size, and writes them onto the request, returning the same
        /// object. A failure, such as colour-depth text that short.Parse rejects, throws to
        /// StartOrderProcess's inner catch.
        /// </summary>
        private async Task<Service.SagePayParameter> AddBrowserParams(Service.SagePayParameter sagePayParameter)
        {
            string strBrowserAgent = await WebViewColorDepth.EvaluateJavaScriptAsync("getUserAgent()");
            string strBrowserColorDepth = await WebViewColorDepth.EvaluateJavaScriptAsync("getColorDepth()");
            string strOrderDate = await WebViewColorDepth.EvaluateJavaScriptAsync("getOrderDate()");

            var screenHeight = DeviceDisplay.MainDisplayInfo;

            sagePayParameter.BrowserColorDepth = short.Parse(strBrowserColorDepth);
            // The cast truncates, so a width of 1079.6 is sent as "1079".
            sagePayParameter.BrowserScreenWidth = ((int)screenHeight.Width).ToString();
            sagePayParameter.BrowserScreenHeight = ((int)screenHeight.Height).ToString();
            sagePayParameter.BrowserUserAgent = strBrowserAgent;
            sagePayParameter.OrderTime = strOrderDate;
            return sagePayParameter;
        }

        /// <summary>
        /// Returns false only when the server reports fewer available than ordered, either for a
        /// product or for a product variation matching ProductVariantID. When there are no product
        /// IDs to check, or on any exception, it returns true and the order goes on.
        /// </summary>
        private async Task<bool> IsItemInStock(Service.PaymentProcessObj paymentProcessObj)
        {
            try
            {
                // Items without a positive ProductID, such as dining money and running clubs, are
                // not checked.
                var productVariationIDs = paymentProcessObj.order.OrderItems.Where(i => i.ProductID > 0).Select(i => i.ProductID).ToList();
                if (productVariationIDs.Count == 0)
                    return true;

                string result = await new StoreDataAccess().IsItemInStock(productVariationIDs);

                ProductStockList stocks = Newtonsoft.Json.JsonConvert.DeserializeObject<ProductStockList>(result);

                foreach (var stockItem in stocks.ProductStockItems)
                {
                    var item = paymentProcessObj.order.OrderItems.FirstOrDefault(i => i.ProductID == stockItem.ProductID);
                    // Example: 3 ordered against 2 available fails the check.
                    if (item != null && item.OrderItemQuantity > stockItem.AvailableQuantity)
                    {
                        var loggingWithOrder = Log.Logger.ForContext("Order", paymentProcessObj.order, destructureObjects: false);
                        loggingWithOrder.Information("Item below is not available at the moment, and removed from your basket");
                        return false;
                    }
                }

                foreach (var stockItem in stocks.ProductVariationStockItems)
                {
                    var item = paymentProcessObj.order.OrderItems.FirstOrDefault(i => i.ProductID == stockItem.ProductID);
                    // Variation stock counts only when the item's ProductVariantID matches the
                    // reported variation.
                    if (item != null && item.ProductVariantID == stockItem.ProductVariationID && item.OrderItemQuantity > stockItem.AvailableQuantity)
                    {
                        var loggingWithOrder = Log.Logger.ForContext("Order", paymentProcessObj.order, destructureObjects: false);
                        loggingWithOrder.Information("Item below is not available at the moment, and removed from your basket");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "IsItemInStock Failed!");
                return true;
            }
        }

        /// <summary>
        /// Logs a warning when the order total differs from the sum of price × quantity over its
        /// items, and never changes or blocks the order. Example: items 2 × 5.00 and 1 × 2.00 sum
        /// to 12.00, so a 12.00 total logs nothing.
        /// </summary>
        private void ValidateOrder(Service.PaymentProcessObj paymentProcessObj)
        {
            try
            {
                // An outstanding order carries an OrderNumber and no items, so it is skipped.
                if (!string.IsNullOrEmpty(paymentProcessObj.order.OrderNumber))
                    return;

                var orderAmount = paymentProcessObj.order.OrderTotalAmount;
                var sumOrderItems = 0m;

                foreach (var item in paymentProcessObj.order.OrderItems)
                {
                    sumOrderItems += item.OrderItemPrice * item.OrderItemQuantity;
                }

                if (orderAmount != sumOrderItems)
                {
                    Logger.Warning("Order total amount {OrderTotalAmount} doesn't match with {OrderTotalAmountCheck} - Check Order: {@Order}",
                        orderAmount, sumOrderItems, paymentProcessObj.order);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(ValidateOrder));
            }
        }

        /// <summary>
        /// Builds the payment page URL. An access key holding school, user and amount is serialised
        /// to JSON, Base64-encoded and escaped, then joined with the ACS URL, the transaction ID
        /// and the internal order ID. The challenge value is Base64-encoded as well.
        /// </summary>
        private string GetPaymentUrl(Service.MCSOrderTransactionResponse response)
        {
            SchoolInfoModel schoolInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);

            Service.AccessKey accessKey = new Service.AccessKey();
            accessKey.Password = string.Empty;
            accessKey.SchoolID = schoolInfo.SchoolID;
            accessKey.OrderTotalAmount = Convert.ToDecimal(_totalAmount);
            accessKey.Username = schoolInfo.UserName;
            accessKey.UserID = Settings.userID;

            var str = Newtonsoft.Json.JsonConvert.SerializeObject(accessKey);
            var strEncode = Encode(str);

            string strURL = Constant.GetMCASBaseUrl(schoolInfo.SchoolID) + "/MCAS/";
            // A missing AcsUrl becomes an empty value. TransactionId and InternalOrderID are
            // appended without escaping.
            strURL = strURL + "MCSAppPayment.aspx?" + "AccessKey=" + Uri.EscapeDataString(strEncode) + "&acsUrl=" + Uri.EscapeDataString(response.AcsUrl ?? "") + "&ID=" + response.TransactionId + "&internalOrderID=" + response.InternalOrderID;

            if (response.StatusCode == "2007")
            {
                strURL = strURL + "&paReq=" + Uri.EscapeDataString(Encode(response.PaReq));
            }
            else
            {
                strURL = strURL + "&cReq=" + Uri.EscapeDataString(Encode(response.cReq));
            }
            return strURL;
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes, so "ab" becomes "YWI=". A null input throws from GetBytes.
        /// </summary>
        public string Encode(string str)
        {
            byte[] encbuff = System.Text.Encoding.UTF8.GetBytes(str);
            return Convert.ToBase64String(encbuff);
        }

        /// <summary>
        /// Returns the first failing check's message, or an empty string when all pass. With
        /// IsWorldPayEnabled only address, city and postcode are required. Otherwise a selected
        /// card and a CVC of the right length are checked first, then the same address checks. CVC
        /// length is not checked for card types outside 1 to 3.
        /// </summary>
        private string Validation()
        {
            string message = "";
            if (Global.ConfigurationData.IsWorldPayEnabled)
            {
                if (string.IsNullOrEmpty(message))
                {
                    if (string.IsNullOrEmpty(entryAddress.Text) || string.IsNullOrWhiteSpace(entryAddress.Text))
                    {
                        message = "Please enter address";
                    }
                    else if (string.IsNullOrEmpty(entryCity.Text) || string.IsNullOrWhiteSpace(entryCity.Text))
                    {
                        message = "Please enter city name";
                    }
                    else if (string.IsNullOrEmpty(entryPostalCode.Text))
                    {
                        // The postcode is checked only for being empty, so whitespace passes,
                        // unlike address and city.
                        message = "Please enter postal code";
                    }
                }
                return message;
            }

            if (_selectedModel.CardType == 0)
            {
                message = "Please select card";
            }

            else if (string.IsNullOrEmpty(_cvv))
            {
                message = "Please enter CVC/CVC2";
            }

            else
            {
                switch (_selectedModel.CardType)
                {
                    case 1:
                        if (_cvv.Length != 3)
                        {
                            message = "Please enter valid CVC/CVC2";
                        }
                        break;


                    case 2:
                        if (_cvv.Length != 4)
                        {
                            message = "Please enter valid CVC/CVC2";
                        }
                        break;


                    case 3:
                        if (_cvv.Length != 3)
                        {
                            message = "Please enter valid CVC/CVC2";
                        }
                        break;

                    default:
                        break;
                }

                if (string.IsNullOrEmpty(message))
                {
                    if (string.IsNullOrEmpty(entryAddress.Text) || string.IsNullOrWhiteSpace(entryAddress.Text))
                    {
                        message = "Please enter address";
                    }
                    else if (string.IsNullOrEmpty(entryCity.Text) || string.IsNullOrWhiteSpace(entryCity.Text))
                    {
                        message = "Please enter city name";
                    }
                    else if (string.IsNullOrEmpty(entryPostalCode.Text))
                    {
                        message = "Please enter postal code";
                    }
                }
            }

            return message;
        }

        /// <summary>
        /// Checks a typed new card and returns the first message or an empty string. It returns
        /// empty at once when IsWorldPayEnabled, since that path sends no card fields from this
        /// view.
        /// </summary>
        private string CheckValidation()
        {
            if (Global.ConfigurationData.IsWorldPayEnabled)
            {
                return "";
            }

            string message = "";
            // Year and month are taken from the device clock.
            int currentYear = Convert.ToInt16(DateTime.Now.ToString("yyyy"));
            int selectedYear = 0;
            if (!string.IsNullOrEmpty(_selectedExpYear))
            {
                selectedYear = Convert.ToInt16(_selectedExpYear);
            }

            if (string.IsNullOrEmpty(entryCardNumber.Text))
            {
                message = "Please enter card number";
            }
            else
            {
                if (_selectedCardTypeId != 0)
                {
                    // Type 1 needs a leading "4" and 13 or 16 characters, type 2 a leading "3" and
                    // 15, type 3 a leading "5" and 16. The length switch runs after the prefix
                    // switch and gives the same message.
                    var sub = entryCardNumber.Text.Substring(0, 1);

                    switch (_selectedCardTypeId)
                    {
                        case 1:
                            if (sub != "4")
                            {
                                message = "Invalid card number";
                            }
                            break;

                        case 2:
                            if (sub != "3")
                            {
                                message = "Invalid card number";
                            }
                            break;

                        case 3:
                            if (sub != "5")
                            {
                                message = "Invalid card number";
                            }
                            break;

                        default:
                            break;
                    }

                    switch (_selectedCardTypeId)
                    {
                        case 1:
                            if (entryCardNumber.Text.Length != 13 && entryCardNumber.Text.Length != 16)
                            {
                                message = "Invalid card number";
                            }
                            break;

                        case 2:
                            if (entryCardNumber.Text.Length != 15)
                            {
                                message = "Invalid card number";
                            }
                            break;

                        case 3:
                            if (entryCardNumber.Text.Length != 16)
                            {
                                message = "Invalid card number";
                            }
                            break;

                        default:
                            break;
                    }
                }
                // With no card type chosen, this message replaces any other message from the
                // number checks.
                if (_selectedCardTypeId == 0)
                {
                    message = "Please select the card type";
                }
            }


            if (string.IsNullOrEmpty(message))
            {
                // In the current year, expiry passes only if the selected month is not earlier
                // than the current month: month 3 fails once the clock reaches month 4, while any
                // later year passes.
                if (_selectedExpMonthId == "")
                {
                    message = "Please select the exp month";
                }
                else if (string.IsNullOrEmpty(_selectedExpYear))
                {
                    message = "Please select the exp year";
                }
                else if (selectedYear < currentYear)
                {
                    message = "Selected expire date should be greater than current date";
                }
                else if (selectedYear == currentYear && Convert.ToUInt16(_selectedExpMonthId) < Convert.ToInt16(DateTime.Now.ToString("MM")))
                {
                    message = "Selected expire date should be greater than current date";
                }

                else if (string.IsNullOrEmpty(entryCardHolderName.Text) || string.IsNullOrWhiteSpace(entryCardHolderName.Text))
                {
                    message = "Please enter Card Holder Name.";
                }

                else if (string.IsNullOrEmpty(entryCVV2.Text))
                {
                    message = "Please enter CVC/CVC2";
                }
                else if (_selectedCardTypeId != 0)
                {
                    switch (_selectedCardTypeId)
                    {
                        case 1:
                            if (entryCVV2.Text.Length != 3)
                            {
                                message = "Please enter valid CVC/CVC2";
                            }
                            break;

                        case 2:
                            if (entryCVV2.Text.Length != 4)
                            {
                                message = "Please enter valid CVC/CVC2";
                            }
                            break;

                        case 3:
                            if (entryCVV2.Text.Length != 3)
                            {
                                message = "Please enter valid CVC/CVC2";
                            }
                            break;

                        default:
                            break;
                    }
                }
            }

            return message;
        }

        /// <summary>
        /// Preselects the balance when it covers the total, for example 12.00 against a 15.00
        /// balance. Otherwise it selects and marks the first saved card, or falls back to new-card
        /// entry when there are none. Outside the balance case the balance button is disabled.
        /// Errors are only logged.
        /// </summary>
        private void SelectDefaultPaymentOptions()
        {
            try
            {
                if (_totalAmount <= payPointBalance)
                {
                    _isPaypointAccountSelected = true;
                    PaymentOptionsHandle("3", lblPaypointBalance.Text);
                }
                else if (collection.Count > 0)
                {
                    btnPaypointTransaction.IsEnabled = false;
                    _selectedModel = collection[0];
                    _selectedModel.RadioButtonImage = "filledRradio.png";

                    PaymentOptionsHandle("1", _selectedModel.CardNumber);
                }
                else
                {
                    btnPaypointTransaction.IsEnabled = false;
                    PaymentOptionsHandle("2", "New Card Details");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(SelectDefaultPaymentOptions));
            }
        }

        /// <summary>
        /// The default choice is made only after the balance parses, so a failed fetch leaves no
        /// option preselected.
        /// </summary>
        private async Task GetPaypointBalance()
        {
            try
            {
                PaypointDataAccess paypointDataAccess = new PaypointDataAccess();
                string latestPaypointBalance = await paypointDataAccess.GetUserPaypointBalance();
                payPointBalance = Convert.ToDouble(latestPaypointBalance);
                // Formatted as currency in the current culture.
                lblPaypointBalance.Text = "Use PayPoint Balance (" + payPointBalance.ToString("C") + ")";

                SelectDefaultPaymentOptions();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(GetPaypointBalance));
            }
        }

        /// <summary>
        /// Loads saved cards into a new collection, then the club and dinner transfer sources. A
        /// failure is logged and leaves whatever was already set.
        /// </summary>
        private async Task GetCardDetails()
        {
            try
            {
                StoreDataAccess dataAccess = new StoreDataAccess();
                collection = await dataAccess.GetSavedCardsListing();
                // When Global.NewCardCVV is non-empty, Global.NewCardModel is appended to the list
                // and becomes the selected card.
                if (!string.IsNullOrEmpty(Global.NewCardCVV))
                {
                    _selectedModel = Global.NewCardModel;
                    collection.Add(Global.NewCardModel);
                }
                listViewCardListing.ItemsSource = collection;

                var clubTransferItemSource = await GetClubTransferBalances();
                // The club list keeps its previous source when no balances come back.
                if (clubTransferItemSource != null)
                {
                    ClubsList.ItemsSource = clubTransferItemSource;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(GetCardDetails));
            }
        }
    }
}
