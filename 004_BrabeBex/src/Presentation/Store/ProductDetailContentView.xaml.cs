/*
 * Shows one store product's details and lets the user put it in the shared basket held in
 * Global.cartListing. The constructor fills the labels and, from the product's pricing type,
 * attaches one of two add-to-basket handlers. Products with variations or price options 2 and 3 go
 * through a selection popup. Fixed-price products are added or merged here, subject to per-student
 * and stock limits. Both handlers share the _isBusy flag and the consent prompt, and they refresh
 * the basket badge on the third bottom-bar tab.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Serilog;
using BrabeBex.CustomViews;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.Store;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using BottomBar.XamarinForms;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDetailContentView : ContentView
    {
        /// <summary>
        /// Blocks a second add-to-basket run while an awaited one is still open, for example after
        /// a double tap. Every exit path of both handlers sets it back to false.
        /// </summary>
        private bool _isBusy = false;

        /// <summary>
        /// The constructor replaces this placeholder. Both handlers and the consent check read it.
        /// </summary>
        private ProductDetailListingModel _selectedModel = new ProductDetailListingModel();

        #region Constructor

        /// <summary>
        /// The pricing branches are checked in order, so HasVariations wins over PriceOption. Only
        /// the final branch shows the short price label and wires the direct add handler. Every
        /// other branch wires the popup-based handler.
        /// </summary>
        public ProductDetailContentView(ProductDetailListingModel selectedMOdel)
        {
            InitializeComponent();

            _selectedModel = selectedMOdel;
            imageProduct.Source = selectedMOdel.ProductImage;
            headingLabel.Text = selectedMOdel.ProductName;
            lblProductName.Text = selectedMOdel.ProductName;
            if (selectedMOdel.HasVariations)
            {
                lblProductPriceLong.IsVisible = true;
                lblProductPriceLong.Text = selectedMOdel.ProductVariationPricing;
                btnAddToBasket.Clicked += ProductVariationAddToBasketButtonClicked;
            }
            else if (selectedMOdel.PriceOption == 2)
            {
                lblProductPriceLong.IsVisible = true;
                // Option 2 shows a range, for example "£5.00 to £10.00" when the culture is UK.
                // The "C" format follows the current culture, unlike the hard-coded "£" in the
                // fixed-price branch.
                lblProductPriceLong.Text = selectedMOdel.PriceOptionMin.ToString("C") + " to " + selectedMOdel.PriceOptionMax.ToString("C");
                btnAddToBasket.Clicked += ProductVariationAddToBasketButtonClicked;
            }
            else if (selectedMOdel.PriceOption == 3)
            {
                lblProductPriceLong.IsVisible = true;
                // For instalment items, part-pay shows the maximum price and a part-pay note.
                // Otherwise it shows the minimum price followed by the deposit amount.
                var firstPrice = selectedMOdel.IsPartPay ? selectedMOdel.PriceOptionMax.ToString("C") : selectedMOdel.PriceOptionMin.ToString("C");
                lblProductPriceLong.Text = firstPrice + " in instalments " + Environment.NewLine
                    + (selectedMOdel.IsPartPay ? "Part-pay is enabled for this item" : "(Deposit: " + selectedMOdel.Deposit.ToString("C") + ")");
                btnAddToBasket.Clicked += ProductVariationAddToBasketButtonClicked;
            }
            else
            {
                lblProductPrice.IsVisible = true;
                lblProductPrice.Text = "£" + selectedMOdel.PriceOptionMin.ToString("0.00");
                btnAddToBasket.Clicked += AddToBasketButtonClicked;
            }
            lblProductDetail.Text = selectedMOdel.ProductDescription;

            #region Button Actions

            btnBack.Clicked += BackButtonClicked;
            btnRight.Clicked += CartButtonClicked;
            // The badge is set once, from the basket count at construction time.
            btnRight.BadgeText = Global.cartListing.Count.ToString();
            #endregion

            btnAddToBasket.HeightRequest = 50;

            //Setting UI Based on Platform
            SetOSLevelProperties();
        }

        #endregion

        #region Setting UI Based on Platform

        /// <summary>
        /// Applies the iOS bar look (light, 44 high, centred title) or the other-platform look
        /// (coloured, 56 high, left-aligned title). The back-image margin is only set on the
        /// non-iOS path.
        /// </summary>
        private void SetOSLevelProperties()
        {
            if(Device.RuntimePlatform == "iOS")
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
                this.imgBack.Margin = new Thickness(20,0,0,0);
            }
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// Navigates by swapping the content of the shared product page rather than pushing a page.
        /// </summary>
        private void CartButtonClicked(object sender, EventArgs e)
        {
            Global.ProductPage.Content = new CartListingContentView();
        }
        private void BackButtonClicked(object sender, EventArgs e)
        {
            Global.ProductPage.Content = new ProductListingContentView();
        }
        /// <summary>
        /// Handles products with variations or price options 2 and 3. It does not add to the basket
        /// itself; it opens SelectProductVariationPopUpView after the duplicate and consent checks.
        /// </summary>
        private async void ProductVariationAddToBasketButtonClicked(object sender, EventArgs e)
        {
            try
            {

                if (_isBusy)
                    return;

                _isBusy = true;

                var studentInfo = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                // The extra conditions mean a match is only possible when the product has no
                // variations and PriceOption is not 2. Among the products wired to this handler,
                // that leaves option 3 items.
                var itemInCart = Global.cartListing.FirstOrDefault(p => p.ItemId == this._selectedModel.ProductID.ToString() && p.StudentId == studentInfo.studentID
                && this._selectedModel.PriceOption != 2 && !this._selectedModel.HasVariations);

                if(itemInCart != null)
                {
                    // An existing line in deposit or part-pay mode cannot be added again. Other
                    // matching lines fall through to the popup.
                    if(itemInCart.IsDeposit || itemInCart.IsPartPaySelected)
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Item already in basket", "OK");
                        _isBusy = false;
                        return;
                    }
                }

                // A declined consent, or a failure inside the prompt, ends the handler with
                // nothing opened.
                var consentGranted = await CheckConsentRequired();

                if(!consentGranted)
                {
                    _isBusy = false;
                    return;
                }

                if (_selectedModel.HasVariations)
                {
                    // The progress indicator is hidden on success, and by the catch if the fetch
                    // throws.
                    DependencyService.Get<IProgressInterface>().Show("Loading...");

                    // Variation details are fetched for this product and the selected student,
                    // then handed to the popup.
                    ObservableCollection<ProductVariationDetailModel> productVariationDetailList = await new StoreDataAccess().GetProductVariationDetails(_selectedModel.ProductID, studentInfo.studentID);

                    DependencyService.Get<IProgressInterface>().Hide();
                    await PopupNavigation.PushAsync(new SelectProductVariationPopUpView(_selectedModel, productVariationDetailList));
                }
                else if(_selectedModel.PriceOption == 2 || _selectedModel.PriceOption == 3)
                {
                    // Price-option items open the same popup without a variation list.
                    await PopupNavigation.PushAsync(new SelectProductVariationPopUpView(_selectedModel, null));
                }
                _isBusy = false;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "ProductVariationAddToBasketButtonClicked failed!");
                // Hides the loading indicator in case the fetch threw while it was showing.
                DependencyService.Get<IProgressInterface>().Hide();
                _isBusy = false;
            }

        }

        /// <summary>
        /// Adds a fixed-price product for the selected student, or increments its existing basket
        /// line. The steps run in order: version check, student check, consent, limit checks, merge
        /// or add, badge refresh, then pop the page.
        /// </summary>
        private async void AddToBasketButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (_isBusy)
                    return;

                _isBusy = true;

                #region Parent App Minimum Version Check

                // An outdated app version stops the add before anything in the basket is touched.
                var isMinimumVersionCheckPassed = await Global.CheckParentAppMinimumVersion();
                if (!isMinimumVersionCheckPassed)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "You are not currently using the latest version of the MyChildAtSchool App. Please go to your app store and download the latest version before you can continue to make any online payments", Constant.OK_Message);
                    _isBusy = false;
                    return;
                }

                #endregion

                // This guard sits before deserialisation, so a missing student selection ends with
                // an alert and no basket change.
                if (string.IsNullOrEmpty(Settings.SelectedStudentInformation))
                {
                    await Application.Current.MainPage.DisplayAlert("", "Selected Student Information is empty", "OK");
                    _isBusy = false;
                    return;
                }

                var studentInfo = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                bool isItemAlreadyPresent = false;
                // Holds the matching line's count as it was before any increment. It stays 0 when
                // no line matches.
                var productCount = 0.0;

                var consentGranted = await CheckConsentRequired();

                if (!consentGranted)
                {
                    _isBusy = false;
                    return;
                }

                // The limit and merge checks only run when the basket already has items. Otherwise
                // the code goes straight to adding a new line with a count of 1 when stock allows.
                if (Global.cartListing != null && Global.cartListing.Count > 0)
                {
                    #region Check For Account Limit

                    try
                    {
                        // Counts this product across the whole account, not just for this student.
                        var totalItemCountInAccount = Global.numberOfProductsInAccount(this._selectedModel.ProductID.ToString());

                        // PerStudentLimit 0 or below and AvailableQuantity -1 each skip their
                        // test. Example: limit 2 with 2 already counted blocks the add. Stock 3
                        // with 3 counted blocks it too, because 3 + 1 > 3.
                        if ((totalItemCountInAccount >= this._selectedModel.PerStudentLimit && this._selectedModel.PerStudentLimit > 0) 
                            || (totalItemCountInAccount + 1 > this._selectedModel.AvailableQuantity && this._selectedModel.AvailableQuantity != -1))
                        {
                            //Log Trigger Account 
                            Log.Logger.ForContext<ProductDetailContentView>()
                                .ForContext("TotalItemCountInAccount", totalItemCountInAccount)
                                .ForContext("SelectedProductID", this._selectedModel.ProductID)
                                .ForContext("AccountLimit", this._selectedModel.PerStudentLimit)
                                .Information("Total number of products exceeded account limit!");

                            #region Setting BadgeCount

                            // Setting the badge to 0 before the real count forces the bar to
                            // redraw even when the count is unchanged.
                            Global.bottomBarPage.Children[2].SetBadgeCount(0);
                            Global.bottomBarPage.Children[2].SetBadgeCount(Global.cartListing.Count);
                            #endregion

                            await Application.Current.MainPage.DisplayAlert(" ", "You've reached the maximum amount you can purchase.", Constant.OK_Message);
                            // Leaves the detail page after the limit alert, with the basket
                            // unchanged.
                            await Navigation.PopAsync();
                            _isBusy = false;

                            return;
                        }

                    }
                    catch (Exception EX)
                    {
                        // A failed limit check is logged and execution continues to the merge loop
                        // below.
                        Log.Logger.Error(EX, "Check account limit failed!");
                        _isBusy = false;
                    }
                    #endregion

                    // The loop does not stop after a match, so every line with this product and
                    // student is examined.
                    foreach (ProductInCartModel item in Global.cartListing)
                    {
                        if (item.ItemId == this._selectedModel.ProductID.ToString()
                            && item.StudentId == studentInfo.studentID)
                        {
                            isItemAlreadyPresent = true;
                            productCount = item.ProductCount;
                            item.ProductAvailableQuantity = this._selectedModel.AvailableQuantity;

                            // && binds tighter than ||, so each stock or limit test applies only
                            // when its value is active. Example: count 5 with PerStudentLimit 5
                            // breaks without incrementing.
                            if (item.ProductCount > 99 || item.ProductCount >= this._selectedModel.AvailableQuantity
                                && this._selectedModel.AvailableQuantity != -1 || item.ProductCount >= this._selectedModel.PerStudentLimit && this._selectedModel.PerStudentLimit > 0)
                            {
                                break;
                            }
                            else
                            {
                                item.ProductCount = item.ProductCount + 1;
                                LogHelper.LogCartListWillUpdateClubItem(item, nameof(ProductDetailContentView) + " - " + nameof(AddToBasketButtonClicked));
                            }
                        }
                    }
                }
                // A new line is only created when no matching line was found and stock is at least
                // 1 or unlimited (-1).
                if (!isItemAlreadyPresent && (this._selectedModel.AvailableQuantity >= 1 || this._selectedModel.AvailableQuantity == -1))
                {
                    ProductInCartModel productInCart = new ProductInCartModel();

                    // The global index is bumped first, so each new line takes the next value.
                    Global.cartIndex++;

                    productInCart.Index = Global.cartIndex;
                    productInCart.ItemId = this._selectedModel.ProductID.ToString();
                    productInCart.ProductName = this._selectedModel.ProductName;
                    productInCart.ProductImage = this._selectedModel.ProductImage;
                    productInCart.ProductDetail = this._selectedModel.ProductDescription;
                    productInCart.Price = this._selectedModel.PriceOptionMin;
                    productInCart.IsOfflinePaymentEnabled = this._selectedModel.IsOfflinePaymentEnabled;
                    productInCart.ProductCount = 1;
                    productInCart.IsItemOfTypeProduct = true;
                    // Marks the line as a plain product, as opposed to the variation or
                    // price-option lines the popup produces.
                    productInCart.TypeId = 1;
                    productInCart.ProductAvailableQuantity = this._selectedModel.AvailableQuantity;
                    productInCart.StudentId = studentInfo.studentID;
                    productInCart.PerStudentLimit = this._selectedModel.PerStudentLimit;

                    LogHelper.LogCartListWillAddItem(productInCart, nameof(ProductDetailContentView) + " - " + nameof(AddToBasketButtonClicked));

                    Global.cartListing.Add(productInCart);
                }

                #region Show Badge
                Global.bottomBarPage.Children[2].SetBadgeCount(0);
                Global.bottomBarPage.Children[2].SetBadgeCount(Global.cartListing.Count);
                #endregion

                // Uses the pre-increment count, so the alert appears when the existing line was
                // already capped. With AvailableQuantity 0 and no existing line, 0 >= 0 triggers
                // the alert and no line is added.
                if (productCount > 99 || productCount >= this._selectedModel.AvailableQuantity
                    && this._selectedModel.AvailableQuantity != -1 || productCount >= this._selectedModel.PerStudentLimit && this._selectedModel.PerStudentLimit > 0)
                {
                    await Application.Current.MainPage.DisplayAlert(" ", "You've reached the maximum amount you can purchase.", Constant.OK_Message);
                }

                // The page is popped in every path that gets this far, whether or not the basket
                // changed.
                await Navigation.PopAsync();
                _isBusy = false;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "AddToBasketButtonClicked failed!");
                _isBusy = false;
            }

        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the user's answer when the product needs consent and has a message. Otherwise it
        /// returns true. If the prompt throws, it returns false, which both callers treat as a
        /// refusal.
        /// </summary>
        private async Task<bool> CheckConsentRequired()
        {
            try
            {
                if (_selectedModel.ConsentRequired && !string.IsNullOrEmpty(_selectedModel.ConsentMessage))
                {
                    // DisplayAlert with accept and cancel buttons yields true only for the accept
                    // button.
                    return await Application.Current.MainPage.DisplayAlert("Consent Required", _selectedModel.ConsentMessage, "Yes I give Consent", "No");
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        #endregion
    }
}
