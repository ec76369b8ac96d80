/*
 * Runs a single-item top-up payment from a view that collects a payment choice, card details and a
 * billing address. The host calls SetRunningBalanceClub for a club top-up and calls Initial before
 * use. Initial fills the payment picker in a fixed order: saved cards, then New Card, then an
 * optional PayPoint entry. The index-based properties SelectedCard, IsNewCard and IsPayPoint
 * depend on that order. Confirm validates the input, builds a one-item order plus a
 * card-and-browser parameter object, sends it, and routes on the response status to a WorldPay
 * view, a browser payment view, the confirmation page or an error alert. The _isBusy flag keeps
 * only one order in flight at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.Store;
using BrabeBex.Service;
using Newtonsoft.Json;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.QuickCheckout
{
    /// <summary>
    /// Pays a single top-up (dinner money, or a running-balance club) straight away, outside the basket:
    /// shown as the content of a modal QuickCheckoutPage. Card 3-D Secure and WorldPay continue in a
    /// modal QuickPaymentPage; a paid order ends on QuickOrderConfirmationPage.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickCheckoutContentView : ContentView
    {
        /// <summary>
        /// This is the picker text for the new-card choice. IsNewCard compares the selected item
        /// with it, so Initial must add exactly this string.
        /// </summary>
        private const string NewCardOption = "New Card";
        private readonly double _amount;
        private readonly int _quantity;
        private readonly bool _isDinner;
        private OutstandingBalanceModel _runningBalanceClub;
        /// <summary>
        /// Starts empty so the index properties work before Initial runs. Initial then replaces it
        /// with the saved cards, whose list indices match their picker positions.
        /// </summary>
        private List<CardDetailsModel> _cards = new List<CardDetailsModel>();
        /// <summary>
        /// Stays 0 when PayPoint is disabled or when its balance text fails to parse.
        /// </summary>
        private double _payPointBalance;
        /// <summary>
        /// Set for the whole of a confirm, so repeated taps return at once.
        /// </summary>
        private bool _isBusy;
        private readonly ILogger _logger = Log.Logger.ForContext<QuickCheckoutContentView>();

        /// <summary>
        /// amount/quantity as text ("17.50", "1"); currentBalance is the balance being topped up;
        /// isDinner: dinner money for the selected pupil, otherwise the club given by SetRunningBalanceClub.
        /// </summary>
        public QuickCheckoutContentView(string amount, string quantity, decimal currentBalance, bool isDinner, bool shouldApplyMinDeposit)
        {
            InitializeComponent();
            // Strips a pound sign and surrounding spaces, then parses using the device culture.
            // For example, " £17.50" gives 17.5. int.Parse on the quantity throws if the text is
            // not a whole number.
            _amount = double.Parse(amount.Replace("£", "").Trim(), NumberStyles.Any, CultureInfo.CurrentCulture);
            _quantity = int.Parse(quantity);
            _isDinner = isDinner;

            lblAmount.Text = "£" + _amount.ToString("0.00");
            lblCurrentBalance.Text = "Current balance: " + currentBalance.ToString("C");
            lblMinimumDeposit.IsVisible = shouldApplyMinDeposit;
            // The minimum-deposit notice reuses _amount, so the minimum it shows is the same
            // amount being paid.
            lblMinimumDeposit.Text = "A minimum top-up of " + _amount.ToString("C") + " applies.";
            headingLabel.Text = isDinner ? "Dinner Money Top Up" : "Top Up";
            // Months come out as "01" to "12". Years run from the current year through the next
            // 14, so year index 0 is always this year; Validation's expiry check relies on that.
            pickerExpMonth.ItemsSource = Enumerable.Range(1, 12).Select(m => m.ToString("00")).ToList();
            pickerExpYear.ItemsSource = Enumerable.Range(DateTime.Now.Year, 15).Select(y => y.ToString()).ToList();
            // Holds three script functions. CreateSagePayParameter later calls them through
            // EvaluateJavaScriptAsync to read the user agent, the colour depth and an ISO
            // timestamp.
            webViewBrowser.Source = new HtmlWebViewSource
            {
                Html = "<html><body><script>function getUserAgent(){return navigator.userAgent;}" +
                       "function getColorDepth(){return String(screen.colorDepth);}" +
                       "function getOrderDate(){return new Date().toISOString();}</script></body></html>"
            };
        }

        /// <summary>
        /// Must be called before confirming when isDinner is false, because StartOrderProcess reads
        /// ClubID from this object.
        /// </summary>
        public void SetRunningBalanceClub(OutstandingBalanceModel outstandingBalance)
        {
            _runningBalanceClub = outstandingBalance;
            headingLabel.Text = "Top Up " + outstandingBalance.ClubName;
        }

        /// <summary>
        /// Loads saved cards and the PayPoint balance into the payment choices (again on every appearance).
        /// </summary>
        public async Task Initial()
        {
            try
            {
                DependencyService.Get<IProgressInterface>()?.Show("Loading...");
                // With two saved cards, for example, indices 0 and 1 are the cards, 2 is New Card
                // and 3, if added, is PayPoint.
                _cards = (await new StoreDataAccess().GetSavedCardsListing()).ToList();
                var options = _cards.Select(c => "Card " + c.CardNumber).ToList();
                options.Add(NewCardOption);
                if (Global.ConfigurationData.QUALEDORPayPointEnabled)
                {
                    // The balance text is parsed with the invariant culture. A failed parse leaves
                    // 0, which hides the option unless the amount is 0 or less.
                    double.TryParse(await new PaypointDataAccess().GetUserPaypointBalance(), NumberStyles.Any, CultureInfo.InvariantCulture, out _payPointBalance);
                    // PayPoint can only pay when its balance covers the whole amount.
                    if (_payPointBalance >= _amount)
                        options.Add("Use PayPoint Balance (" + _payPointBalance.ToString("C") + ")");
                }
                pickerPaymentOption.ItemsSource = options;
                // Selects the first saved card, or New Card when there are no saved cards.
                pickerPaymentOption.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // Errors are only logged. The picker keeps its previous items, and the progress
                // overlay is still hidden in finally.
                _logger.Error(ex, "QuickCheckout Initial failed!");
            }
            finally
            {
                DependencyService.Get<IProgressInterface>()?.Hide();
            }
        }

        /// <summary>
        /// Null for New Card and PayPoint, because their indices are at or past _cards.Count.
        /// </summary>
        private CardDetailsModel SelectedCard => pickerPaymentOption.SelectedIndex >= 0 && pickerPaymentOption.SelectedIndex < _cards.Count ? _cards[pickerPaymentOption.SelectedIndex] : null;
        private bool IsNewCard => (string)pickerPaymentOption.SelectedItem == NewCardOption;
        /// <summary>
        /// True only for the entry after New Card, which exists only when the PayPoint option was
        /// added.
        /// </summary>
        private bool IsPayPoint => pickerPaymentOption.SelectedIndex > _cards.Count;

        private void PickerPaymentOption_SelectedIndexChanged(object sender, EventArgs e)
        {
            var isWorldPay = Global.ConfigurationData.IsWorldPayEnabled;
            // When WorldPay is enabled, no card fields are shown and card details are not
            // collected here.
            entryCVV.IsVisible = SelectedCard != null && !isWorldPay;
            stackNewCard.IsVisible = IsNewCard && !isWorldPay;
            // The address section shows for any choice except PayPoint, once something is
            // selected.
            stackAddress.IsVisible = !IsPayPoint && pickerPaymentOption.SelectedIndex >= 0;
        }

        private async void BtnBack_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private async void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            // A second tap during a running order returns immediately. The flag is cleared in
            // finally even when the order throws.
            if (_isBusy) return;
            _isBusy = true;
            try
            {
                DependencyService.Get<IProgressInterface>()?.Show("Loading...");
                await StartOrderProcess();
            }
            catch (Exception ex)
            {
                // A failure here is only logged; the user sees no alert.
                _logger.Error(ex, "QuickCheckout StartOrderProcess failed!");
            }
            finally
            {
                DependencyService.Get<IProgressInterface>()?.Hide();
                _isBusy = false;
            }
        }

        /// <summary>
        /// Returns the first problem with the entered payment details, or "" when they will do.
        /// </summary>
        private string Validation()
        {
            if (pickerPaymentOption.SelectedIndex < 0) return "Please select payment option";
            // PayPoint needs no card details or address, so validation ends here.
            if (IsPayPoint) return "";
            if (!Global.ConfigurationData.IsWorldPayEnabled)
            {
                var cvv = IsNewCard ? entryNewCardCVV.Text : entryCVV.Text;
                // For a saved card, SelectedCard is non-null here: the index is at least 0 and
                // neither New Card nor PayPoint is selected.
                var cardType = IsNewCard ? CardTypeOf(entryCardNumber.Text) : SelectedCard.CardType;
                if (IsNewCard)
                {
                    var number = entryCardNumber.Text ?? "";
                    // The number must be 13 to 16 digits and start with 4, 3 or 5. A 12-digit
                    // number fails on length.
                    if (cardType == 0 || !number.All(char.IsDigit) || number.Length < 13 || number.Length > 16) return "Invalid card number";
                    if (pickerExpMonth.SelectedIndex < 0) return "Please select the exp month";
                    if (pickerExpYear.SelectedIndex < 0) return "Please select the exp year";
                    // Year index 0 is this year. In June, choosing "05" (index 4, month 5) fails
                    // because 5 < 6, while "06" passes.
                    if (pickerExpYear.SelectedIndex == 0 && pickerExpMonth.SelectedIndex + 1 < DateTime.Now.Month) return "Selected expire date should be greater than current date";
                    if (string.IsNullOrWhiteSpace(entryCardHolderName.Text)) return "Please enter Card Holder Name.";
                }
                if (string.IsNullOrEmpty(cvv)) return "Please enter CVC/CVC2";
                // Card type 2 needs a 4-digit code and all other types need 3. For a saved card,
                // the type comes from the stored card.
                if (!cvv.All(char.IsDigit) || cvv.Length != (cardType == 2 ? 4 : 3)) return "Please enter valid CVC/CVC2";
            }
            if (string.IsNullOrWhiteSpace(entryAddress.Text)) return "Please enter address";
            if (string.IsNullOrWhiteSpace(entryCity.Text)) return "Please enter city name";
            if (string.IsNullOrEmpty(entryPostalCode.Text)) return "Please enter postal code";
            return "";
        }

        /// <summary>1 Visa (4…), 2 American Express (3…), 3 Mastercard (5…), 0 unknown.</summary>
        private static int CardTypeOf(string number)
        {
            // A null or empty number maps to a space, which falls to the default case and gives 0.
            switch (string.IsNullOrEmpty(number) ? ' ' : number[0])
            {
                case '4': return 1;
                case '3': return 2;
                case '5': return 3;
                default: return 0;
            }
        }

        private async Task StartOrderProcess()
        {
            var message = Validation();
            if (!string.IsNullOrEmpty(message))
            {
                await Application.Current.MainPage.DisplayAlert(" ", message, Constant.OK_Message);
                return;
            }
            // The version check runs after validation, so the user sees input errors first.
            if (!await Global.CheckParentAppMinimumVersion())
            {
                await Application.Current.MainPage.DisplayAlert("Alert", "You are not currently using the latest version of the MyChildAtSchool App. Please go to your app store and download the latest version before you can continue to make any online payments", Constant.OK_Message);
                return;
            }

            // The pupil is read from JSON stored in settings. Dinner items carry club ID 0; club
            // items carry the club set by SetRunningBalanceClub.
            var student = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
            var item = new MCSOrderItem
            {
                OrderItemTypeID = _isDinner ? 2 : 1,
                OrderItemPrice = Convert.ToDecimal(_amount),
                OrderItemQuantity = _quantity,
                PersonID = Convert.ToInt32(student.studentID),
                RunningBalanceClubID = _isDinner ? 0 : Convert.ToInt32(_runningBalanceClub.ClubID)
            };
            // The total is unit price times quantity, while the item keeps both separately. For
            // example, 17.50 × 2 gives 35.00.
            var order = new MCSOrder
            {
                OrderID = 0,
                OrderNumber = "",
                OrderedBy = Convert.ToInt32(Settings.userID),
                OrderTotalAmount = Convert.ToDecimal(_amount * _quantity),
                OrderStateID = 3,
                PaymentMethodID = IsPayPoint ? MCSPaymentMethods.PayPoint : MCSPaymentMethods.Online,
                NewPaymentMethodID = MCSPaymentMethods.None,
                OrderDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                OrderCreatedVia = MCSOrderCreatedVia.MCAS_App,
                OrderItems = new List<MCSOrderItem> { item }
            };
            // PayPoint orders send an empty parameter object. Other choices build it from the
            // card, address and browser details.
            var sagePay = IsPayPoint ? new SagePayParameter() : await CreateSagePayParameter(order.OrderTotalAmount);
            var paymentProcess = new PaymentProcessObj { order = order, sagePayParameter = sagePay };
            // Clears the shared save-card flags before sending, because this view never sets them.
            Global.IsSavingNewCard = false;
            Global.IsSavingNewCardNumber = "";

            var response = await new PaymentDataAccess().StartOrderProcess(paymentProcess);
            var total = _amount * _quantity;
            // Prefers InternalOrderID and falls back to InternalOrderNumber.
            var orderId = response?.InternalOrderID ?? response?.InternalOrderNumber;
            // A null response falls to the default case and shows a generic message.
            switch (response?.StatusCode)
            {
                case "WORLDPAY":
                    var worldPay = new WorldPayContentView(response, total, _quantity, orderId, true);
                    // The modal is pushed before InitWebPageAsync runs, so the page loads inside
                    // an already visible modal.
                    await Navigation.PushModalAsync(new QuickPaymentPage { Content = worldPay });
                    await worldPay.InitWebPageAsync();
                    break;
                case "2007":
                case "2021":
                    // GetPaymentUrl sends paReq for "2007" and cReq otherwise, so only these two
                    // codes reach it.
                    await Navigation.PushModalAsync(new QuickPaymentPage
                    {
                        Content = new QuickPaymentContentView(GetPaymentUrl(response, order.OrderTotalAmount), total, _quantity, response.InternalOrderID, sagePay, response)
                    });
                    break;
                case "0000":
                case "1":
                    // The success alert is shown first; the confirmation page is then pushed over
                    // the current modal.
                    await Application.Current.MainPage.DisplayAlert("Success", response.StatusDetail, Constant.OK_Message);
                    await Navigation.PushModalAsync(new QuickOrderConfirmationPage { Content = new QuickOrderConfirmationContentView(total, _quantity, orderId) });
                    break;
                default:
                    await Application.Current.MainPage.DisplayAlert("Error", response?.StatusDetail ?? "Payment could not be started, please try again.", Constant.OK_Message);
                    break;
            }
        }

        private async Task<SagePayParameter> CreateSagePayParameter(decimal total)
        {
            // School details come from JSON stored in settings, and are read again for each order.
            var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            // TokenID is set only for a saved card. A new card sends an empty token with
            // UseNewCard set to true.
            var sagePay = new SagePayParameter
            {
                SchoolID = schoolInfo.SchoolID,
                UserID = Convert.ToInt32(Settings.userID),
                UseNewCard = IsNewCard,
                TokenID = IsNewCard ? "" : SelectedCard.TokenID,
                address1 = entryAddress.Text,
                city = entryCity.Text,
                postalCode = entryPostalCode.Text,
                country = "GB",
                SchoolName = schoolInfo.SchoolName,
                CustomerFirstName = Settings.userFirstName,
                CustomerLastName = Settings.userLastName,
                OrderTotalAmount = total,
                TransactionID = "",
                OriginURL = Constant.GetMCASBaseUrl(schoolInfo.SchoolID) + "/MCAS"
            };
            if (!Global.ConfigurationData.IsWorldPayEnabled)
            {
                if (IsNewCard)
                {
                    sagePay.cardNumber = entryCardNumber.Text;
                    // Builds MMYY from the pickers. For example, "07" + "2031".Substring(2) gives
                    // "0731".
                    sagePay.expiryDate = (string)pickerExpMonth.SelectedItem + ((string)pickerExpYear.SelectedItem).Substring(2);
                    // Replaces a curly apostrophe in the holder name with a straight one.
                    sagePay.cardholderName = entryCardHolderName.Text.Replace("’", "'");
                    sagePay.cardType = CardTypeOf(entryCardNumber.Text);
                    sagePay.securityCode = entryNewCardCVV.Text;
                }
                else
                {
                    sagePay.cardNumber = SelectedCard.CardNumber;
                    // For a saved card, the stored month and year are joined as they are stored.
                    sagePay.expiryDate = SelectedCard.ExpiryMonth + SelectedCard.ExpiryYear.ToString();
                    sagePay.cardholderName = SelectedCard.CardHolderName;
                    sagePay.cardType = SelectedCard.CardType;
                    sagePay.securityCode = entryCVV.Text;
                }
            }
            // If reading browser details fails, the error is logged and the parameter is returned
            // without those fields; the order still proceeds.
            try
            {
                sagePay.BrowserUserAgent = await webViewBrowser.EvaluateJavaScriptAsync("getUserAgent()");
                short.TryParse(await webViewBrowser.EvaluateJavaScriptAsync("getColorDepth()"), out var colorDepth);
                sagePay.BrowserColorDepth = colorDepth;
                sagePay.OrderTime = await webViewBrowser.EvaluateJavaScriptAsync("getOrderDate()");
                // The main page's width and height are cast to int, which truncates any fractional
                // part.
                sagePay.BrowserScreenWidth = ((int)Application.Current.MainPage.Width).ToString();
                sagePay.BrowserScreenHeight = ((int)Application.Current.MainPage.Height).ToString();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "QuickCheckout browser details failed!");
            }
            return sagePay;
        }

        /// <summary>
        /// The school's 3-D Secure page for this order (same form as the basket checkout builds).
        /// </summary>
        private static string GetPaymentUrl(MCSOrderTransactionResponse response, decimal total)
        {
            var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var accessKey = new AccessKey { Password = string.Empty, SchoolID = schoolInfo.SchoolID, OrderTotalAmount = total, Username = schoolInfo.UserName, UserID = Settings.userID };
            // Each value is turned into UTF-8 bytes, base64-encoded, then URL-escaped. A null
            // value is treated as an empty string.
            string Encode(string s) => Uri.EscapeDataString(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s ?? "")));
            return Constant.GetMCASBaseUrl(schoolInfo.SchoolID) + "/MCAS/MCSAppPayment.aspx?AccessKey=" + Encode(JsonConvert.SerializeObject(accessKey)) +
                   "&acsUrl=" + Uri.EscapeDataString(response.AcsUrl ?? "") + "&ID=" + response.TransactionId + "&internalOrderID=" + response.InternalOrderID +
                   (response.StatusCode == "2007" ? "&paReq=" + Encode(response.PaReq) : "&cReq=" + Encode(response.cReq));
        }
    }
}
