/*
 * Shows the final summary of a quick-checkout order and ends that order's session state while it
 * is built. The order reference, amount and quantity go into the labels, the new-card globals are
 * reset, the global cart is emptied and the badge on the bottom bar's tab at index 2 is set to
 * zero. The back button tells the parent which top-up flow finished through MessagingCenter,
 * picking it from whichever global selection is still set.
 */
using BottomBar.XamarinForms;
using Newtonsoft.Json;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.Store;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.QuickCheckout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickOrderConfirmationContentView : ContentView
    {
        public QuickOrderConfirmationContentView(double orderAmount, int orderQuantity, string orderId = " ")
        {
            InitializeComponent();
            
            var selectedSchool = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            // The order id is left-padded with zeros to seven characters and prefixed with the
            // school id and a hyphen. For example, SchoolID 12 and orderId "345" give four zeros
            // and "12-0000345". An id of seven or more characters gets no padding.
            var currentnumbercount = 7 - orderId.Length;
            string schoolIDNo = selectedSchool.SchoolID + "-";
            string zeroString = "";
            for (int i = 1; i <= currentnumbercount; i++)
            {
                zeroString += "0";
            }

            schoolIDNo = schoolIDNo + zeroString + orderId;

            if (orderId.Contains("-"))
            {
                lblOrderId.Text = orderId;
            }
            else
            {
                lblOrderId.Text = schoolIDNo;
            }
            lblOrderAmount.Text = orderAmount.ToString("0.00");
            lblOrderQuantity.Text = orderQuantity.ToString();
            Global.NewCardCVV = "";
            Global.NewCardModel = null;
            SetOSLevelProperties();
            LogHelper.LogCartListWillClear("OrderConfirmationContentView - CTOR");
            Global.cartListing.Clear();
            Global.bottomBarPage.Children[2].SetBadgeCount(0);
        }

        private void SetOSLevelProperties()
        {
            if (Device.RuntimePlatform == Device.iOS)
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

        private void ButtonBack_OnClicked(object sender, EventArgs e)
        {
            // Only the first non-null selection is reported and then cleared, so the dinner
            // message wins when both are set. With neither set, the button does nothing.
            if(Global.StudentMenuSelections!=null)
            {
                MessagingCenter.Send(this, "DinnerTopUpCompleted");
                Global.StudentMenuSelections = null;
            }
            else if(Global.StudentClubsAndTripsSchedule!=null)
            {
                MessagingCenter.Send(this, "RunningBalanceTopUpCompleted");
                Global.StudentClubsAndTripsSchedule = null;
            }
        }
    }
}
