/*
 * Shows the product listing in a page that builds its content view lazily on appearance, adds one
 * filter toolbar button that forwards to that view, and blocks the hardware back button.
 */
using BrabeBex.Presentation.Store;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ProductListingPage : ContentPage
    {
        public static bool shouldDisplayPage = true;
        ProductListingContentView productLCV;
        public ProductListingPage()
        {
            InitializeComponent();
            shouldDisplayPage = true;
            Global.ProductsPageLoad = true;
            Title = Global.GetDynamicDashboardPageTitle("Products");
        }
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // The constructor raises this flag, so the content view is created on the first
                // appearance after construction and kept on later ones.
                if (Global.ProductsPageLoad)
                {
                    ProductListingPage.shouldDisplayPage = false;
                    productLCV = new ProductListingContentView();
                    this.Content = productLCV;
                    Global.ProductsPageLoad = false;
                }
                // Checking the count stops repeated appearances from stacking duplicate filter
                // buttons.
                if (ToolbarItems.Count == 0)
                {
                    ToolbarItem actionAdd = new ToolbarItem { Icon = "Filter2.png" };
                    ToolbarItems.Add(actionAdd);
                    actionAdd.Command = new Command(() =>
                    {
                        productLCV.FilterButtonClicked(null, null);
                    });
                }
            }
            catch (Exception ex)
            {

            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }

        void WalletButtonPressed(object sender, System.EventArgs e)
        {
            // This replaces the listing, but productLCV stays referenced, so the filter button
            // still targets the listing view.
            this.Content = new DinnerMoneyContentView();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Global.DisableKeboardForDinnerMoney();
        }
    }
}
