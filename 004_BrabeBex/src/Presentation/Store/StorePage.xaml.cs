/*
 * Hosts the outstanding payments page. Each time it appears, it rebuilds its content view and
 * title, unless a one-shot flag asks to keep the current content. The hardware back button is
 * swallowed.
 */
using Plugin.Connectivity;
using BrabeBex.Models.Store;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfChart.XForms;
using Newtonsoft.Json;
using Plugin.HtmlLabel;
using Microsoft.AppCenter.Analytics;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutstandingPaymentsPage : ContentPage
    {
        #region Fields
        OutstandingPaymentsContentView outstandingPaymentObj;
        /// <summary>
        /// Public so other code can clear it to skip one rebuild. OnAppearing sets it back to true
        /// afterward.
        /// </summary>
        public bool _shouldReloadPage = true;
        #endregion

        #region Constructor
        /// <summary>
        /// OutstandingPayments Page
        /// </summary>
        public OutstandingPaymentsPage()
        {
            InitializeComponent();
        }
        #endregion

        #region Overridden Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_shouldReloadPage)
            {
                outstandingPaymentObj = new OutstandingPaymentsContentView();
                this.Content = outstandingPaymentObj;
                this.Title = Global.GetDynamicDashboardPageTitle("Outstanding Payments");
            }
            else
            {
                // Restores the default, so only the next appearance skips the rebuild.
                _shouldReloadPage = true;
            }
        }
        
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is not popped.
            return true;  
        }
#endregion
    }
}
