/*
 * A popup page whose OK button pops the topmost popup off the popup navigation stack, with
 * animation, which closes this alert.
 */
namespace BrabeBex.Presentation {
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Forms;
    using System;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MessageSentAlertView : Rg.Plugins.Popup.Pages.PopupPage {

        public MessageSentAlertView() {
            this.InitializeComponent();
            okButton.Clicked += OkButton_Clicked;
        }

        async void OkButton_Clicked(object sender, EventArgs e) {
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
        }
    }
}
