/*
 * Code-behind for a modal page that lets the user either close it or wipe all stored accounts and
 * start again with a new PIN. The constructor builds the XAML view and then styles the navigation
 * bar for the platform. Cancel and a "No" answer both pop the top modal, but only when the modal
 * stack holds a page. On "Yes", each stored account's token is fetched, each linked account is
 * passed to Global.DeRegisterDeviceAsync, and then environment, settings and global state are
 * reset before the root page is replaced.
 */
namespace BrabeBex.Presentation {
    using System;
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;
    using global::Microsoft.Extensions.DependencyInjection;
    
    
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class ForgotPinPage : ContentPage {
        
        async void Handle_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // Skips the pop when nothing is shown modally, so a tap then does nothing.
                if (Navigation != null && Navigation.ModalStack != null && Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
            }
            catch(Exception)
            {
                
            }
        }
        
        public ForgotPinPage() {
            this.InitializeComponent();
            // Must follow InitializeComponent, because it sets cancelButton, NavigationGrid and
            // pinLabel, which that call creates from the XAML.
            SetProperties();
        }
        
        void SetProperties()
        {
            // iOS gets a text Cancel button and a light 44-high bar with a centred red title;
            // other platforms get a cross icon and a red 56-high bar with a white, left-aligned
            // title.
            if (Device.RuntimePlatform == Device.iOS)
            {
                cancelButton.Text = "Cancel";
                NavigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                NavigationGrid.HeightRequest = 44;
                pinLabel.HorizontalOptions = LayoutOptions.Center;
                pinLabel.TextColor = Color.FromHex("#E75158");
            }
            else
            {
                cancelButton.Text = " ";
                cancelButton.Image = "Cross.png";
                // The negative left margin pulls the title 20 units towards the cross button.
                pinLabel.Margin = new Thickness(-20, 0, 0, 0);
                cancelButton.TextColor = Color.White;
                NavigationGrid.BackgroundColor = Color.FromHex("#E75158");
                NavigationGrid.HeightRequest = 56;
                pinLabel.TextColor = Color.White;
                pinLabel.HorizontalOptions = LayoutOptions.Start;
            }
        }
        
        async void ResetButtonPressed(object sender, System.EventArgs e)
        {
            try
            {
                // DisplayAlert yields true for "Yes" and false for "No".
                if(await DisplayAlert(" ", "All Associated accounts will be deleted in this process, are you sure you want to proceed ?", "Yes", "No"))
                {
                    // GetRequiredService throws if a service is missing, and the catch below logs
                    // it with nothing reset.
                    var accountStore = AppContainer.ServiceProvider.GetRequiredService<Framework.Business.Parent.Contracts.Environment.IAccountStore>();
                    var baseAddressStore = AppContainer.ServiceProvider.GetRequiredService<Framework.Business.Contracts.Environment.IBaseAddressStore>();
                    var appEnvironment = AppContainer.ServiceProvider.GetRequiredService<Framework.Business.Parent.Contracts.Environment.IAppEnvironment>();
                    var svcTokenProvider = AppContainer.ServiceProvider.GetRequiredService<Framework.Business.Parent.Contracts.Environment.IServiceTokenProvider>();

                    foreach (var account in accountStore.GetAccounts())
                    {
                        var accountProfile = accountStore.GetSelectedAccountProfile(account);
                        var token = await svcTokenProvider.GetTokenAsync(account, accountProfile, invalidateCache: false);
                        foreach (var linkedAccount in token.AuthenticationToken.LinkedAccounts)
                        {
                            string linkedBaseAddress = await baseAddressStore.GetBaseAddressAsync(linkedAccount.SchoolID, Framework.WebServices.Enums.UserType.Parent, false);
                            // A ContactID that is not numeric makes int.Parse throw, which ends
                            // the whole reset before ResetAsync runs.
                            var linkedServiceToken = new Framework.WebServices.Models.Authentication.ServiceToken(token, linkedAccount.SchoolID,linkedBaseAddress, int.Parse(linkedAccount.ContactID));
                            // This call is not awaited, so the loop goes on at once.
                            Global.DeRegisterDeviceAsync(linkedServiceToken);
                        }
                    }
                    // Runs only after the loop has read every account and token.
                    await appEnvironment.ResetAsync();
                    Helpers.Settings.ClearSettings();
                    Global.Reset();
                    // Back to the first start: a new PIN page asks to choose a PIN.
                    Application.Current.MainPage = new NavigationPage(new FirstPinPage());
                }
                else
                {
                    // "No" closes the page the same way Cancel does.
                    if (Navigation != null && Navigation.ModalStack != null && Navigation.ModalStack.Count > 0)
                    {
                        await Navigation.PopModalAsync();
                    }
                }
            }
            catch(Exception exe)
            {
                // On any failure the current page stays as it was.
                Serilog.Log.Logger.Error(exe, "ResetButtonPressed() failed!");
            }
        }
    }
}
