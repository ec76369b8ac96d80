/*
 * Builds the profile screen as a content view. The constructor wires the paypoint button, styles
 * the header for the platform and sets the biometric switch from the stored setting. It then
 * starts a load that is not awaited: that load shows the order-history controls or collapses the
 * paypoint row according to configuration, then fetches the paypoint balance behind a progress
 * overlay. The contact, privacy and terms handlers replace this view's Content with another view,
 * while the paypoint, PIN and password handlers push modal pages. The order-history handler
 * instead writes into a tab page of the global bottom bar.
 */
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Presentation.Paypoint;
using Serilog;
using System;
using Framework.Business.Parent.Contracts.Environment;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using BrabeBex.Presentation.Store;

namespace BrabeBex.Presentation
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfilePage : ContentView
	{
        /// <summary>
        /// Guards the change-PIN handler: it is cleared when the PIN modal opens, and nothing in
        /// this class sets it back to true.
        /// </summary>
        public bool isChangePINOptionSelected = true;
        public bool isAccountSettingsOptionSelected = true;

        public ProfilePage()
        {

            InitializeComponent();
            

       isChangePINOptionSelected = true;

            isAccountSettingsOptionSelected = true;
            btnPaypointBalance.Clicked += BtnPaypointBalance_Clicked;

            this.IsVisible = true;

            // The animation task is not awaited, so the setup below runs while it plays.
            if(Global.shouldProfilePageAnimate)
            {
                ViewAnimation.AnimateAsync(this);
            }
            SetProperties();
            // The switch starts in the same state as the stored biometric flag.
            if (Settings.isBiometricAuthenticationON)
            {
                toggleswitch.IsToggled = true;
            }
            else
            {
                toggleswitch.IsToggled = false;
            }
            // Initial is async void, so the constructor returns before the balance arrives, and
            // Initial's own catch absorbs any error.
            Initial();

        }

    private async void Initial()
        {
            try
            {
                // These order-history controls are only ever made visible here, never hidden, so
                // their hidden default must come from the XAML.
                if (Global.ConfigurationData.QUALEDOROnlinePaymentModuleEnabled)
                {

                    lblOrderHistory.IsVisible = true;
                    btnOrderHistory.IsVisible = true;
                    imageOrderHistory.IsVisible = true;
                    boxViewOrderHistory.IsVisible = true;

                }


            if (!Global.ConfigurationData.QUALEDORPayPointEnabled)
            {
                // A zero height hides the paypoint row while it stays in the grid.
                PayPointRow.Height = 0;
            }
            await Task.Delay(100);

            // The overlay is hidden both in LoadPaypointBalance's finally and in the finally
            // below, so it is hidden even when the load fails.
            DependencyService.Get<IProgressInterface>().Show("Loading...");
            await LoadPaypointBalance();
            }
            catch (Exception ex)
            {

                
            }
            finally
            {
                
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        private async Task LoadPaypointBalance()
        {
            try
            {

                PaypointDataAccess data = new PaypointDataAccess();
                var result = await data.GetUserPaypointBalance();

                var balance = result;
                // ToString("C") formats with the current culture, so under en-US a balance of 12.5
                // shows as "($12.50)". If the fetch or the conversion throws, the label keeps its
                // previous text.
                lblPaypointBalance.Text = "(" + System.Convert.ToDouble(balance).ToString("C") + ")";

            }
            catch (Exception ex)
            { 

            }
            finally
            {
                
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
        private void SetProperties()
        {
            // The header is stretched to the width of the app's main page as it is at this moment.
            HeaderLabel.WidthRequest = Application.Current.MainPage.Width;
            lblAppVersionName.Text = Global.appVersion;
            if (Device.RuntimePlatform == "iOS")
            {
                HeaderLabel.BackgroundColor = Color.FromHex("#F8F8F8");
                HeaderLabel.HeightRequest = 44;
                HeaderLabel.HorizontalOptions = LayoutOptions.Center;
                HeaderLabel.HorizontalTextAlignment = TextAlignment.Center;
                HeaderLabel.TextColor = Color.FromHex("#E75158");
            }
            else
            {
                HeaderLabel.BackgroundColor = Color.FromHex("#E75158");
                HeaderLabel.HeightRequest = 56;
                HeaderLabel.TextColor = Color.White;
                HeaderLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                // On Android and other non-iOS platforms the title is replaced and indented with
                // leading spaces, while iOS keeps the XAML text centred.
                HeaderLabel.Text = "      Profile";
                HeaderLabel.WidthRequest = Application.Current.MainPage.Width;
            }
        }
        private async void GoToSchoolContantInformationPageAsync(object sender, EventArgs e)     {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var service = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();
                // The refresh finishes before the contact view is created. On failure the overlay
                // is hidden, the error is logged, and this view stays in place.
                await service.RefreshSelectedSchoolDetailsAsync();

                DependencyService.Get<IProgressInterface>().Hide();

                ContactInformationContentView schoolsListView = new ContactInformationContentView();
                Content = schoolsListView;

                

            }
            catch (Exception ex){
                DependencyService.Get<IProgressInterface>().Hide();
                Log.Logger.Error(ex, "GoToSchoolContantInformationPageAsync failed!");
            }
        }
        private void BtnPaypointBalance_Clicked(object sender, EventArgs e)
        {
            // The push is not awaited, so an error in it is not caught here.
            this.Navigation.PushModalAsync(new PaypointBarcodeContentViewPage());

        }

        private async void BtnOrderHistoryClicked(object sender, EventArgs e)
        {

            // Assumes the bottom bar has at least five children. The history is fetched before the
            // swap, so the tab shows filled content rather than an empty view.
            var page = Global.bottomBarPage.Children[4] as ContentPage;
            OrderHistoryContentView orderHistoryContentView = new OrderHistoryContentView();
            await orderHistoryContentView.GetOrderHistory();

            page.Content = orderHistoryContentView;
        }


        private void GoToChangePinAsync(object sender, EventArgs e)    {
            if (isChangePINOptionSelected)
            {
                try
                {
                    isChangePINOptionSelected = false;
                    // This view is passed to the PIN page, so that page holds a reference to it
                    // and its public flags.
                    this.Navigation.PushModalAsync(new ChangePinPage(this));
                }
                catch (Exception ex)
                {


                }
            }
        }

        private void GoToPrivacyPolicyAsync(object sender, EventArgs e)
        {
            try
            {
                PrivacyPolicyContentView privacyPolicy = new PrivacyPolicyContentView();
                // Swapping Content replaces the whole profile layout inside this view, instead of
                // navigating to a new page.
                Content = privacyPolicy;
            }
            catch (Exception ex)
            {


            }
        }

        private void GoToTermsAndConditions(object sender, EventArgs e)
        {
            try
            {
                TermsAndConditionContentView termsandconditions = new TermsAndConditionContentView();
                Content = termsandconditions;
            }
            catch (Exception ex)
            {


            }
        }
        void Handle_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // The toggle writes straight to the stored setting, so later reads of Settings see
                // the change at once.
                if (e.Value == true)
                {
                    Settings.isBiometricAuthenticationON = true;
                }
                else
                {
                    Settings.isBiometricAuthenticationON = false;
                }

            }
            catch (Exception ex)
            {
            }
        }
        void AccountSettingsButtonPressed(System.Object sender, System.EventArgs e)
		{
            // Unlike the PIN handler this one has no guard, so each tap pushes another modal page.
            this.Navigation.PushModalAsync(new UpdatePasswordPage());
		}


    }
}
