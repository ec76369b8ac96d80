/*
 * Runs the payment step of the store checkout view. The user picks a saved card, a new card, a
 * Paypoint balance, an offline payment, or a club or dining balance transfer, and the handlers
 * keep the radio images, visibility flags and selection fields in line with that single choice.
 * Each option handler first clears the other options' state and then calls PaymentOptionsHandle,
 * which resets shared panel state, applies the chosen type and calls AssignCardList.
 * GetClubTransferBalances builds the transfer choices from fetched balances, leaving out those
 * tied to items already in the cart. Entry and picker handlers filter card, CVV and postcode input
 * and record the card type, expiry month and expiry year in fields.
 */
namespace BrabeBex.Presentation.Store
{
    using CustomEntryPCL;
    using Framework.Business.Parent.Contracts.Environment;
    using Framework.WebServices.Models.WebServices.MCAS.User;
    using Microsoft.Extensions.DependencyInjection;
    using Newtonsoft.Json;
    using Plugin.Settings;
    using Serilog;
    using BrabeBex.DataAccess;
    using BrabeBex.Helpers;
    using BrabeBex.Models;
    using BrabeBex.Models.Store;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class CheckOutContentView : ContentView
    {
        #region 'In App Supporting Methods'
        /// <summary>
        /// Builds the balance-transfer choices for the current order total. It fetches balances for
        /// every student of the selected user and keeps each club balance that covers the whole
        /// total. For each student it adds at most one dining-balance choice. It then drops choices
        /// that would pay for an item of the same kind already in the cart. For example, with
        /// _totalAmount 20, a club balance of 25 is offered and one of 15 is not.
        /// </summary>
        private async Task<List<TransferPaymentModel>> GetClubTransferBalances()
        {
            var appEnvironment = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();
            // IDs are compared as strings throughout, because cart ItemIds and the selected
            // child's studentID are strings.
            var studentIDs = appEnvironment.SelectedUserStudents.Select(s => s.ID.ToString()).ToList();

            var databaseAccess = new StoreDataAccess();
            var response = await databaseAccess.GetClubBalancesListing(studentIDs);
            // The comparison uses greater-or-equal, so a balance exactly equal to the total still
            // qualifies.
            var results = response.Where(c => c.ClubBalance >= (decimal)_totalAmount).ToList();

            foreach (var studentID in studentIDs)
            {
                // FirstOrDefault takes only the first record per student that covers the total, so
                // a student gets at most one dining choice even when the response holds several
                // rows for them.
                var studentWise = response.FirstOrDefault(c => c.DinnerBalance >= (decimal)_totalAmount && (c.StudentID.ToString() == studentID));
                if (studentWise != null)
                {
                    // The clone is marked as a dining payment and given ClubID -1, so the
                    // club-item check below, which compares ClubID with a product's ItemId, won't
                    // match it unless an ItemId is "-1".
                    var newPayment = TransferPaymentModel.Clone(studentWise);
                    newPayment.isDinnerBalancePayment = true;
                    newPayment.ClubID = -1;
                    results.Add(newPayment);
                }
            }
            // Cart removals apply only to the student stored in settings as the selected child,
            // not to every student in studentIDs.
            var selectChild = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
            var cartList = Global.CheckoutCartList;
            foreach (var product in cartList)
            {
                if (product.IsItemOfTypeRunningClub || product.IsItemOfTypeClubsAndTrips)
                {
                    // Only the first matching choice is removed per cart product, so each club or
                    // trip item removes at most one entry.
                    var itemToRemove = results.FirstOrDefault(c => c.ClubID.ToString() == product.ItemId && (c.StudentID.ToString() == selectChild.studentID));
                    if (itemToRemove != null)
                    {
                        results.Remove(itemToRemove);
                    }
                }
                else if (product.IsItemOfTypeDiningMoney)
                {
                    // A dining-money item in the cart removes the selected child's dining-balance
                    // choice, so that balance isn't offered to pay for the same kind of item.
                    var itemToRemove = results.FirstOrDefault(c => (c.isDinnerBalancePayment) && (c.StudentID.ToString() == selectChild.studentID));
                    if (itemToRemove != null)
                    {
                        results.Remove(itemToRemove);
                    }
                }
            }
            return results;
        }

        #endregion

        #region SelectPaymentOptions

        /// <summary>
        /// RadioButtonWorking(type)
        /// 1 => Credit Card
        /// 2 => New Card
        /// 3 => Paypoint
        /// 4 => Offline
        /// 5 => Balance transfer
        /// </summary>
        /// <param name="type"></param>
        /// <param name="message"></param>
        void PaymentOptionsHandle(string type, string message)
        {
            // Runs after the caller has already cleared the other options. It resets the shared
            // panel state and then applies the option named by type.
            labelSelectPaymentOptions.Text = message;

            // isListViewOpen true means the card list is closed. Setting it here makes the next
            // DropDownButton_Clicked open the list.
            isListViewOpen = true;
            paymentListView.IsVisible = false;
            btnConfirm.IsVisible = true;
            offlinePaymentMessageStack.IsVisible = false;
            // Cleared for every type. Type "4" sets it again below, so only the offline choice
            // leaves it true.
            _isOfflinePaymentSelected = false;

            // ClubPaymentEvent sets selectedTransferPaymentModel before calling with "5", so this
            // check keeps that selection and drops it for any other option.
            if (type != "5" && selectedTransferPaymentModel != null)
            {
                selectedTransferPaymentModel.RadioButtonImage = "UnselectedOval.png";
                selectedTransferPaymentModel = null;
            }

            if (type == "1")
            {
                stackLayoutAddressDetails.IsVisible = true;
                isUseNewCard = false;
                IsAddCardCVCNumberVisible = true;
            }
            else if (type == "2")
            {
                isUseNewCard = true;
                stackLayoutAddressDetails.IsVisible = true;
                IsAddCardCVCNumberVisible = false;

                // isCardAddFieldShow acts as a toggle for repeated new-card taps: true opens the
                // add-card fields and flips it to false, false closes them. Other option handlers
                // reset it to true, so the first new-card tap after another choice always opens
                // the fields.
                if (isCardAddFieldShow)
                {
                    IsAddCardFieldStackViewVisible = true;
                    isCardAddFieldShow = false;
                    addCartButton.Image = "filledRradio.png";
                    userNewCardIsShow = true;
                }
                else
                {
                    IsAddCardFieldStackViewVisible = false;
                    isCardAddFieldShow = true;
                    addCartButton.Image = "UnselectedOval.png";
                    userNewCardIsShow = false;
                }
            }
            else if (type == "3")
            {
                // Only the bullet is set here. BtnPaypoint_Clicked sets _isPaypointAccountSelected
                // before calling, and this method doesn't clear it.
                imagePaypointBullet.Source = "filledRradio.png";
            }
            else if (type == "4")
            {
                imageOfflinePaymentBullet.Source = "filledRradio.png";
                offlinePaymentMessageStack.IsVisible = true;
                offlinePaymentText.Text = Global.ConfigurationData.MCASOnlinePaymentConfiguration_EnableOfflinePurchaseMessage;
                _isPaypointAccountSelected = false;
                _isOfflinePaymentSelected = true;
            }
            else if (type == "5")
            {
                isUseNewCard = false;
            }

            AssignCardList();
        }
        #endregion

        #region 'Button Click Event Handlers'
        /// <summary>
        /// _isBusy ignores repeat taps while an order is in progress, including the 1.5 second
        /// delay in finally. Any exception from the order process is logged and shown to the user
        /// as one generic alert.
        /// </summary>
        private async void BtnConfirm_ClickedAsync(object sender, System.EventArgs e)
        {
            if (_isBusy) return;

            _isBusy = true;

            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                await StartOrderProcess();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(BtnConfirm_ClickedAsync));
                await Application.Current.MainPage.DisplayAlert(" ", "Your order could not be completed. Please check your orders before trying again.", Constant.OK_Message);
            }
            finally
            {
                // The progress overlay stays up for 1.5 seconds after success or failure, and the
                // busy flag is cleared only after that.
                await Task.Delay(1500);
                DependencyService.Get<IProgressInterface>().Hide();
                _isBusy = false;
            }
        }
        private void BtnBack_Clicked(object sender, System.EventArgs e)
        {
            // Swaps the product page back to a fresh cart listing and clears the stored new-card
            // CVV so it isn't carried into a later checkout.
            Global.ProductPage.Content = new CartListingContentView();
            Global.NewCardCVV = "";
        }
        private void SaveButtonClicked(object sender, System.EventArgs e)
        {
            // The button's CommandParameter holds the checkbox state as "0" or "1". Any value
            // other than "0", null included, takes the unchecking branch.
            Button button = (Button)sender;
            var bindingContext = button.CommandParameter as string;

            if (bindingContext == "0")
            {
                button.Image = "FilledCheckBox.png";
                button.CommandParameter = "1";
                _shouldSaveCard = true;
            }
            else
            {
                button.Image = "EmptyBox.png";
                button.CommandParameter = "0";
                _shouldSaveCard = false;
            }
        }
        private async void DeleteCardButtonClicked(object sender, System.EventArgs e)
        {
            try
            {
                // The confirmation dialog returns true only for "Yes". Choosing "No" leaves
                // everything unchanged.
                if (await Application.Current.MainPage.DisplayAlert("", "Are you sure you want to delete this card?", "Yes", "No"))
                {
                    Image deleteIcon = (Image)sender;
                    // The tapped delete icon's ClassId carries the customer unique ID of its card.
                    var customerUniqueID = deleteIcon.ClassId;
                    var storeDataAccess = new StoreDataAccess();

                    var isSuccess = await storeDataAccess.DeleteUserCardDetails(customerUniqueID);
                    if (isSuccess)
                    {
                        await Application.Current.MainPage.DisplayAlert(" ", "Card has been removed successfully", Constant.OK_Message);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(" ", "Card could not be removed", Constant.OK_Message);
                    }
                    // Runs after both success and failure. The selection resets that follow assume
                    // _selectedModel is still set after Initial() runs.
                    Initial();

                    _selectedModel.RadioButtonImage = "UnselectedOval.png";
                    stackLayoutAddressDetails.IsVisible = false;
                    _isPaypointAccountSelected = false;
                    imagePaypointBullet.Source = "UnselectedOval.png";
                    imageOfflinePaymentBullet.Source = "UnselectedOval.png";
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(DeleteCardButtonClicked));
                await Application.Current.MainPage.DisplayAlert(" ", "Card could not be removed", Constant.OK_Message);
            }
        }
        private void Handle_Clicked(object sender, System.EventArgs e)
        {
            // Turns off the saved-card, Paypoint and offline choices before PaymentOptionsHandle
            // toggles the new-card fields.
            _selectedModel.RadioButtonImage = "UnselectedOval.png";
            stackLayoutAddressDetails.IsVisible = true;
            _isPaypointAccountSelected = false;
            imagePaypointBullet.Source = "UnselectedOval.png";
            imageOfflinePaymentBullet.Source = "UnselectedOval.png";
            PaymentOptionsHandle("2", "New Card Details");
        }
        private void OfflinePaymentBtn_Clicked(object sender, System.EventArgs e)
        {
            // The new-card fields are closed and isCardAddFieldShow is reset, so a later new-card
            // tap opens them again.
            this._selectedModel.RadioButtonImage = "UnselectedOval.png";
            imagePaypointBullet.Source = "UnselectedOval.png";

            _isPaypointAccountSelected = false;
            _isOfflinePaymentSelected = true;
            stackLayoutAddressDetails.IsVisible = false;
            imageOfflinePaymentBullet.Source = "filledRradio.png";

            addCartButton.Image = "UnselectedOval.png";
            userNewCardIsShow = false;
            IsAddCardFieldStackViewVisible = false;
            isCardAddFieldShow = true;
            // PaymentOptionsHandle clears _isOfflinePaymentSelected and then sets it again for
            // type "4", so the flag ends up true.
            PaymentOptionsHandle("4", lblOfflinePayment.Text);
        }
        private void BtnPaypoint_Clicked(object sender, System.EventArgs e)
        {
            _selectedModel.RadioButtonImage = "UnselectedOval.png";
            imageOfflinePaymentBullet.Source = "UnselectedOval.png";
            // Stays true after PaymentOptionsHandle("3"), which doesn't touch this flag.
            _isPaypointAccountSelected = true;
            stackLayoutAddressDetails.IsVisible = false;

            imagePaypointBullet.Source = "filledRradio.png";

            addCartButton.Image = "UnselectedOval.png";
            userNewCardIsShow = false;
            IsAddCardFieldStackViewVisible = false;
            isCardAddFieldShow = true;

            PaymentOptionsHandle("3", lblPaypointBalance.Text);
        }

        private void ClubPaymentEvent(object sender, System.EventArgs e)
        {
            // The tapped StackLayout's BindingContext is the TransferPaymentModel of the chosen
            // club or dining balance.
            var buttonSender = (StackLayout)sender;
            var contextObject = buttonSender.BindingContext as TransferPaymentModel;

            _selectedModel.RadioButtonImage = "UnselectedOval.png";
            imageOfflinePaymentBullet.Source = "UnselectedOval.png";
            _isPaypointAccountSelected = false;
            stackLayoutAddressDetails.IsVisible = false;
            imagePaypointBullet.Source = "UnselectedOval.png";
            addCartButton.Image = "UnselectedOval.png";
            userNewCardIsShow = false;
            IsAddCardFieldStackViewVisible = false;
            isCardAddFieldShow = true;

            // Only one transfer choice shows as selected: the previous one is unmarked before the
            // new one is stored and marked.
            if (selectedTransferPaymentModel != null)
            {
                selectedTransferPaymentModel.RadioButtonImage = "UnselectedOval.png";
            }

            selectedTransferPaymentModel = contextObject;
            contextObject.RadioButtonImage = "filledRradio.png";
            // Type "5" is what lets PaymentOptionsHandle keep the selectedTransferPaymentModel set
            // just above.
            PaymentOptionsHandle("5", contextObject.ClubBalanceText);
        }
        /// <summary>
        /// Method Event to handle expand card details
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExpandCardDetailsEvent(object sender, System.EventArgs e)
        {
            // Any CVV typed for a previously chosen card is cleared, so it can't be applied to the
            // card now chosen.
            entryCVV.Text = "";
            _cvv = "";
            _isPaypointAccountSelected = false;
            imagePaypointBullet.Source = "UnselectedOval.png";
            imageOfflinePaymentBullet.Source = "UnselectedOval.png";
            addCartButton.Image = "UnselectedOval.png";
            userNewCardIsShow = false;
            IsAddCardFieldStackViewVisible = false;
            isCardAddFieldShow = true;

            stackLayoutAddressDetails.IsVisible = true;


            var buttonSender = (StackLayout)sender;
            model = buttonSender.BindingContext as CardDetailsModel;

            // Called before _selectedModel is updated, so anything PaymentOptionsHandle does with
            // _selectedModel still sees the previous card.
            PaymentOptionsHandle("1", model.CardNumber);

            _selectedModel = model;
            // CardType 1 shows the Visa image and 2 the American Express image. Every other value,
            // including 3 and unknown types, shows the Mastercard image.
            if (model.CardType == 1)
            {
                cardImage.Source = "visa.png";
            }
            else if (model.CardType == 2)
            {
                cardImage.Source = "americanExpress.png";
            }
            else
            {
                cardImage.Source = "masterCard.jpg";
            }

            // Every card in the collection is unmarked first, so only the tapped card shows as
            // selected.
            foreach (var item in collection)
            {
                item.RadioButtonImage = "UnselectedOval.png";
            }
            model.RadioButtonImage = "filledRradio.png";
        }
        private void DropDownButton_Clicked(object sender, System.EventArgs e)
        {
            // The add-card fields toggle only in new-card mode. In any other mode they are forced
            // closed.
            if (isUseNewCard)
            {
                if (IsAddCardFieldStackViewVisible)
                {
                    IsAddCardFieldStackViewVisible = false;
                }
                else
                {
                    IsAddCardFieldStackViewVisible = true;
                }
            }
            else
            {
                IsAddCardFieldStackViewVisible = false;
            }

            isCardAddFieldShow = true;

            // The CVV field toggles only while the saved card in _selectedModel is marked as
            // selected. Otherwise it is hidden.
            if (_selectedModel.RadioButtonImage == "filledRradio.png")
            {
                if (IsAddCardCVCNumberVisible)
                {
                    IsAddCardCVCNumberVisible = false;
                }
                else
                {
                    IsAddCardCVCNumberVisible = true;
                }
            }
            else
            {
                IsAddCardCVCNumberVisible = false;
            }


            // Opening the list rebinds ItemsSource to collection each time, so it shows the
            // collection's current contents.
            if (isListViewOpen)
            {
                paymentListView.IsVisible = true;
                listViewCardListing.ItemsSource = collection;
                isListViewOpen = false;
            }
            else
            {
                isListViewOpen = true;
                paymentListView.IsVisible = false;
            }
        }
        #endregion

        #region EntryHandle
        /// <summary>
        /// For validation of entry card number
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CardNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var entry = (Entry)sender;
                var newValue = e.NewTextValue;

                // The first digit sets the card type and the maximum length: 4 gives Visa with 16,
                // 3 gives American Express with 15, and 5 gives Mastercard with 16. Any other
                // first digit keeps length 16 and leaves the card type unchanged. An empty entry
                // throws at Substring, and the catch only logs it.
                int entryLength = 16;
                switch (entry.Text.Substring(0, 1))
                {
                    case "4":
                        _selectedCardTypeId = 1;
                        entryLength = 16;
                        lblCardType.Text = "Visa";
                        break;
                    case "3":
                        _selectedCardTypeId = 2;
                        entryLength = 15;
                        lblCardType.Text = "American Express";
                        break;
                    case "5":
                        entryLength = 16;
                        _selectedCardTypeId = 3;
                        lblCardType.Text = "Mastercard";
                        break;
                }



                // Only one character is cut per call. Assigning entry.Text raises TextChanged
                // again, so the handler runs again on the shorter text. For example, an American
                // Express number typed to 16 digits is cut back to 15.
                if (e.NewTextValue.Length > entryLength)
                {
                    entry.Text = entry.Text.Remove(entry.Text.Length - 1); // remove entered input1
                }

                // Non-digits are stripped rather than rejected. For example, "4111 1111" becomes
                // "41111111".
                if (!Regex.IsMatch(e.NewTextValue, "^[0-9]+$", RegexOptions.CultureInvariant))
                {
                    entry.Text = Regex.Replace(e.NewTextValue, "[^0-9]", string.Empty);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(CardNumber_TextChanged));
            }
        }
        private void PickerExpYear_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var month = (Picker)sender;
                // A picker with no selection has a null SelectedItem, and the resulting exception
                // is only logged.
                entryExpYear.Text = month.SelectedItem.ToString();
                _selectedExpYear = entryExpYear.Text;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(PickerExpYear_SelectedIndexChanged));
            }
        }

        private void PickerExpMonth_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = (Picker)sender;
                var selectedExpMonth = picker.SelectedItem as string;
                // Maps the month abbreviation to a two-digit string, for example "Sep" to "09". An
                // unlisted value keeps the previous _selectedExpMonthId but is still shown in
                // entryExpMonth.
                switch (selectedExpMonth)
                {
                    case "Jan":
                        _selectedExpMonthId = "01";
                        break;
                    case "Feb":
                        _selectedExpMonthId = "02";
                        break;
                    case "Mar":
                        _selectedExpMonthId = "03";
                        break;
                    case "Apr":
                        _selectedExpMonthId = "04";
                        break;
                    case "May":
                        _selectedExpMonthId = "05";
                        break;
                    case "Jun":
                        _selectedExpMonthId = "06";
                        break;
                    case "Jul":
                        _selectedExpMonthId = "07";
                        break;
                    case "Aug":
                        _selectedExpMonthId = "08";
                        break;
                    case "Sep":
                        _selectedExpMonthId = "09";
                        break;
                    case "Oct":
                        _selectedExpMonthId = "10";
                        break;
                    case "Nov":
                        _selectedExpMonthId = "11";
                        break;
                    case "Dec":
                        _selectedExpMonthId = "12";
                        break;
                    default:
                        break;
                }
                entryExpMonth.Text = selectedExpMonth;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(PickerExpMonth_SelectedIndexChanged));
            }
        }
        private void PickerCardType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = (Picker)sender;
                var selectedCardType = picker.SelectedItem as string;
                // Uses the same IDs as CardNumber_TextChanged (Visa 1, American Express 2,
                // Mastercard 3), so whichever of the two handlers ran last sets
                // _selectedCardTypeId. An unlisted value keeps the previous ID.
                switch (selectedCardType)
                {
                    case "Visa":
                        _selectedCardTypeId = 1;
                        break;
                    case "American Express":
                        _selectedCardTypeId = 2;
                        break;
                    case "Mastercard":
                        _selectedCardTypeId = 3;
                        break;
                    default:
                        break;
                }
                lblCardType.Text = selectedCardType;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(PickerCardType_SelectedIndexChanged));
            }
        }
        /// <summary>
        /// For validation of entry Postal Code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EntryPostalCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var entry = (Entry)sender;
                // Spaces are not counted against the 7-character limit. For example, "ABC 12345"
                // has 8 counted characters, so its last character is cut.
                string decimalValue = entry.Text.Replace(" ", "");

                if (decimalValue.Length > 7)
                {
                    entry.Text = entry.Text.Remove(entry.Text.Length - 1); // remove entered input1
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(EntryPostalCode_TextChanged));
            }

        }

        /// <summary>
        /// For city entry
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void City_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var entry = (Entry)sender;
                var newValue = e.NewTextValue;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(City_TextChanged));
            }
        }

        /// <summary>
        /// For validation of entry CVV
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CVVEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var entry = (Entry)sender;
                var newValue = e.NewTextValue;

                // Non-digits are stripped first. The 4-digit limit is checked only when the text
                // is already all digits, and the stripped assignment raises TextChanged again to
                // check it. For example, "12a" becomes "12".
                if (!Regex.IsMatch(e.NewTextValue, "^[0-9]+$", RegexOptions.CultureInvariant))
                {
                    entry.Text = Regex.Replace(e.NewTextValue, "[^0-9]", string.Empty);
                }
                else
                {
                    if (entry.Text.Length > 4)
                    {
                        entry.Text = entry.Text.Remove(entry.Text.Length - 1); // remove entered input1 
                    }
                }
                // _cvv always holds the entry text as it stands after filtering.
                _cvv = entry.Text;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(CVVEntry_TextChanged));
            }

        }
        /// <summary>
        /// For entry address property
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EntryAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var entry = (Entry)sender;
                var newValue = e.NewTextValue;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{@Method} Failed", nameof(EntryAddress_TextChanged));
            }

        }
        #endregion
    }
}
