/*
 * Shows an order confirmation with the order ID, amount and quantity, then clears the stored
 * new-card details and the cart and resets a tab badge to zero. The ID is prefixed with the
 * selected school's ID, which is read from JSON held in Settings.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using BrabeBex.Models;
using BrabeBex.Helpers;
using BrabeBex.Models.Store;
using BottomBar.XamarinForms;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderConfirmationContentView : ContentView

	{
		public OrderConfirmationContentView (double orderAmount, int orderQuantity, string orderId=" ")

		{
            InitializeComponent ();
            SchoolInfoModel SchoolData;
            SchoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            // Zero-pads the ID to seven characters. For example, "123" gives 4 zeros, so the
            // result is "SchoolID-0000123". At seven or more characters the loop adds nothing.
            var zeroCount = 7 - (orderId.Length);
            var OrderIDSeries = SchoolData.SchoolID + "-";
            var OrderzeroCount = "";
            for (int i = 1; i <= zeroCount; i++)
            {
                OrderzeroCount = OrderzeroCount + "0";
            }
            OrderIDSeries = OrderIDSeries + OrderzeroCount + orderId;

            // IDs that already contain a hyphen are shown as given, without the school prefix or
            // padding.
            if (orderId.Contains("-"))
            {
                lblOrderId.Text = orderId;
            }
            else
            {
                lblOrderId.Text = OrderIDSeries;
            }
            // Formats to two decimals, so 12.5 shows as "12.50".
            lblOrderAmount.Text = orderAmount.ToString("0.00");
            lblOrderQuantity.Text = orderQuantity.ToString();
            Global.NewCardCVV = "";
            Global.NewCardModel = null;
            SetOSLevelProperties();

            LogHelper.LogCartListWillClear("OrderConfirmationContentView - CTOR");
            //Clear Cart list items
            Global.cartListing.Clear();

            // Sets the third bottom-bar tab's badge to 0, matching the cart that was just emptied.
            Global.bottomBarPage.Children[2].SetBadgeCount(0);
        }

        // Set properties of UI Controls used for iOS and Android
        private void SetOSLevelProperties()
        {
            // The two branches differ only in header height: 44 on iOS and 56 on other platforms.
            if (Device.RuntimePlatform == "iOS")
            {
                headingLabel.BackgroundColor = Color.FromHex("#8FC54B");
                headingLabel.HeightRequest = 44;
                headingLabel.TextColor = Color.White;
                frameNavigation.BackgroundColor = Color.FromHex("#8FC54B");
            }
            else
            {
                headingLabel.BackgroundColor = Color.FromHex("#8FC54B");
                headingLabel.HeightRequest = 56;
                headingLabel.TextColor = Color.White;
                frameNavigation.BackgroundColor = Color.FromHex("#8FC54B");
            }
        }
    }
}
