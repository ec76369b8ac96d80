/*
 * Shows the selected child's dinner money balance and lets a parent add a deposit for that child
 * to the shared cart. The constructor reads the selected student from settings, reveals the amount
 * entry and add button only when online payments are enabled, and starts loading the balance
 * without waiting for it. While the parent types, the text-changed handler keeps the amount to at
 * most four whole digits and two decimals. The add handler checks the app version and validates
 * the amount. It then either tops up the student's existing dinner money cart item (TypeId 2) or
 * creates a new one, updates the badge of the bottom bar's third tab to the cart count and
 * switches to that tab.
 */
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.Store;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using BottomBar.XamarinForms;
using Global = BrabeBex.Global;

namespace BrabeBex.Presentation.Store
{
    public partial class DinnerMoneyContentView : ContentView
    {
        public DinnerMoneyContentView()
        {
            InitializeComponent();
           
                (entryDepositAmount as Entry).Text = string.Empty;
                AddButton.Clicked += AddButton_Clicked;
                entryDepositAmount.TextChanged += EntryDepositAmount_TextChanged;
          
         
            var selectedChildData = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
            lblStudentName.Text = "(" + selectedChildData.studentName + ")";
            if (Global.ConfigurationData.MCASOnlinePaymentModuleEnabled)
            {
                entryDepositAmount.IsVisible = true;
                AddButton.IsVisible = true;
            }
            // The method is async void, so the constructor returns at once and the balance label
            // is filled in later.
            GetDinnerMoneyBalance();
        }

        /// <summary>
        /// Each assignment to the entry's Text raises this event again, so the handler runs once
        /// more on the corrected text. For example, "12.345" splits into "12" and "345", and since
        /// the decimal part is longer than two characters it is trimmed to "12.34". With no dot,
        /// "12345" is cut to "1234". Any exception is swallowed, leaving the text as it is.
        /// </summary>
        void EntryDepositAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Contains("-"))
                {
                    // The last character is dropped, on the basis that the minus sign was the
                    // character just typed.
                    entryDepositAmount.Text = entryDepositAmount.Text.Remove(entryDepositAmount.Text.Length - 1);
                }

                if (!Regex.IsMatch(e.NewTextValue, @"^[0-9.]+$", RegexOptions.CultureInvariant))
                {
                    // Every character other than a digit or a dot is stripped out.
                    entryDepositAmount.Text = Regex.Replace(e.NewTextValue, @"[^0-9.]", string.Empty);
                }

                if (e.NewTextValue.Contains("."))
                {
                    string[] n = e.NewTextValue.Split('.');
                    // A second dot gives three parts, and the last typed character is removed.
                    if (n.Length > 2)
                    {
                        entryDepositAmount.Text = entryDepositAmount.Text.Remove(entryDepositAmount.Text.Length - 1);
                    }
                    else if (n[1].Length > 2)
                    {
                        entryDepositAmount.Text = entryDepositAmount.Text.Remove(entryDepositAmount.Text.Length - 1);
                    }
                    else if (n[0].Length > 4)
                    {
                        // A whole part longer than four digits is undone by restoring the previous
                        // text, so "12345.6" goes back to its old value.
                        entryDepositAmount.Text = e.OldTextValue;
                    }
                }
                else if (entryDepositAmount.Text.Length > 4)
                {
                    entryDepositAmount.Text = entryDepositAmount.Text.Remove(entryDepositAmount.Text.Length - 1);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A progress indicator is shown while the balance is fetched, and the balance is formatted
        /// as currency for the current culture. If the fetch fails, the label is left as it was,
        /// and the finally block always hides the indicator.
        /// </summary>
        private async void GetDinnerMoneyBalance()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                StoreDataAccess storeDataAccess = new StoreDataAccess();
                var response = await storeDataAccess.GetDinnerMoneyBalance();
                var balance = response;
                lblAmount.Text = Convert.ToDouble(balance).ToString("C");
            }
            catch (Exception)
            {
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        /// <summary>
        /// Returns an empty string when the amount is acceptable, or otherwise the message to
        /// display. A lone "." is caught before parsing, and values such as "0" or "0.00" are
        /// rejected as zero.
        /// </summary>
        string CheckValidation()
        {
            if (string.IsNullOrEmpty(entryDepositAmount.Text))
            {
                return "Please enter amount.";
            }
            else if (entryDepositAmount.Text == ".")
            {
                return "Please enter the valid amount";

            }
            else if (double.Parse(entryDepositAmount.Text) == 0)
            {
                return "Please enter the valid amount";
            }
            return "";
        }

        /// <summary>
        /// Returns true only when the warning was shown, which tells the caller to stop. For
        /// example, with a minimum of 5 and an entry of "3", the message reads "£3.00" and "£5.00"
        /// and the method returns true. If conversion fails, the error is logged and false is
        /// returned, so the caller carries on.
        /// </summary>
        private async Task<bool> DisplayDinnerMinimumBalanceAlertIfRequired(string enteredAmountStr)
        {
            try
            {
                var enteredDepositAmount = Convert.ToDouble(enteredAmountStr, System.Globalization.CultureInfo.InvariantCulture);

                if (Global.ConfigurationData.MCASApplyMinimumDinnerDeposit)
                {
                    if (enteredDepositAmount < Global.ConfigurationData.MCASMinimumDinnerDepositAmount)
                    {
                        var minimumBalanceAmount = Global.ConfigurationData.MCASMinimumDinnerDepositAmount.ToString("F");
                        var enteredAmount = enteredDepositAmount.ToString("F");
                        var errorMessage = "You have entered £"+enteredAmount+". The minimum deposit amount is £"+minimumBalanceAmount+". Please enter an amount of £"+minimumBalanceAmount+" or higher.";
                        await Application.Current.MainPage.DisplayAlert("Warning", errorMessage, Constant.OK_Message);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "DisplayDinnerMinimumBalanceAlertIfRequired failed!");
                return false;
            }
        }

        private async void AddButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // The version check has its own progress show and hide, separate from the later
                // configuration call.
                bool isLatestVersion = await Global.CheckParentAppMinimumVersion();
                DependencyService.Get<IProgressInterface>().Hide();
                if (!isLatestVersion)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "You are not currently using the latest version of the MyChildAtSchool App. Please go to your app store and download the latest version before you can continue to make any online payments", Constant.OK_Message);
                    return;
                }

                string message = CheckValidation();

                var selectedStudentData = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                if (string.IsNullOrEmpty(message))
                {
                    var isItemAlreadyPresent = false;
                    double dinnerMoneyPrice = 0;
                    // The loop looks for the first dinner money item (TypeId 2) that belongs to
                    // the same student.
                    if (Global.cartListing != null && Global.cartListing.Count > 0)
                    {
                        foreach (ProductInCartModel cartItem in Global.cartListing)
                        {
                                if (cartItem.TypeId == 2 && cartItem.StudentId == selectedStudentData.studentID)
                                {
                                    isItemAlreadyPresent = true;
                                    // This is the combined total after the deposit. For example,
                                    // 9000 already in the cart plus 1500 gives 10500, which is
                                    // over the cap, so the item is left unchanged but is still
                                    // counted as present. That prevents a new item from being
                                    // added, and the alert below fires instead.
                                    dinnerMoneyPrice = cartItem.Price + Convert.ToDouble(entryDepositAmount.Text, System.Globalization.CultureInfo.InvariantCulture);
                                    if (dinnerMoneyPrice <= 9999.99)
                                    {
                                        cartItem.ItemId = "0";
                                        cartItem.Price += Convert.ToDouble(entryDepositAmount.Text, System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    LogHelper.LogCartListWillUpdateDinnerItem(cartItem, "DinnerMoneyContentView - AddButton_Clicked");
                                    break;
                                }
                            
                        }
                    }


                    DependencyService.Get<IProgressInterface>().Show("Loading...");
                    var configurationDataAccess = new ConfigurationDataAccess();
                    // This is awaited before the minimum-deposit check below reads the
                    // configuration flags.
                    await configurationDataAccess.CheckWhichOptionsAreEnabled();
                    DependencyService.Get<IProgressInterface>().Hide();

                    if (!isItemAlreadyPresent)
                    {
                        // The minimum deposit applies only when a new dinner item is created;
                        // topping up an existing item skips it.
                        bool isMessageDisplayed = await DisplayDinnerMinimumBalanceAlertIfRequired(entryDepositAmount.Text);
                        if (isMessageDisplayed)
                        {
                            return;
                        }
                        ProductInCartModel cartDetail = new ProductInCartModel();
                        // The global counter is incremented so that each new cart item gets the
                        // next index.
                        Global.cartIndex = Global.cartIndex + 1;
                        cartDetail.Index = Global.cartIndex;
                        cartDetail.ItemId = "0";
                        cartDetail.ProductName = "Dinner Money Deposit for";
                        cartDetail.ProductImage = "";
                        cartDetail.ProductDetail = selectedStudentData.studentName;
                        cartDetail.Price = Convert.ToDouble(entryDepositAmount.Text, System.Globalization.CultureInfo.InvariantCulture);
                        cartDetail.IsItemOfTypeDiningMoney = true;
                        cartDetail.TypeId = 2;
                        cartDetail.StudentId = selectedStudentData.studentID;
                        LogHelper.LogCartListWillAddItem(cartDetail, "DinnerMoneyContentView - AddButton_Clicked");
                        Global.cartListing.Add(cartDetail);
                    }

                    // For a new item, dinnerMoneyPrice stays at 0, so this alert only fires on a
                    // top-up that would go over 9999.99. The text filter already limits a single
                    // entry to four whole digits.
                    if (dinnerMoneyPrice > 9999.99)
                    {
                        await Application.Current.MainPage.DisplayAlert(" ", "Dinner money cannot be more than 9999.99", Constant.OK_Message);
                    }
                    else
                    {
                        // The badge shows the number of cart entries, not the total amount.
                        Global.bottomBarPage.Children[2].SetBadgeCount(0);
                        Global.bottomBarPage.Children[2].SetBadgeCount(Global.cartListing.Count);
                        Global.bottomBarPage.CurrentPage = Global.bottomBarPage.Children[2];
                    }
                }
                else
                {
                    // This alert is not awaited, so the handler continues on to its finally block
                    // straight away.
                    Application.Current.MainPage.DisplayAlert(" ", message, "OK");
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("", ex.Message, "OK");
            }
            finally
            {
                // The indicator is hidden again here to cover early returns and exceptions that
                // occur between a Show and its Hide.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        private void BackButtonPressed(object sender, EventArgs e)
        {
            // Going back replaces the product page's content with a freshly built listing view.
            Global.ProductPage.Content = new ProductListingContentView();
        }
    }
}
