/*
 * Shows the shared cart in Global.cartListing and lets the user change quantities, remove items,
 * clear the basket, type amounts for dinner-money items and go to checkout. The constructor
 * reorders the cart by TypeId, numbers the items through AssignList, computes totals and starts a
 * one-second timer. That timer drops expired club and trip items, refreshes their countdown text
 * and keeps the basket badge current. Each handler changes Global.cartListing directly, then
 * recomputes totals and item indices; removing an item that has a reservation also calls
 * RemoveClubReservation. Checkout reads the totals back from the labels this view writes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CustomEntryPCL;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models.Store;
using BottomBar.XamarinForms;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartListingContentView : ContentView
    {
        /// <summary>
        /// Set as the BindingContext in the constructor; RefreshView is called on it after the list
        /// changes.
        /// </summary>
        public CartListingViewModel ViewModel { get; set; }
        /// <summary>
        /// An empty value lets checkout go ahead. EntryDinnerMoney_TextChanged sets it on each
        /// keystroke and CheckOutButtonClicked reads it.
        /// </summary>
        string _priceValidationErrorMessage = "";

        /// <summary>
        /// InitializeComponent must run before any named control is touched. Initial replaces
        /// Global.cartListing, so the totals are computed after it and see the reordered
        /// collection.
        /// </summary>
        public CartListingContentView()
        {
            InitializeComponent();
            ViewModel = new CartListingViewModel();
            BindingContext = ViewModel;
            btnBack.Clicked += BtnBack_Clicked;
            btnClearBasket.Clicked += BtnClear_Clicked;

            Initial();
            CalculateTotalPriceAndItemCount();

            SetOSLevelProperties();

            AssignTimer();
        }

        /// <summary>
        /// The callback runs every second for as long as it returns true. When items expire it
        /// starts a new timer and stops the current one. Once the shortest expiry time has passed
        /// by more than two seconds, it stops without starting another.
        /// </summary>
        private void AssignTimer()
        {
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                bool isListUpdated = false;
                // ToList takes a snapshot because removing from Global.cartListing while
                // enumerating a live Where query would throw. An item counts as expired only if it
                // is a club or trip, its expiry time has passed and HideClubTimer is 0.
                var expiredItems =
                    Global.cartListing.Where(p => p.IsItemOfTypeClubsAndTrips && p.ExpiryDateTime < DateTime.Now && p.HideClubTimer == 0).ToList();
                foreach (var item in expiredItems)
                {
                    LogHelper.LogCartListWillRemoveItem(item, "CartListingContentView - AssignTimer");
                    Global.cartListing.Remove(item);
                    // RemoveClubReservation is async void, so the loop moves on without waiting
                    // for the server call.
                    RemoveClubReservation(item.BasketReservationID);
                    isListUpdated = true;
                }

                Global.ClubReservationClassObject.GetNextExpiry();

                foreach (var item in Global.cartListing)
                {
                    if (item.IsItemOfTypeClubsAndTrips)
                    {
                        // For an expiry 1 hour 5 minutes 9 seconds away this gives "01:05:09".
                        // TimeSpan.Hours leaves out whole days, so an expiry more than a day away
                        // shows only the remaining hours.
                        var timer = item.ExpiryDateTime - DateTime.Now;
                        var timerHour = timer.Hours.ToString("00");
                        var timerMinute = timer.Minutes.ToString("00");
                        var timerSecond = timer.Seconds.ToString("00");
                        item.ExpiryCountdownTimer = timerHour + ":" + timerMinute + ":" + timerSecond;
                    }
                }

                AssignList();
                ViewModel.RefreshView();

                if (isListUpdated)
                {
                    ViewModel.RefreshView();
                    AssignTimer();
                    // Setting ItemsSource to null first forces the control to rebind, even though
                    // the same collection instance is assigned again.
                    listViewCartItemListing.ItemsSource = null;
                    listViewCartItemListing.ItemsSource = Global.cartListing;
                    return false;
                }
                else
                {
                    // The badge sits on the third bottom-bar child, so the count check guards that
                    // index. It is reset to 0 before the real count is set.
                    if (Global.bottomBarPage != null && Global.bottomBarPage.Children.Count > 2)
                    {
                        Global.bottomBarPage.Children[2].SetBadgeCount(0);
                        Global.bottomBarPage.Children[2].SetBadgeCount(Global.cartListing.Count);
                    }
                }

                CheckIfListIsEmpty();
                CalculateTotalPriceAndItemCount();

                // Ends the timer chain once the current time is more than two seconds past
                // ShortestExpiryTime.
                if (DateTime.Now > Global.ClubReservationClassObject.ShortestExpiryTime.AddSeconds(2))
                {
                    ViewModel.RefreshView();
                    listViewCartItemListing.ItemsSource = null;
                    listViewCartItemListing.ItemsSource = Global.cartListing;
                    return false;
                }

                // Rebinds when the number of rendered child views no longer matches the cart.
                if (Global.cartListing.Count != listViewCartItemListing.Children.Count)
                {
                    listViewCartItemListing.ItemsSource = null;
                    listViewCartItemListing.ItemsSource = Global.cartListing;
                }
                return true;
            });
        }

        /// <summary>
        /// Styles the header per platform: a 44-high light bar with centred red text on iOS, and a
        /// 56-high red bar with left-aligned white text elsewhere.
        /// </summary>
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
                headingLabel.Margin = new Thickness(0, 15, 0, 0);
            }
        }

        /// <summary>
        /// Rebuilds the cart grouped by TypeId 1, then 2, then 3, keeping the original order inside
        /// each group. For example, TypeIds [3,1,2,1] become [1,1,2,3]. Items with any other TypeId
        /// are left out of the new collection.
        /// </summary>
        void Initial()
        {
            List<ProductInCartModel> cartList = new List<ProductInCartModel>();

            for (int i = 1; i <= 3; i++)
            {
                // ToList never returns null, so in practice only the Count check filters.
                var cartItem = Global.cartListing.Where(s => s.TypeId.Equals(i)).ToList();
                if (cartItem != null && cartItem.Count > 0)
                {
                    cartList.AddRange(cartItem);
                }
            }

            Log.Logger.Information("Global.cartListing assigned: CartListingContentView - Initial");
            Global.cartListing = new ObservableCollection<ProductInCartModel>(cartList);

            AssignList();

            CheckIfListIsEmpty();

            var countOfEmptyAmountforDinner = Global.cartListing.Where(p => p.IsAmountToBeEditted && p.IsItemOfTypeDiningMoney).ToList().Count;

            // RefreshView is queued on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.RefreshView();
            });
        }

        /// <summary>
        /// Sums Price times ProductCount, and ProductCount, over every cart item. For 2.50 × 3 and
        /// 1.00 × 1 this gives "(4)" and "£8.50". The same amount string is stored in
        /// Global.totalAmountOfItems, and an empty cart gives "(0)" and "£0.00".
        /// </summary>
        void CalculateTotalPriceAndItemCount()
        {
            double price = 0.0;
            int itemsCount = 0;

            foreach (var item in Global.cartListing)
            {
                price += item.Price * item.ProductCount;
                itemsCount += item.ProductCount;
            }
            lblTotalNumberOfItems.Text = "(" + itemsCount.ToString() + ")";
            lblTotalAmount.Text = "£" + price.ToString("0.00");
            Global.totalAmountOfItems = "£" + price.ToString("0.00");
        }

        async void ContinueShoppingButtonClicked(object sender, EventArgs e)
        {
            Global.ProductPage.Content = new ProductListingContentView();
        }

        /// <summary>
        /// Increment handler. It first checks the account-wide purchase count against
        /// PerStudentLimit, where a limit of 0 or less means no limit. If that check throws, the
        /// error is only logged and the cart-level checks below still decide.
        /// </summary>
        async void Handle_Clicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            var model = button.CommandParameter as ProductInCartModel;

            try
            {
                int numberOfProducts = Global.numberOfProductsInAccount(model.ItemId);
                if (numberOfProducts >= model.PerStudentLimit
                && model.PerStudentLimit > 0)
                {
                    Log.Logger
                       .ForContext<CartListingContentView>()
                       .ForContext("TotalItemCountInAccount", numberOfProducts)
                       .ForContext("SelectedProductID", model.ItemId)
                       .ForContext("AccountLimit", model.PerStudentLimit)
                       .Information("Total number of products exceeded account limit!");

                    await Application.Current.MainPage.DisplayAlert(" ", "You've reached the maximum amount you can purchase.", Constant.OK_Message);
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Check account limit failed!");
            }

            // Adds up ProductCount across every cart line with the same ItemId, so separate
            // variant lines count toward one total.
            int itemCountInCart = Global.cartListing.Where(x => x.ItemId == model.ItemId).Sum(z => z.ProductCount);

            //Check available item quantity
            if (model.ProductCount > 99 || ((model.ProductCount >= model.ProductAvailableQuantity || (itemCountInCart >= model.ProductAvailableQuantity && model.ProductVariantID == 0)) && model.ProductAvailableQuantity != -1 || (model.IsItemOfTypeProduct && model.IsDeposit) || (model.ProductCount >= model.PerStudentLimit && model.PerStudentLimit > 0)))
            {
                // Reached when the count is above 99, when the quantity limits apply, when the
                // item is a product deposit, or when the per-student limit is reached. The
                // quantity limits are this line's count, or the cart-wide count for variant 0, at
                // or above the available quantity. Because && binds tighter than ||, an available
                // quantity of -1 lifts only the quantity limits.
                await Application.Current.MainPage.DisplayAlert(" ", "You've reached the maximum amount you can purchase.", Constant.OK_Message);
            }
            else if ((model.IsPartPay && model.IsPartPaySelected))
            {
                // Part-pay items with part pay selected cannot be incremented.
                await Application.Current.MainPage.DisplayAlert(" ", "You've reached the maximum amount you can purchase.", Constant.OK_Message);
            }
            else
            {
                model.ProductCount += 1;
                CalculateTotalPriceAndItemCount();
            }
        }

        private void EditButtonClicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            var model = button.CommandParameter as ProductInCartModel;
            // Only sets the edit flag on the bound cart item; no totals change here.
            model.IsAmountToBeEditted = true;
        }

        /// <summary>
        /// Decrement handler. At a count of 1 it removes the child view at model.Index, the cart
        /// entry and any positive reservation. This relies on AssignList having kept Index equal to
        /// the item's position.
        /// </summary>
        private void Handle_Clicked_1(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            var model = button.CommandParameter as ProductInCartModel;

            if (model.ProductCount == 1)
            {
                listViewCartItemListing.Children.RemoveAt(model.Index);
                LogHelper.LogCartListWillRemoveItem(model, "CartListingContentView - Handle_Clicked_1");
                Global.cartListing.Remove(model);
                if (model.BasketReservationID > 0)
                {
                    RemoveClubReservation(model.BasketReservationID);
                }
            }

            // Runs in both cases, so a removed item's count drops to 0. AssignList below then
            // renumbers the remaining items.
            model.ProductCount -= 1;

            CalculateTotalPriceAndItemCount();
            AssignList();
        }

        async void CrossButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Removal happens only after the user confirms. Any exception from the prompt or
                // the removal steps is caught and ignored.
                var answer = await Application.Current.MainPage.DisplayAlert("", "Do you want to remove item from shopping basket?", "Yes", "No");
                if (answer)
                {
                    Button button = (Button)sender;
                    var model = button.CommandParameter as ProductInCartModel;
                    RemoveClubReservation(model.BasketReservationID);
                    LogHelper.LogCartListWillRemoveItem(model, "CartListingContentView - CrossButtonClicked");
                    Global.cartListing.Remove(model);
                    Global.bottomBarPage.Children[2].SetBadgeCount(0);
                    Global.bottomBarPage.Children[2].SetBadgeCount(Global.cartListing.Count);
                    // The child view is removed by its current Index before AssignList renumbers
                    // the remaining items.
                    listViewCartItemListing.Children.RemoveAt(model.Index);
                    CalculateTotalPriceAndItemCount();
                    AssignList();

                }
            }
            catch (Exception ex)
            {

            }
        }

        private void BtnClear_Clicked(object sender, EventArgs e)
        {
            // Reservations are released first because the loop needs the items that Clear removes.
            // Only positive reservation IDs are sent.
            foreach(var item in Global.cartListing)
            {
                if (item.BasketReservationID > 0)
                {
                    RemoveClubReservation(item.BasketReservationID);
                }
            }
            Global.bottomBarPage.Children[2].SetBadgeCount(0);
            LogHelper.LogCartListWillClear("CartListingContentView - BtnClear_Clicked");
            Global.cartListing.Clear();
            listViewCartItemListing.Children.Clear();
            CalculateTotalPriceAndItemCount();
            CheckIfListIsEmpty();
        }

        private void BtnBack_Clicked(object sender, System.EventArgs e)
        {
            Global.ProductPage.Content = new ProductListingContentView();
            // The back button also calls Global.DisableKeboardForDinnerMoney after swapping in the
            // product listing.
            Global.DisableKeboardForDinnerMoney();
        }

        async void CheckOutButtonClicked(object sender, EventArgs e)
        {
            // Checkout is blocked while a dinner-amount validation message is pending, and also
            // when any dinner-money item still has a price of 0.
            if (String.IsNullOrEmpty(_priceValidationErrorMessage))
            {
                var dinnerMoneyOrder = Global.cartListing.Where(p => p.IsItemOfTypeDiningMoney).ToList();
                if (dinnerMoneyOrder != null && dinnerMoneyOrder.Count > 0)
                {
                    var emptyAmountForDinner = dinnerMoneyOrder.Where(d => d.Price == 0).ToList().Count;
                    if (emptyAmountForDinner > 0)
                    {
                        await Application.Current.MainPage.DisplayAlert(" ", "Please enter the valid amount", Constant.OK_Message);
                        return;
                    }
                }
                // Strips the surrounding brackets, so "(12)" of length 4 gives Substring(1, 2),
                // which is "12". It reads the label before the totals are recalculated.
                var totalItemsCount = lblTotalNumberOfItems.Text.Substring(1, lblTotalNumberOfItems.Text.Length - 2);
                CalculateTotalPriceAndItemCount();
                // CheckoutCartList is rebuilt with a ShallowCopy of each cart item. The checkout
                // view receives the amount label text and the item count.
                Global.CheckoutCartList = new ObservableCollection<ProductInCartModel>();
                foreach (var item in Global.cartListing)
                {
                    LogHelper.LogCheckoutCartListWillAddItem(item, "CartListingContentView - CheckOutButtonClicked");
                    Global.CheckoutCartList.Add(item.ShallowCopy());
                }
                Global.ProductPage.Content = new CheckOutContentView(lblTotalAmount.Text, totalItemsCount);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(" ", _priceValidationErrorMessage, Constant.OK_Message);
            }
        }

        /// <summary>
        /// Cleans up a typed dinner amount and stores it as the item's price. Setting
        /// customEntry.Text raises TextChanged again, so each correction comes back through this
        /// handler with the trimmed text.
        /// </summary>
        private void EntryDinnerMoney_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Cleared first so that only the latest text decides whether checkout is blocked.
                _priceValidationErrorMessage = "";

                var customEntry = (Entry)sender;

                var regex = new System.Text.RegularExpressions.Regex("^[0-9.]+$", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                if (!regex.IsMatch(e.NewTextValue))
                {
                    // Strips every character other than digits and dots, so "12a" becomes "12".
                    customEntry.Text = System.Text.RegularExpressions.Regex.Replace(e.NewTextValue, "[^0-9.]", String.Empty);
                }
                // Allows at most one dot, two decimals and four integer digits. "12.345" loses its
                // last character to become "12.34", while "12345.6" reverts to the previous text.
                // Without a dot, "12345" becomes "1234".
                if (e.NewTextValue.Contains("."))
                {
                    // check if the input from user is a valid decimal
                    string[] splitValue = e.NewTextValue.Split('.');
                    if (splitValue.Length > 2) // more than 2 parts after split indicates more than one dot entered
                    {
                        customEntry.Text = customEntry.Text.Remove(customEntry.Text.Length - 1); // remove the last char
                    }
                    else if (splitValue[1].Length > 2)
                    {
                        customEntry.Text = customEntry.Text.Remove(customEntry.Text.Length - 1); // remove the last char
                    }
                    else if (splitValue[0].Length > 4)
                    {
                        customEntry.Text = e.OldTextValue; // return to old value when more than 4 digits precede the decimal point
                    }
                }
                else
                {
                    // allow at most 4 digits without a decimal point
                    if (customEntry.Text.Length > 4)
                    {
                        customEntry.Text = customEntry.Text.Remove(customEntry.Text.Length - 1); // remove last char
                    }
                }

                // A lone ".", empty text, or text that parses to zero, such as "0.00", each leave
                // a message that blocks checkout. If Double.Parse throws, the catch skips the
                // price update.
                if (e.NewTextValue == ".")
                {
                    _priceValidationErrorMessage = "Please enter the valid amount";
                }
                else if (string.IsNullOrEmpty(customEntry.Text))
                {
                    _priceValidationErrorMessage = "Please enter the amount";
                }
                else if (Double.Parse(customEntry.Text) == 0)
                {
                    _priceValidationErrorMessage = "Please enter the valid amount";
                }

                // This means you cannot insert '-' after entering some digits.
                if (e.NewTextValue.Contains("-"))
                {
                    customEntry.Text = customEntry.Text.Remove(customEntry.Text.Length - 1); // remove the last char
                }

                // When the text does not parse, TryParse yields 0, and checkout then rejects a
                // price of 0.
                Double.TryParse(customEntry.Text, out double entryTextValue);
                var productDetails = customEntry.ReturnCommandParameter as ProductInCartModel;

                // The price goes to the first cart item with the same TypeId and StudentId as the
                // entry's item, which is not necessarily the bound item itself.
                if (Global.cartListing.Where(p => p.TypeId == productDetails.TypeId && p.StudentId == productDetails.StudentId).FirstOrDefault() != null)
                {
                    var prod = Global.cartListing.Where(p => p.TypeId == productDetails.TypeId && p.StudentId == productDetails.StudentId).FirstOrDefault();
                    prod.Price = entryTextValue;
                    LogHelper.LogCartListWillUpdateDinnerItem(prod, "CartListContentView - EntryDinnerMoney_TextChanged");

                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Totals are recomputed even when the code above threw, so the labels follow
                // whatever price was last stored.
                CalculateTotalPriceAndItemCount();
                Device.StartTimer(new TimeSpan(0, 0, 5), () =>
                {
                    return false;
                });
            }
        }

        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        /// <summary>
        /// Numbers the items 0 to n-1 in list order through Global.cartIndex, which starts at -1.
        /// Three items get 0, 1 and 2, leaving cartIndex at 2; an empty cart leaves it at -1. The
        /// removal handlers use Index to find the matching child view.
        /// </summary>
        void AssignList()
        {
            Global.cartIndex = -1;
            foreach (ProductInCartModel productCart in Global.cartListing)
            {
                Global.cartIndex++;
                productCart.Index = Global.cartIndex;
            }
            CheckIfListIsEmpty();
        }

        void CheckIfListIsEmpty()
        {
            // A null cart is treated the same as an empty one.
            if (Global.cartListing != null && Global.cartListing.Count > 0)
            {
                lblEmpty.IsVisible = false;
                listViewCartItemListing.IsVisible = true;
                btnCheckOut.IsVisible = true;
                btnClearBasket.IsVisible = true;
            }
            else
            {
                double viewHeight = this.Content.Height;
                double viewWidth = this.Content.Width;

                // When empty, the empty label is given half the current content height.
                lblEmpty.HeightRequest = viewHeight / 2;

                lblEmpty.IsVisible = true;
                listViewCartItemListing.IsVisible = false;
                btnCheckOut.IsVisible = false;
                btnClearBasket.IsVisible = false;
            }
        }

        void CustomEntry_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// This is async void, so callers do not wait for it and get no result. Failures are only
        /// written to the console, and a new data access object is created for each call.
        /// </summary>
        async void RemoveClubReservation(int reservationID)
        {
            try
            {
                var clubsAndTripsDataAccess = new ClubsAndTripsDataAccess();
                await clubsAndTripsDataAccess.RemoveClubReservation(reservationID);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }
    }
}
