/*
 * Collects new payment card details through pickers and entries, keeps them valid as the user
 * types, and hands them to the checkout screen. The constructor fills the pickers and wires the
 * handlers. Each picker handler records its choice in a private field that CheckValidation later
 * reads. When the confirm button is pressed and validation returns an empty message, the card is
 * written to Global.NewCardModel and Global.NewCardCVV, and Global.ProductPage.Content is replaced
 * with a fresh CheckOutContentView. The back button returns there without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrabeBex.Models.Store;


namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class NewCardContentView : ContentView
    {
        /// <summary>
        /// Card type code: 0 means no type chosen yet, and 1, 2 and 3 follow the order of the card
        /// list. CheckValidation depends on 0 to report a missing selection.
        /// </summary>
        private int _selectedCardTypeId = 0;
        /// <summary>
        /// Two-digit month string such as "03", or empty until a month is picked.
        /// </summary>
        private string _selectedExpMonthId = "";
        /// <summary>
        /// Four-digit year text copied from the year picker, or empty until one is picked.
        /// </summary>
        private string _selectedExpYear = "";
        private bool _shouldSaveCard;
        /// <summary>
        /// The amount and product count are only kept so they can be passed back to
        /// CheckOutContentView on confirm or back.
        /// </summary>
        private double _Amount;
        private int _productCount;


        public NewCardContentView(double amount, int productCount)
        {
            InitializeComponent();
            this._Amount = amount;
            this._productCount = productCount;

            int currentYear = DateTime.Today.Year;

            List<string> yearList = new List<string>();

            // Offers fifteen expiry years, from the current year Y through Y+14.
            for (int year = 0; year < 15; ++year)
            {
                yearList.Add((currentYear + year).ToString());
            }

            List<string> months = new List<string> { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
            List<string> cards = new List<string> { "Visa", "American Express", "Mastercard" };

            pickerExpYear.ItemsSource = yearList;
            pickerExpMonth.ItemsSource = months;
            pickerCardType.ItemsSource = cards;


            // Selections only reach the private fields through these handlers, so confirm must
            // come after the user has used each picker.
            pickerExpYear.SelectedIndexChanged += PickerExpYear_SelectedIndexChanged;
            pickerExpMonth.SelectedIndexChanged += PickerExpMonth_SelectedIndexChanged;
            pickerCardType.SelectedIndexChanged += PickerCardType_SelectedIndexChanged;

            entryCardHolderName.TextChanged += EntryCardHolderName_TextChanged;

            btnConfirm.Clicked += BtnConfirm_Clicked;
            btnBack.Clicked += BtnBack_Clicked;
            btnSaveCard.Clicked += SaveButtonClicked;

            SetOSLevelProperties();
        }

        /// <summary>
        /// Keeps only ASCII letters and spaces in the holder name. Assigning entry.Text raises
        /// TextChanged again, but the cleaned text then matches and nothing changes. An empty value
        /// fails the "+" pattern and is replaced by an empty string. A null value makes Regex
        /// throw, and the catch swallows it.
        /// </summary>
        private void EntryCardHolderName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                Entry entry = (Entry)sender;
                var value = e.NewTextValue;
                if (!Regex.IsMatch(e.NewTextValue, "^[a-zA-Z ]+$", RegexOptions.IgnoreCase))
                {
                    entry.Text = Regex.Replace(e.NewTextValue, "[^a-zA-Z ]", string.Empty);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// SelectedItem is null when the selection is cleared; ToString then throws and the catch
        /// leaves the previous year in place.
        /// </summary>
        void PickerExpYear_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Picker myPicker = (Picker)sender;
                entryExpYear.Text = myPicker.SelectedItem.ToString();
                _selectedExpYear = entryExpYear.Text;
            }
            catch (Exception)
            {
            }
        }

        void PickerExpMonth_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Picker myPicker = (Picker)sender;
                // The short name shows in entryExpMonth, while _selectedExpMonthId holds the
                // numeric form, e.g. "Sep" gives "09". An unknown or null item leaves the previous
                // id unchanged.
                string selectedMonth = myPicker.SelectedItem as string;
                switch (selectedMonth)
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
                }
                entryExpMonth.Text = selectedMonth;
            }
            catch (Exception)
            {
            }
        }

        void PickerCardType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Picker myPicker = (Picker)sender;
                string selectedCardType = myPicker.SelectedItem as string;
                // Converts the display name to the numeric code used by CheckValidation, e.g.
                // "American Express" gives 2.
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
                }

                lblCardType.Text = selectedCardType;
            }
            catch (Exception)
            {
            }
        }

        private void BtnBack_Clicked(object sender, EventArgs e)
        {
            // Goes back to checkout with the same amount and count, leaving Global.NewCardModel
            // untouched.
            Global.ProductPage.Content = new CheckOutContentView(_Amount.ToString(), _productCount.ToString(), null);
        }

        /// <summary>
        /// CommandParameter serves as the checkbox state: "0" becomes checked ("1") and sets
        /// _shouldSaveCard. Any other value, null included, becomes unchecked ("0").
        /// </summary>
        private void SaveButtonClicked(object sender, EventArgs e)
        {
            Button saveButton = (Button)sender;
            string commandType = saveButton.CommandParameter as string;
            if (commandType == "0")
            {
                saveButton.Image = "FilledCheckBox.png";
                saveButton.CommandParameter = "1";
                _shouldSaveCard = true;
            }
            else
            {
                saveButton.Image = "EmptyBox.png";
                saveButton.CommandParameter = "0";
                _shouldSaveCard = false;
            }
        }

        private void SetOSLevelProperties()
        {
            // iOS gets a light 44-unit bar with a centred coloured title. Other platforms get a
            // coloured 56-unit bar with a white, left-aligned title and extra top margins.
            if (Device.RuntimePlatform == "iOS")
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
                imgBack.Margin = new Thickness(20, 10, 0, 0);
            }
        }

        /// <summary>
        /// An empty string from CheckValidation means every check passed. Otherwise the first
        /// failing message is shown in an alert.
        /// </summary>
        async void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            try
            {
                var isValidated = CheckValidation();
                if (string.IsNullOrEmpty(isValidated))
                {
                    Global.NewCardModel = new BrabeBex.Models.Store.CardDetailsModel();
                    Global.NewCardModel.ExpiryMonth = _selectedExpMonthId; // Format MM
                    // Keeps the last two digits of the four-digit year, e.g. text ending in "31"
                    // gives ExpiryYear 31.
                    string expYear = entryExpYear.Text.Substring(2);
                    Global.NewCardModel.ExpiryYear = Convert.ToInt16(expYear); //Format is YY
                    Global.NewCardModel.CardHolderName = entryCardHolderName.Text;
                    Global.NewCardModel.TokenID = "";
                    // Stores only the last four digits; for a number ending "…4321" CardNumber is
                    // "4321". The full number goes into NewCardNumber.
                    Global.NewCardModel.CardNumber = entryCardNumber.Text.Substring(entryCardNumber.Text.Length - 4, 4);
                    Global.NewCardModel.CardType = _selectedCardTypeId;
                    Global.NewCardModel.ShouldShowCurrentAccountDetails = true;
                    Global.NewCardModel.ShouldNotShowCurrentAccountDetails = false;
                    Global.NewCardModel.NewCardNumber = entryCardNumber.Text;
                    // SaveNewCard is only ever set to true here; when the box is unchecked it
                    // keeps the model's default.
                    if (_shouldSaveCard == true)
                    {
                        Global.NewCardModel.SaveNewCard = true;
                    }
                    Global.NewCardModel.UseNewCard = true;
                    Global.NewCardCVV = entryCVV.Text;
                    Global.ProductPage.Content = new CheckOutContentView(_Amount.ToString(), _productCount.ToString(), null);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(" ", isValidated, "OK");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every path, including validation failure and swallowed exceptions, so
                // the progress indicator is hidden.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        /// <summary>
        /// Strips non-digits first. If the text is already all digits, a fifth digit is removed,
        /// e.g. "12345" becomes "1234". Per-type CVV length is checked later in CheckValidation.
        /// </summary>
        private void CVVEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                Entry entry = (Entry)sender;
                var value = e.NewTextValue;
                if (!Regex.IsMatch(e.NewTextValue, "^[0-9]+$", RegexOptions.IgnoreCase))
                {
                    entry.Text = Regex.Replace(e.NewTextValue, "[^0-9]", string.Empty);
                }
                else if (entry.Text.Length > 4)
                {
                    entry.Text = entry.Text.Remove(entry.Text.Length - 1);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drops the last character once the text is longer than 16, then removes any non-digit
        /// characters. Both assignments raise TextChanged again until the text passes both checks.
        /// </summary>
        private void CardNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                Entry entry = (Entry)sender;
                var value = e.NewTextValue;
                if (e.NewTextValue.Length > 16)
                {
                    entry.Text = entry.Text.Remove(entry.Text.Length - 1);
                }
                if (!Regex.IsMatch(e.NewTextValue, "^[0-9]+$", RegexOptions.IgnoreCase))
                {
                    entry.Text = Regex.Replace(e.NewTextValue, "[^0-9]", string.Empty);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the first failure message, or an empty string. Checks run in order: card number
        /// present, its length for the chosen type, type selected, then expiry month, year and
        /// date, then holder name, and CVV presence and length.
        /// </summary>
        private string CheckValidation()
        {
            string message = "";
            int userYear = Convert.ToInt16(DateTime.Now.ToString("yyyy"));
            int yearSelected = 0;

            // Before a year is picked, yearSelected stays 0. The message for a missing year is
            // still reached because that check comes before the year comparison.
            if (!string.IsNullOrEmpty(_selectedExpYear))
            {
                yearSelected = Convert.ToInt16(_selectedExpYear);
            }

            if (string.IsNullOrEmpty(entryCardNumber.Text))
            {
                message = "Please enter card number";
            }
            else
            {
                // Valid card number lengths are 13–16 digits for Visa, 15 for American Express and
                // 16 for Mastercard.
                if (_selectedCardTypeId != 0)
                {
                    switch (_selectedCardTypeId)
                    {
                        case 1:
                            {
                                if (entryCardNumber.Text.Length < 13 || entryCardNumber.Text.Length > 16)
                                {
                                    message = "Visa cards can have 13 to 16 characters long card number";
                                }

                            }
                            break;
                        case 2:
                            {
                                if (entryCardNumber.Text.Length != 15)
                                {
                                    message = "American express cards can be of 15 characters long.";
                                }

                            }
                            break;
                        case 3:
                            {
                                if (entryCardNumber.Text.Length != 16)
                                {
                                    message = "Master card must be of 16 characters long.";
                                }

                            }
                            break;
                    }
                }

                // With no type selected, the length switch is skipped and this message is returned
                // instead.
                if (_selectedCardTypeId == 0)
                {
                    message = "Please select the card type";
                }
            }

            if (string.IsNullOrEmpty(message))
            {
                if (_selectedExpMonthId == "")
                {
                    message = "Please select the exp month";
                }
                else if (string.IsNullOrEmpty(_selectedExpYear))
                {
                    message = "Please select the exp year";
                }
                else if (yearSelected < userYear)
                {
                    message = "Selected expire date should be greater than current date";
                }
                else if (yearSelected == userYear)
                {
                    int userMonth = Convert.ToInt16(DateTime.Now.ToString("MM"));
                    int expMonth = Convert.ToUInt16(_selectedExpMonthId);
                    if (expMonth < userMonth)
                    {
                        message = "Selected expire date should be greater than current date";
                    }
                }


                if (string.IsNullOrEmpty(message))
                {
                    // IsNullOrWhiteSpace already covers the empty case, so a name made only of
                    // spaces is rejected.
                    if (string.IsNullOrEmpty(entryCardHolderName.Text) || string.IsNullOrWhiteSpace(entryCardHolderName.Text))
                    {
                        message = "Please enter Card Holder Name.";
                    }
                    else if (string.IsNullOrEmpty(entryCVV.Text))
                    {
                        message = "Please enter CVV";
                    }
                    else if (_selectedCardTypeId != 0)
                    {
                        // A 3-digit CVV is required for Visa and Mastercard and a 4-digit one for
                        // American Express. The entry handler caps input at four digits.
                        switch (_selectedCardTypeId)
                        {
                            case 1:
                                {
                                    if (entryCVV.Text.Length != 3)
                                    {
                                        message = "Visa card must have 3 digit CVV number";
                                    }

                                }
                                break;
                            case 2:
                                {
                                    if (entryCVV.Text.Length != 4)
                                    {
                                        message = "American Express Card must have 4 digit CVV number";
                                    }

                                }
                                break;
                            case 3:
                                {
                                    if (entryCVV.Text.Length != 3)
                                    {
                                        message = "Master card must have 3 digit CVV number";
                                    }

                                }
                                break;
                        }
                    }
                }
            }

            return message;
        }

        void ExpiryMonthDropDownClicked(Object sender, EventArgs e)
        {

        }
    }
}
