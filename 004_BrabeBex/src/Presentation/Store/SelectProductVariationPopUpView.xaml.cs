/*
 * A popup that lets the user pick a product variation, type a custom amount, or choose between
 * deposit, full and part payment, and then adds or updates the matching row in the shared
 * Global.cartListing. The constructor decides which panel is shown from the passed variations and
 * the product's PriceOption. Item_Clicked records the chosen variation in each variation's Image
 * string, and AddItemToBasket later reads that string back. EntryPriceAmount_TextChanged keeps the
 * typed amount in a restricted numeric shape, and PartPaySelected switches the instalment panel to
 * amount entry. AddItemToBasket checks the app version, the amount range, the account and stock
 * limits, merges into an existing cart row or appends a new ProductInCartModel, refreshes the cart
 * badge and closes the popup.
 */
using BottomBar.XamarinForms;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Serilog;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.Store;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectProductVariationPopUpView : PopupPage
    {
        /// <summary>
        /// Guard that makes AddItemToBasket return at once while it is already running, because
        /// overlapping awaits from repeated taps would otherwise add to the cart twice.
        /// </summary>
        bool _isBusy;
        /// <summary>
        /// Replaced by the constructor argument in the second constructor; the parameterless
        /// constructor keeps this empty instance.
        /// </summary>
        ProductDetailListingModel _selectedProduct = new ProductDetailListingModel();
        /// <summary>
        /// Bound to the variations list; each item's Image value also works as its selection
        /// marker. It is null when the page is built without variations.
        /// </summary>
        ObservableCollection<ProductVariationDetailModel> _productVariations = new ObservableCollection<ProductVariationDetailModel>();
        /// <summary>
        /// Only builds the XAML, so both fields keep their default empty instances.
        /// </summary>
        public SelectProductVariationPopUpView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exactly one branch runs: a non-null variations collection takes precedence over
        /// PriceOption, then 2 (typed amount), then 3 (deposit or full payment), and anything else
        /// shows the empty label.
        /// </summary>
        public SelectProductVariationPopUpView(ProductDetailListingModel product, ObservableCollection<ProductVariationDetailModel> variations = null)
        {
            InitializeComponent();

            _selectedProduct = product;
            _productVariations = variations;

            if (variations != null)
            {
                lblTitle.Text = _selectedProduct.ProductName + " - Variations";
                variationOptionListView.IsVisible = true;
                btnAdd.IsVisible = true;
                variationOptionListView.ItemsSource = _productVariations;
            }
            else if (_selectedProduct.PriceOption == 2)
            {
                lblTitle.Text = _selectedProduct.ProductName;
                // "C" formats with the current culture's currency, so a min of 5 and a max of 20
                // shows as "Enter a price between £5.00 - £20.00" under a UK culture.
                lblPriceRange.Text = "Enter a price between " + _selectedProduct.PriceOptionMin.ToString("C") + " - " + _selectedProduct.PriceOptionMax.ToString("C");
                // The input filter is attached only here and in PartPaySelected, the two paths
                // where an amount can be typed.
                entryPriceAmount.TextChanged += EntryPriceAmount_TextChanged;
                priceOptionStack.IsVisible = true;
                btnAdd.IsVisible = true;
            }
            else if (_selectedProduct.PriceOption == 3)
            {
                lblTitle.Text = _selectedProduct.ProductName;

                // For part-pay products the deposit button is relabelled "Part-Pay" and opens
                // amount entry instead of adding to the basket.
                if (_selectedProduct.IsPartPay)
                {
                    lblInstalment.Text = "You can choose to pay the full amount or pay it off over time.";
                    lblInstalment.HorizontalTextAlignment = TextAlignment.Center;
                    btnDeposit.Text = "Part-Pay";
                    btnDeposit.Clicked += PartPaySelected;
                    btnDeposit.CommandParameter = "PartPay";
                }
                else
                {
                    // Without part-pay the deposit button adds straight to the basket;
                    // AddItemToBasket treats a CommandParameter of "Deposit" as a deposit row and
                    // uses any other value as a name suffix.
                    btnDeposit.Clicked += AddItemToBasket;
                }

                btnDeposit.IsVisible = true;
                btnPayFull.IsVisible = true;
                instalmentOptionStack.IsVisible = true;
            }
            else
            {
                lblEmpty.IsVisible = true;
            }
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection removes the row highlight; the chosen variation is tracked
            // through Item_Clicked instead.
            variationOptionListView.SelectedItem = null;
        }

        void Item_Clicked(Object sender, EventArgs e)
        {
            // The button's CommandParameter carries a ProductVariationID. It is compared as a
            // string with each variation's ID, so the matching variation is marked selected and
            // every other one deselected.
            var button = (Button)sender;
            for (int i = 0; i < _productVariations.Count; i++)
            {
                if (_productVariations[i].ProductVariationID.ToString() == button.CommandParameter.ToString())
                {
                    // AddItemToBasket finds the chosen variation by this exact image name, so the
                    // two strings must stay identical.
                    _productVariations[i].Image = "Message_selected.png";
                }
                else
                {
                    _productVariations[i].Image = "Message_Deselected.png";
                }
            }

            // Add stays disabled until a variation has been clicked at least once.
            btnAdd.IsEnabled = true;
            btnAdd.BackgroundColor = Color.FromHex("#17D423");
        }

        /// <summary>
        /// Assigning entryPriceAmount.Text inside this handler raises TextChanged again, so each
        /// correction is re-checked against the new text. Together the steps allow digits and at
        /// most one dot, at most two decimal places, and at most four whole digits (largest
        /// 9999.99).
        /// </summary>
        void EntryPriceAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue.Contains("-"))
                {
                    // A minus sign makes the handler drop the final character of the current text.
                    entryPriceAmount.Text = entryPriceAmount.Text.Remove(entryPriceAmount.Text.Length - 1);
                }

                // Strips everything except digits and dots, for example "1a2" becomes "12".
                // e.NewTextValue still holds the unfiltered text for the rest of this call, and
                // the nested TextChanged call checks the filtered text.
                if (!Regex.IsMatch(e.NewTextValue, "^[0-9.]+$", RegexOptions.CultureInvariant))
                    entryPriceAmount.Text = Regex.Replace(e.NewTextValue, "[^0-9.]", string.Empty);

                if (e.NewTextValue.Contains("."))
                {
                    string[] decimalAmount = e.NewTextValue.Split('.');
                    // More than one dot gives three or more parts, for example "1.2." splits into
                    // "1", "2" and "", so the last character is dropped.
                    if (decimalAmount.Length > 2)
                    {
                        entryPriceAmount.Text = entryPriceAmount.Text.Remove(entryPriceAmount.Text.Length - 1);
                    }
                    else if (decimalAmount[1].Length > 2)
                    {
                        entryPriceAmount.Text = entryPriceAmount.Text.Remove(entryPriceAmount.Text.Length - 1);
                    }
                    else if (decimalAmount[0].Length > 4)
                    {
                        // A whole part longer than four digits next to a dot restores the previous
                        // text rather than trimming the end, because the extra digit may have been
                        // inserted before the dot.
                        entryPriceAmount.Text = e.OldTextValue;
                    }
                }
                else if (entryPriceAmount.Text.Length > 4)
                {
                    entryPriceAmount.Text = entryPriceAmount.Text.Remove(entryPriceAmount.Text.Length - 1);
                }

                // Add is enabled for any non-empty text. The min/max range is not checked here;
                // AddItemToBasket checks it when Add is tapped.
                if (!string.IsNullOrEmpty(e.NewTextValue))
                {
                    btnAdd.IsEnabled = true;
                    btnAdd.BackgroundColor = Color.FromHex("#17D423");
                    lblRangeValidation.IsVisible = false;
                }
                else
                {
                    btnAdd.IsEnabled = false;
                    btnAdd.BackgroundColor = Color.LightGray;
                }
            }
            catch (Exception exe)
            {
                // Any exception is only written to the console, and the entry keeps whatever text
                // it had.
                Console.WriteLine(exe);
            }
        }

        /// <summary>
        /// The sender's CommandParameter drives everything: "Add" means a typed amount or part
        /// payment, "Deposit" means a deposit, and any value is also wrapped as " (value)" for row
        /// names. Rows are matched per product and per student.
        /// </summary>
        async void AddItemToBasket(object sender, EventArgs e)
        {
            try
            {
                // A second tap while a previous call is still awaiting returns here without
                // touching the cart.
                if (_isBusy)
                {
                    return;
                }

                _isBusy = true;

                // The version check comes before any cart change. On failure the user is alerted,
                // the popup closes and the busy flag is cleared.
                bool isVersionLatest = await Global.CheckParentAppMinimumVersion();
                if (isVersionLatest == false)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", "You are not currently using the latest version of the MyChildAtSchool App. Please go to your app store and download the latest version before you can continue to make any online payments", Constant.OK_Message);
                    await PopupNavigation.PopAsync();
                    _isBusy = false;
                    return;
                }

                var button = (Button)sender;
                // A null CommandParameter makes ToString throw, and the catch at the end logs it.
                string parameter = button.CommandParameter.ToString();

                // The range check applies only to typed amounts. With a min of 5 and a max of 20,
                // entering 25 shows "Please enter a value between 5.00 and 20.00" and leaves the
                // popup open so the user can correct it.
                if (_selectedProduct.IsPartPay || _selectedProduct.PriceOption == 2)
                {
                    if (parameter == "Add")
                    {
                        var amount = Convert.ToDouble(entryPriceAmount.Text);
                        if (amount < _selectedProduct.PriceOptionMin || amount > _selectedProduct.PriceOptionMax)
                        {
                            var min = _selectedProduct.PriceOptionMin.ToString("0.00");
                            var max = _selectedProduct.PriceOptionMax.ToString("0.00");
                            var message = "Please enter a value between " + min + " and " + max;

                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(" ", message, "OK");

                            _isBusy = false;

                            return;
                        }
                    }
                }

                // The cart rows' StudentId and ProductDetail come from this stored student.
                SelectChildModel studentInfo = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                ProductVariationDetailModel selectedVariation = new ProductVariationDetailModel();
                bool isItemAlreadyPresent = false;
                double productCount = 0;
                // For example, a parameter of "Deposit" gives " (Deposit)", which is later
                // appended to the product name.
                string instalment = " (" + parameter + ")";
                bool Isdeposit = parameter == "Deposit" ? true : false;

                // Copies the variation marked selected by Item_Clicked. If none is marked,
                // selectedVariation keeps its default ID, price and quantity; if several are
                // marked, the last one wins.
                if (_selectedProduct.HasVariations)
                {
                    foreach (ProductVariationDetailModel variation in _productVariations)
                    {
                        if (variation.Image == "Message_selected.png")
                        {
                            selectedVariation.ProductVariationID = variation.ProductVariationID;
                            selectedVariation.Name = variation.Name;
                            selectedVariation.Price = variation.Price;
                            selectedVariation.Quantity = variation.Quantity;
                        }
                    }
                }

                // Limit checks and merging happen only when the cart already has rows; otherwise a
                // new row is created below.
                if (Global.cartListing != null && Global.cartListing.Count > 0)
                {
                    try
                    {
                        // A PerStudentLimit of zero or less means no limit. With a limit of 2 and
                        // 2 of this product already in the account, the user is alerted and the
                        // popup closes without adding anything.
                        int accountProdCount = Global.numberOfProductsInAccount(_selectedProduct.ProductID.ToString());

                        if (accountProdCount >= _selectedProduct.PerStudentLimit && _selectedProduct.PerStudentLimit > 0)
                        {
                            Log.Logger.ForContext<SelectProductVariationPopUpView>()
                                      .ForContext("TotalItemCountInAccount", accountProdCount)
                                      .ForContext("SelectedProductID", _selectedProduct.ProductID)
                                      .ForContext("AccountLimit", _selectedProduct.PerStudentLimit)
                                      .Information("Total number of products exceeded account limit!");

                            // The third tab's badge is reset and then set to the number of cart
                            // rows, not the sum of their ProductCount values.
                            Global.bottomBarPage.Children[2].SetBadgeCount(0);
                            Global.bottomBarPage.Children[2].SetBadgeCount(Global.cartListing.Count);

                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(" ", "You've reached the maximum amount you can purchase.", Constant.OK_Message);
                            await PopupNavigation.PopAsync();

                            _isBusy = true;

                            return;
                        }
                    }
                    catch (Exception exe)
                    {
                        // A failed limit check is logged, and the stock and merge checks below
                        // still run.
                        Log.Logger.Error(exe, "Check account limit failed!");
                        _isBusy = true;
                    }

                    // Sums ProductCount over every row of this product for all students, and an
                    // AvailableQuantity of -1 means unlimited. With stock 3 and rows counting 1
                    // and 2 the total is 3, so nothing is added and the final alert fires.
                    var countOfItemType = Global.cartListing.Where(x => x.ItemId == _selectedProduct.ProductID.ToString()).Sum(z => z.ProductCount);
                    if (countOfItemType >= _selectedProduct.AvailableQuantity && _selectedProduct.AvailableQuantity != -1)
                    {
                        isItemAlreadyPresent = true;
                        productCount = countOfItemType;
                    }

                    if (_selectedProduct.HasVariations)
                    {
                        // The same stock check for the chosen variant, against the variation's own
                        // Quantity.
                        var countOfVariant = Global.cartListing.Where(x => x.ProductVariantID == selectedVariation.ProductVariationID).Sum(y => y.ProductCount);
                        if (countOfVariant >= selectedVariation.Quantity)
                        {
                            isItemAlreadyPresent = true;
                            productCount = countOfVariant;
                        }
                    }

                    if (!isItemAlreadyPresent)
                    {
                        foreach (var cartObject in Global.cartListing)
                        {
                            // For a non-variation product this student already has, a match where
                            // either side is a part payment, typed amount or deposit is resolved
                            // here. Under PriceOption 2 an equal price bumps the count and
                            // scanning continues; otherwise "Item already in basket" is shown and
                            // scanning stops.
                            if (cartObject.ItemId == _selectedProduct.ProductID.ToString() && cartObject.StudentId == studentInfo.studentID && !_selectedProduct.HasVariations)
                            {
                                if (cartObject.IsPartPaySelected || parameter.Equals("Add") || cartObject.IsDeposit || Isdeposit)
                                {
                                    // Prices are compared as decimals, so a row at 10.5 matches an
                                    // entry of "10.50".
                                    if (_selectedProduct.PriceOption == 2 && (decimal)cartObject.Price == (Convert.ToDecimal(entryPriceAmount.Text)))
                                    {
                                        isItemAlreadyPresent = true;
                                        cartObject.ProductCount += 1;
                                        LogHelper.LogCartListWillUpdateProductItem(cartObject, "SelectProductVariationPopUpView - AddItemToBasket");
                                        continue;
                                    }
                                    else
                                    {
                                        isItemAlreadyPresent = true;
                                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Item already in basket", "OK");
                                        break;
                                    }
                                }
                            }

                            // When this row's part-payment type differs from the request's, the
                            // row is skipped as long as a row of the requested type exists for
                            // this product and student. That lets the scan reach the matching row
                            // instead.
                            if (_selectedProduct.IsPartPay)
                            {
                                var isAddPayment = parameter == "Add";

                                if (isAddPayment != cartObject.IsPartPaySelected)
                                {
                                    if (isAddPayment)
                                    {
                                        var updatedCartObject = Global.cartListing.FirstOrDefault(i => i.IsPartPay == true && i.IsPartPaySelected == true && i.ItemId == _selectedProduct.ProductID.ToString() && i.StudentId == studentInfo.studentID);

                                        if (updatedCartObject != null)
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        var updatedCartObject = Global.cartListing.FirstOrDefault(i => i.IsPartPay == true && i.IsPartPaySelected == false && i.ItemId == _selectedProduct.ProductID.ToString() && i.StudentId == studentInfo.studentID);

                                        if (updatedCartObject != null)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }

                            // Three ways to match: the same variant for variation products; the
                            // same deposit flag for plain non-part-pay products on a non-"Add"
                            // request; or the same price as the typed amount for non-variation
                            // products.
                            bool isSameProduct = cartObject.ItemId == _selectedProduct.ProductID.ToString() && ((cartObject.ProductVariantID == selectedVariation.ProductVariationID && _selectedProduct.HasVariations) || (cartObject.IsDeposit == Isdeposit && !_selectedProduct.HasVariations && instalment != " (Add)" && !_selectedProduct.IsPartPay) || (!_selectedProduct.HasVariations && cartObject.Price == Convert.ToDouble(entryPriceAmount.Text)));
                            // A part-pay row matches when its typed-amount flag equals whether
                            // this request is "Add".
                            bool isSamePartPayment = _selectedProduct.IsPartPay && cartObject.ItemId == _selectedProduct.ProductID.ToString() && cartObject.IsPartPaySelected == (parameter == "Add");
                            bool isSameStudent = cartObject.StudentId == studentInfo.studentID;

                            if ((isSameProduct || isSamePartPayment) && isSameStudent)
                            {
                                isItemAlreadyPresent = true;
                                // productCount keeps the value before any increment. With a limit
                                // of 3 and a row at 2, the count becomes 3 but no alert is shown;
                                // the alert comes only on the next attempt.
                                productCount = cartObject.ProductCount;

                                // Refreshes the row's stock figure from the product or the chosen
                                // variant.
                                cartObject.ProductAvailableQuantity = _selectedProduct.HasVariations ? selectedVariation.Quantity : _selectedProduct.AvailableQuantity;

                                // A row already at the per-student limit is left unchanged, and
                                // the final check shows the maximum alert.
                                if (cartObject.ProductCount >= _selectedProduct.PerStudentLimit && _selectedProduct.PerStudentLimit > 0)
                                {
                                    break;
                                }

                                if (cartObject.IsPartPaySelected && !_selectedProduct.HasVariations)
                                {
                                    // Part-payment rows get their price replaced instead of their
                                    // count raised: the typed amount for "Add", otherwise
                                    // PriceOptionMin.
                                    cartObject.Price = parameter == "Add" ? Convert.ToDouble(entryPriceAmount.Text) : _selectedProduct.PriceOptionMin;
                                    break;
                                }

                                // Row counts are capped at 99; a row at 99 is matched but not
                                // incremented.
                                if (cartObject.ProductCount < 99 )
                                {
                                    cartObject.ProductCount += 1;
                                    LogHelper.LogCartListWillUpdateProductItem(cartObject, "SelectProductVariationPopUpView - AddItemToBasket");
                                }
                                break;
                            }
                        }
                    }

                }

                // No row matched, so a new one is built. Name and price use the same priority:
                // variations, then part-pay, then PriceOption 3, then the typed amount.
                if (!isItemAlreadyPresent)
                {
                    double productPrice = 0;

                    string productName = _selectedProduct.ProductName;

                    if (_selectedProduct.HasVariations)
                    {
                        productName = _selectedProduct.ProductName + " (" + selectedVariation.Name + ")";
                    }
                    else if (_selectedProduct.IsPartPay)
                    {
                        productName += parameter == "Add" ? " (Part Payment)" : instalment;
                    }
                    else if (_selectedProduct.PriceOption == 3)
                    {
                        productName = productName + instalment;
                    }

                    if (_selectedProduct.HasVariations)
                    {
                        productPrice = selectedVariation.Price;
                    }
                    else if (_selectedProduct.IsPartPay)
                    {
                        // The part-pay full price uses PriceOptionMax, while the PriceOption 3
                        // full price below uses PriceOptionMin.
                        productPrice = parameter == "Add" ? Convert.ToDouble(entryPriceAmount.Text) : _selectedProduct.PriceOptionMax;
                    }
                    else if (_selectedProduct.PriceOption == 3)
                    {
                        productPrice = Isdeposit ? _selectedProduct.Deposit : _selectedProduct.PriceOptionMin;
                    }
                    else
                    {
                        productPrice = Convert.ToDouble(entryPriceAmount.Text);
                    }

                    // Index comes from the shared Global.cartIndex counter, incremented before
                    // use. A product without variations stores the default variant ID.
                    var item = new ProductInCartModel
                    {
                        Index = ++Global.cartIndex,
                        ItemId = _selectedProduct.ProductID.ToString(),
                        ProductName = productName,
                        ProductImage = _selectedProduct.ProductImage,
                        ProductDetail = studentInfo.studentName,
                        Price = productPrice,
                        IsOfflinePaymentEnabled = _selectedProduct.IsOfflinePaymentEnabled,
                        ProductCount = 1,
                        IsItemOfTypeProduct = true,
                        TypeId = 1,
                        ProductVariantID = selectedVariation.ProductVariationID,
                        IsDeposit = Isdeposit,
                        ProductAvailableQuantity = _selectedProduct.HasVariations ? selectedVariation.Quantity : _selectedProduct.AvailableQuantity,
                        StudentId = studentInfo.studentID,
                        IsPartPay = _selectedProduct.IsPartPay,
                        PerStudentLimit = _selectedProduct.PerStudentLimit,
                        IsPartPaySelected = parameter == "Add" ? true : false
                    };

                    LogHelper.LogCartListWillAddItem(item, "SelectProductPopUpView - AddItemToBasket");

                    Global.cartListing.Add(item);
                }

                Global.bottomBarPage.Children[2].SetBadgeCount(0);
                Global.bottomBarPage.Children[2].SetBadgeCount(Global.cartListing.Count);

                // The popup closes before the limit alert, so the alert appears over the main
                // page.
                await PopupNavigation.PopAsync();

                // productCount stays zero when a new row was added, so this alert fires only when
                // an existing row or the stock total had already reached a limit.
                if (productCount > 99
                    || productCount >= _selectedProduct.AvailableQuantity && _selectedProduct.AvailableQuantity != -1
                    || (_selectedProduct.HasVariations && productCount >= selectedVariation.Quantity)
                    || productCount >= _selectedProduct.PerStudentLimit && _selectedProduct.PerStudentLimit > 0)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(" ", "You've reached the maximum amount you can purchase.", Constant.OK_Message);
                }

                _isBusy = true;
            }
            catch (Exception exe)
            {
                // Failures are logged through Serilog; if the failure happens before PopAsync, the
                // popup stays open.
                Log.Logger.Error(exe, "AddItemToBasket failed!");

                _isBusy = true;
            }
        }

        /// <summary>
        /// Replaces the deposit/full choice with amount entry. The range text mentions only the
        /// full amount unless PriceOptionMin is positive, and then it shows both bounds.
        /// </summary>
        private void PartPaySelected(object sender, EventArgs e)
        {
            btnDeposit.IsVisible = false;
            btnPayFull.IsVisible = false;
            instalmentOptionStack.IsVisible = false;

            lblPriceRange.Text = "Enter the amount you would like to pay, up to the full amount (" + _selectedProduct.PriceOptionMin.ToString("C") + ")";

            if(_selectedProduct.PriceOptionMin > 0)
            {
                var min = _selectedProduct.PriceOptionMin.ToString("0.00");
                var max = _selectedProduct.PriceOptionMax.ToString("0.00");
                // Uses a fixed pound sign instead of the culture format, so a min of 5 and a max
                // of 50 reads "between £5.00 and £50.00".
                lblPriceRange.Text = "Enter the amount you would like to pay between £" + min + " and £" + max;
            }

            lblInstalment.HorizontalTextAlignment = TextAlignment.Center;
            entryPriceAmount.TextChanged += EntryPriceAmount_TextChanged;
            btnAdd.Margin = new Thickness(10, 20, 10, 10);
            priceOptionStack.IsVisible = true;
            // Add submits through AddItemToBasket, where a CommandParameter of "Add" selects the
            // typed-amount part-payment path and its range check.
            btnAdd.IsVisible = true;
        }
    }
}
