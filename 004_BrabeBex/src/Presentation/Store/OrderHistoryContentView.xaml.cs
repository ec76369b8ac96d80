/*
 * Shows a store order history list inside a content view and swaps in other views for navigation.
 * The constructor only wires the back button and applies per-platform header styling; loading
 * happens when a caller awaits GetOrderHistory, which fetches orders, hides failed ones and
 * toggles between the list and an empty label. Tapping a row's detail button or the back button
 * replaces this view's Content instead of pushing a page.
 */
using BrabeBex.DataAccess;
using BrabeBex.Models.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderHistoryContentView : ContentView
    {
        /// <summary>
        /// Holds the last loaded, filtered orders; starts empty so it is never null before a load.
        /// </summary>
        List<OrderHistoryModel> orderHistoryList = new List<OrderHistoryModel>();
        public OrderHistoryContentView()
        {
            InitializeComponent();

            btnBack.Clicked += BtnBack_Clicked;

            SetOSLevelProperties();
        }

        /// <summary>
        /// iOS gets a light 44-unit centred header; every other platform gets a red 56-unit
        /// left-aligned header with extra top margins.
        /// </summary>
        private void SetOSLevelProperties()
        {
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
                imageRight.Margin = new Thickness(0, 10, 25, 0);
            }
        }

        public async Task GetOrderHistory()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                var storeData = new StoreDataAccess();
                var response = await storeData.GetOrderHistory();

                // A null response becomes an empty list, and orders whose state description is
                // "Failed" are dropped.
                orderHistoryList = response?.Where(o => o.OrderStateDescription != "Failed")?.ToList() ?? new List<OrderHistoryModel>();

                if (orderHistoryList == null || orderHistoryList.Count == 0)
                {
                    // Visibility and ItemsSource changes are posted to the main thread, where UI
                    // elements must be updated.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        listViewOrderHistory.IsVisible = false;
                        lblEmpty.IsVisible = true;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        listViewOrderHistory.IsVisible = true;
                        lblEmpty.IsVisible = false;
                        listViewOrderHistory.ItemsSource = orderHistoryList.Where(o => o.OrderStateDescription != "Failed").ToList();
                    });
                }

                DependencyService.Get<IProgressInterface>().Hide();
            }
            catch (Exception)
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        void BtnViewOrderDetail_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            // The row's model travels in CommandParameter; if it is not an OrderHistoryModel, null
            // goes to the detail view.
            var orderHistorymodel = button.CommandParameter as OrderHistoryModel;

            Content = new OrderDetailContentView(orderHistorymodel);
        }

        void BtnBack_Clicked(object sender, EventArgs e)
        {
            // Going back builds a fresh ProfilePage rather than restoring an earlier one.
            ProfilePage profilePageObj = new ProfilePage();
            Content = profilePageObj;
        }
    }
}
