/*
 * Fetches a paypoint barcode string and shows it as a barcode at full brightness, or shows a
 * no-barcode label when the string is empty, then restores the earlier brightness when the user
 * leaves. The constructor styles the header for the platform, wires both buttons and starts the
 * async load, which it cannot await, so it returns before the fetch finishes. Both button handlers
 * read the saved brightness that the load stored.
 */
using CustomEntryPCL;
using BrabeBex.DataAccess;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Paypoint
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PaypointBarcodeContentView : ContentView
    {
        public string BarCodeString { get; set; }
        /// <summary>
        /// Static, so every instance of this view reads and writes the same saved value.
        /// </summary>
        public static float CurrentDeviceBrightnessValue { get; set; }
        private IBrightnessService brightnessService = DependencyService.Get<IBrightnessService>();
		public PaypointBarcodeContentView ()
		{
            InitializeComponent();
            SetOSLevelProperties();

            btnBack.Clicked += BackButtonClicked;
            closeButton.Clicked += CloseButtonClicked;
            Initial();
        }

        private async void Initial()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // The brightness is saved before the fetch, so closing restores it on every path.
                CurrentDeviceBrightnessValue = brightnessService.GetBrightness();
                StoreDataAccess storeDataAccess = new StoreDataAccess();
                BarCodeString = await storeDataAccess.GetPaypointBarcodeString();
                // A null or empty result shows the no-barcode label and leaves brightness
                // unchanged.
                if (!string.IsNullOrEmpty(BarCodeString))
                {
                    imageViewBarode.IsVisible = true;
                    // Brightness is raised only on the path that shows a barcode.
                    brightnessService.SetBrightness(1.0f);
                    lblNoBarcode.IsVisible = false;
                    
                    imageViewBarode.BarcodeValue = BarCodeString;
                }
                else
                {
                    lblNoBarcode.IsVisible = true;
                    imageViewBarode.IsVisible = false;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs after success or a swallowed failure, so the spinner always hides;
                // BarCodeString keeps whatever was assigned before any exception.
                DependencyService.Get<IProgressInterface>().Hide();
                lblBarcodeString.Text = BarCodeString;
                lblBarcodeString.IsVisible = true;
            }
        }

        private void CloseButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Brightness is restored before the modal is popped, so the earlier level returns
                // as the view leaves.
                brightnessService.SetBrightness(CurrentDeviceBrightnessValue);
                Navigation.PopModalAsync();
            }
            catch (Exception)
            {
            }
        }

        private void BackButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Same steps as the close handler, so either button restores brightness and
                // dismisses the modal.
                brightnessService.SetBrightness(CurrentDeviceBrightnessValue);
                Navigation.PopModalAsync();
            }
            catch (Exception)
            {

            }
        }

        private void SetOSLevelProperties()
        {
            #region iOS

            // Any platform other than iOS takes the else branch below.
            if (Device.RuntimePlatform == "iOS")
            {
                navigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                navigationGrid.HeightRequest = 44;
                headingLabel.HorizontalOptions = LayoutOptions.Center;
                headingLabel.TextColor = Color.FromHex("#E75158");
            }
            #endregion
            #region Android

            else
            {
                navigationGrid.BackgroundColor = Color.FromHex("#E75158");
                navigationGrid.HeightRequest = 56;
                headingLabel.TextColor = Color.White;
                headingLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                headingLabel.HorizontalTextAlignment = TextAlignment.Start;
            }

            #endregion
        }
    }
}
