/*
 * Loads the store catalogue through StoreDataAccess, fetches an image for each product, and lays
 * the products out two per row in a grid of cells. The fetched categories and products are kept in
 * Global.CategoryCollection and Global.productCollection, and the filter panel reads them back:
 * tapping a category toggles it in selectedModelList, and Apply rebuilds the grid from the
 * matching products. A one-second device timer runs only while a reservation expiry is pending.
 * Each tick it prunes expired basket items, refreshes the cart badge and shows a countdown. The
 * cart, order history and wallet handlers replace Global.ProductPage.Content, while tapping a
 * product pushes a detail page.
 */
namespace BrabeBex.Presentation.Store
{
    using CustomEntryPCL;
    using BrabeBex.DataAccess;
    using BrabeBex.Models.Store;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductListingContentView : ContentView
    {
        #region Private

        /// <summary>
        /// Set by FilterButtonClicked: true when it hides the filter panel, false when it shows it.
        /// </summary>
        private bool isFilterSelected;

        #endregion

        #region Constructor

        //-------------------------------------------------
        /* Create list of Category and allow selection of Filter. */
        //-------------------------------------------------

        public ProductListingContentView()
        {
            InitializeComponent();
            // Handlers are attached before loading starts, so the buttons already respond while
            // products are still being fetched.
            this.btnFilter.Clicked += this.FilterButtonClicked;
            this.btnFilterViewBlackBackground.Clicked += this.FilterBlankSpaceClicked;       
            this.listViewFilterCategories.ItemTapped += this.CategoryTapped;
            this.btnFilterCancel.Clicked += this.FilterCancelClicked;
            this.btnClearAll.Clicked += this.FilterClearAllClicked;   
            this.btnFilterApply.Clicked += this.FilterApplyButtonClicked;
            this.btnCart.Clicked += this.CartButtonClicked;
            
            this.SetPlatformSpecificAppearance();
            // Initial is async void and is not awaited. The constructor continues once
            // GetProductInfo reaches its first await, so the grid is filled later.
            this.Initial();

            // The timer starts only when an expiry has been set (not MinValue) and has not yet
            // passed. For example, an expiry 90 seconds ahead first shows 00:01:29 or 00:01:30.
            if (Global.ClubReservationClassObject.ShortestExpiryTime != DateTime.MinValue && Global.ClubReservationClassObject.ShortestExpiryTime >= DateTime.Now)
            {
                this.AssignTimer();
            }
        }


        #endregion

        #region Model

        /// <summary>
        /// Categories currently ticked in the filter panel. CategoryTapped adds and removes
        /// entries, FilterClearAllClicked replaces the list, and FilterApplyButtonClicked reads it.
        /// </summary>
        private List<ProductCategotyModel> selectedModelList = new List<ProductCategotyModel>();
        

        #endregion

        #region Methods

        //-------------------------------------------------
        /* Get all products and set it to listing. */
         //-------------------------------------------------

        async private void Initial()
        {
            try
            {
                // The badge shows the current cart count before the fetch, so it is correct even
                // if loading fails.
                this.btnCart.BadgeText = Global.cartListing.Count.ToString();

                await this.GetProductInfo();
                // Whatever Global.productCollection holds after the fetch is shown. If the fetch
                // returned no model, the previous global collection (or null, which shows the
                // empty label) is used.
                this.SetProductListing(Global.productCollection);
            }
            catch (Exception)
            {
            }
        }

          //-------------------------------------------------
         /* Assign timer. */
         //-------------------------------------------------

        private void AssignTimer()
        {
            // Device.StartTimer calls the callback every second on the UI thread until it returns
            // false.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // Expired items are removed first so the badge set next counts only the remaining
                // items.
                Global.ClubReservationClassObject.RemoveAllExpiredItemsFromBasket();

                this.btnCart.BadgeText = Global.cartListing.Count.ToString();
                // Called before ShortestExpiryTime is read below, so the stop check and countdown
                // use its value after this call.
                Global.ClubReservationClassObject.GetNextExpiry();

                // Returning false stops the timer permanently; lblTimer keeps the last text it was
                // given.
                if (DateTime.Now > Global.ClubReservationClassObject.ShortestExpiryTime)
                {
                    return false;
                }
                // Hours is the 0–23 part of the span, so a span of a day or more shows only the
                // remainder. For example, 1h 5m 9s left gives "01:05:09".
                var clock = Global.ClubReservationClassObject.ShortestExpiryTime - DateTime.Now;

                string hours = clock.Hours.ToString("00");
                string mins = clock.Minutes.ToString("00");
                string seconds = clock.Seconds.ToString("00");

                this.lblTimer.Text = hours + ":" + mins + ":" + seconds;

                return true;

            });
        }

        //-------------------------------------------------
        /* Set UI based on platform. */
         //-------------------------------------------------
        private void SetPlatformSpecificAppearance()
        {
            // iOS gets a 44-unit bar with a centred heading. Other platforms get a 56-unit bar
            // with a left-aligned heading indented by 25 and the button grid pushed down by 10.
            if (Device.RuntimePlatform == "iOS")
            {
                this.navigationGrid.HeightRequest = 44;
                this.navigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                this.headingLabel.TextColor = Color.FromHex("#E75158");
                this.headingLabel.HorizontalOptions = LayoutOptions.Center;

            }
            else
            {
                this.navigationGrid.HeightRequest = 56;
                this.navigationGrid.BackgroundColor = Color.FromHex("#E75158");
                this.headingLabel.TextColor = Color.White;
                this.headingLabel.Margin = new Thickness(25, 0, 0, 0);
                this.gridButtons.Margin = new Thickness(0, 10, 0, 0);
                this.headingLabel.HorizontalOptions = LayoutOptions.StartAndExpand;

            }

        }

        //-------------------------------------------------
        /* Create Grid and Add Children. */
        //-------------------------------------------------
        private void SetProductListing(ObservableCollection<ProductDetailListingModel> collection)
        {
            // The category list is rebound on every call so the filter panel reflects the latest
            // global categories.
            if (Global.CategoryCollection != null)
            {
                this.listViewFilterCategories.ItemsSource = Global.CategoryCollection;
            }

            // On null or empty input the method returns before clearing the grid, so old cells
            // remain but are hidden along with the scroll view.
            if (collection == null || collection.Count == 0)
            {
                this.lblEmpty.IsVisible = true;
                this.scrollViewProduct.IsVisible = false;
                return;
            }

            this.lblEmpty.IsVisible = false;
            this.scrollViewProduct.IsVisible = true;
            // Clearing first keeps repeated filtering from stacking cells on top of the previous
            // layout.
            this.gridProductListing.Children.Clear();

            // Rows is the count divided by two, rounded up. For example, 5 products give 2 + 1 = 3
            // rows.
            var noOfRows = collection.Count / 2;

            if (collection.Count % 2 != 0)
            {
                noOfRows++;
            }

            var noOfCol = 2;
            var productIndex = -1;

            for (int row = 0; row < noOfRows; row++)
            {
                for (int col = 0; col < noOfCol; col++)
                {
                    // Indexes run row by row: row 0 holds 0 and 1, row 1 holds 2 and 3. With 5
                    // products, index 5 fails the check, so the last row's second column stays
                    // empty.
                    productIndex++;

                    if (productIndex < collection.Count)
                    {
                        var newCell = new CustomViews.ProductListingCellView(collection[productIndex]);
                        // ProductSelectionClicked expects the sender to be a Button carrying the
                        // product in CommandParameter.
                        newCell.ProductClicked += this.ProductSelectionClicked;
                        this.gridProductListing.Children.Add(newCell, col, row);
                    }
                }
            }

        }

        //-------------------------------------------------
       /* Get Product Info from Web Service. */
       //-------------------------------------------------

        private async Task GetProductInfo()
        {
            try
            {   
                // Awaiting here hands control back to the constructor before the progress overlay
                // is shown.
                await Task.Delay(100);
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                StoreDataAccess ob = new StoreDataAccess();

                ProductListingModel model = await ob.GetProductListing();

                if (model != null)
                {
                    // Each successful fetch overwrites both globals, which the filter and apply
                    // handlers read later.
                    Global.CategoryCollection = model.ProductCategory;
                    Global.productCollection = model.ProductListing;

                    if (Global.CategoryCollection != null)
                    {
                        this.listViewFilterCategories.ItemsSource = Global.CategoryCollection;
                    }

                    if (Global.productCollection != null && Global.productCollection.Count > 0)
                    {
                        foreach (var data in Global.productCollection)
                        {
                            string imageString;

                            // Images are requested one product at a time, each awaited in turn, so
                            // loading time grows with the number of products.
                            imageString = await ob.GetProductImage(data.ProductID.ToString());

                            //problem with null value
                            if (imageString != null && imageString != "null")
                            {
                                // The image arrives as base64. Invalid text throws
                                // FormatException, which reaches the outer catch and leaves the
                                // remaining products without images. The decoded bytes are
                                // captured so each stream request gets a fresh MemoryStream.
                                var bytes = System.Convert.FromBase64String(imageString);
                                data.ProductImage = ImageSource.FromStream(() => new System.IO.MemoryStream(bytes));
                            }
                            else
                            {
                                // Both a null reply and the literal text "null" fall back to this
                                // placeholder file name.
                                data.ProductImage = "NoProductImage.png";
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs after success or a swallowed exception alike, so the overlay is always
                // dismissed.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }


         //-------------------------------------------------
       /* Create list of Category and allow selection of Filter. */
       //-------------------------------------------------

        private void CategoryTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again and stops a highlight from
            // persisting.
            this.listViewFilterCategories.SelectedItem = null;

            var data = e.Item as ProductCategotyModel;

            // The checkbox image name doubles as selection state. Any value other than
            // EmptyBox.png counts as ticked and is unticked here.
            if (data.CheckBoxImage == "EmptyBox.png")
            {
                data.CheckBoxImage = "FilledCheckBox.png";
                this.selectedModelList.Add(data);
            }
            else
            {
                data.CheckBoxImage = "EmptyBox.png";
                // Remove relies on the same instance having been added on the earlier tap.
                this.selectedModelList.Remove(data);
            }
        }

        //-------------------------------------------------
        /* Add cart page for purchase. */
          //-------------------------------------------------

        private void CartButtonClicked(object sender, System.EventArgs e)
        {
            Global.ProductPage.Content = new CartListingContentView();
        }

        //-------------------------------------------------
         /* Go to order history page. */
         //-------------------------------------------------

        async private void OrderHistoryButtonClicked(object sender, System.EventArgs e)
        {
            OrderHistoryContentView history = new OrderHistoryContentView();
            // The history is loaded before the content is swapped, so the page appears already
            // populated.
            await history.GetOrderHistory();
            Global.ProductPage.Content = history;
        }

        //-------------------------------------------------
        /* Clear the category. */
        //-------------------------------------------------

        private void FilterClearAllClicked(object sender, System.EventArgs e)
        {
            if (Global.CategoryCollection != null)
            {
                foreach (var data in Global.CategoryCollection)
                {
                    data.CheckBoxImage = "EmptyBox.png";
                }
            }

            // After the reset, Apply sees an empty selection, shows every product and hides the
            // panel.
            this.selectedModelList = new List<ProductCategotyModel>();
            this.FilterApplyButtonClicked(sender, e);
            }

        //-------------------------------------------------
        /* Apply the filter based on selected category. */
         //-------------------------------------------------

        private void FilterApplyButtonClicked(object sender, System.EventArgs e)
        {
            if (Global.productCollection != null)
            {
                var productList = new ObservableCollection<ProductDetailListingModel>();
                var temp = new List<ProductDetailListingModel>();

                // With no category ticked, the full global collection is shown unfiltered.
                if (this.selectedModelList.Count == 0)
                {
                    productList = Global.productCollection;
                }
                else
                {
                    // Results are grouped in the order categories were ticked. For example,
                    // ticking B then A lists B's products first, each group in its original order.
                    foreach (var data in this.selectedModelList)
                    {
                        var tempModel = new List<ProductDetailListingModel>(Global.productCollection);
                        tempModel = tempModel.Where(s => s.ProductCategoryID.Equals(data.ProductCategoryID)).ToList();

                        foreach (var model in tempModel)
                        {
                            temp.Add(model);
                        }
                    }

                    productList = new ObservableCollection<ProductDetailListingModel>(temp);
                }

                this.SetProductListing(productList);              
            }

            // The panel is hidden even when no products have been loaded.
            this.gridFilter.IsVisible = false;
        }

        //-------------------------------------------------
        /* Cancel the filter box. */
        //-------------------------------------------------

        private void FilterCancelClicked(object sender, System.EventArgs e)
        {
            // Closes the panel without applying. The ticked categories stay in selectedModelList
            // and are used by the next Apply.
            this.gridFilter.IsVisible = false;
        }

        //-------------------------------------------------
        /* Cancel the filter box. */
         //-------------------------------------------------

        private void FilterBlankSpaceClicked(object sender, System.EventArgs e)
        {
            // Tapping the dark backdrop behaves exactly like Cancel.
            this.gridFilter.IsVisible = false;
        }

        //-------------------------------------------------
        /* Add dinner money page. */
        //-------------------------------------------------

        private void WalletButtonClicked(object sender, System.EventArgs e)
        {
            // Replaces the shared page's content rather than pushing a new page.
            Global.ProductPage.Content = new DinnerMoneyContentView();
        }

        //-------------------------------------------------
        /* Go to product detail page for selected produt. */
         //-------------------------------------------------

        async private void ProductSelectionClicked(object sender, System.EventArgs e)
        {
            // The cast throws if the sender is not a Button. The product comes from
            // CommandParameter and may be null if it holds another type.
            var buttonDetails = (Button)sender;
            var productDetail = buttonDetails.CommandParameter as ProductDetailListingModel;
            // Unlike the other handlers, this one pushes onto the navigation stack, so the user
            // can go back to the listing.
            await this.Navigation.PushAsync(new ProductDetailContentPage(productDetail));
        }

        //-------------------------------------------------
        /* Dispaly filter category. */
         //-------------------------------------------------

        public void FilterButtonClicked(object sender, System.EventArgs e)
        {
            // Each press toggles the panel, hiding it if shown and showing it if hidden.
            if (this.gridFilter.IsVisible)
            {
                this.isFilterSelected = true;
                this.gridFilter.IsVisible = false;
            }
            else
            {
                this.isFilterSelected = false;
                this.gridFilter.IsVisible = true;
            }
        }

        #endregion


    }

}
