/*
 * Shows one past order: its line items are bound to a list, its order number is shown, and price
 * times quantity is summed into a pound-formatted total. The header is then styled per platform.
 * The back button swaps this view's content for a newly loaded order history view.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrabeBex.Models.Store;

namespace BrabeBex.Presentation.Store {
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailContentView : ContentView {

        public OrderDetailContentView(OrderHistoryModel model)
        {
            InitializeComponent ();
            // The call is not awaited, so the constructor goes on binding data straight away.
            ViewAnimation.AnimateAsync(this);

            ListViewOrderDetail.ItemsSource = model.OrderDetailList;
            lblOrderNumber.Text = $"{model.OrderNumber}";
            // For example, items of 2 × 3.50 and 1 × 1.25 give 8.25, shown as "£8.25". An empty
            // list shows "£0.00".
            Double subTotal = 0;
            foreach (var item in model.OrderDetailList)
            {
                subTotal = subTotal + (item.OrderItemPrice * item.OrderItemQuantity);
            }

            lblTotalAmount.Text = "£" + subTotal.ToString("0.00");
            btnBack.Clicked += BtnBack_Clicked;
            // Runs after InitializeComponent, because it sets properties on named XAML elements.
            SetOSLevelProperties();

        }
        void SetOSLevelProperties()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                navigationGrid.BackgroundColor = Xamarin.Forms.Color.FromHex("#F8F8F8");
                navigationGrid.HeightRequest = 44;
                headingLabel.HorizontalOptions = LayoutOptions.Center;
                headingLabel.TextColor = Xamarin.Forms.Color.FromHex("#E75158");

            }
            else
            {
                navigationGrid.BackgroundColor = Xamarin.Forms.Color.FromHex("#E75158");
                navigationGrid.HeightRequest = 56;
                headingLabel.TextColor = Xamarin.Forms.Color.White;
                headingLabel.HorizontalOptions = LayoutOptions.Start;
                headingLabel.Margin = new Thickness(0, 10, 0, 0);
                imgBack.Margin = new Thickness(20, 10, 0, 0);
            }


        }
        async void BtnBack_Clicked(object sender, EventArgs e)
        {
            OrderHistoryContentView history = new OrderHistoryContentView();
            // The history is fetched before the swap, so the view appears already filled.
            await history.GetOrderHistory();
            // Replaces this view's own content instead of navigating to a new page.
            Content = history;
        }

        
    }
}
