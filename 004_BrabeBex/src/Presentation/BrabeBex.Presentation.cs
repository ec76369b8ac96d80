/*
 * A compiled XAML page for app updates: the constructor builds its controls and restyles the
 * navigation bar, label and cancel button per platform, and the update button's handler opens the
 * app's store listing.
 */
namespace BrabeBex.Presentation {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AppUpdatePage : global::Xamarin.Forms.ContentPage {

        public AppUpdatePage() {
            // Must run first, since it creates navigationGrid, pinLabel and cancelButton, which
            // the next call styles.
            this.InitializeComponent();
            this.SetPlatformSpecificAppearance();
        }

        private void SetPlatformSpecificAppearance() {
            // Exact string match, so every platform other than "iOS" takes the else branch.
            if ((global::Xamarin.Forms.Device.RuntimePlatform == "iOS")) {
                this.navigationGrid.HeightRequest = 44;
                this.navigationGrid.BackgroundColor = global::Xamarin.Forms.Color.FromHex("#F8F8F8");
                // The same hex color is the label text here and the bar background in the else
                // branch, so the two branches swap the color's roles.
                this.pinLabel.TextColor = global::Xamarin.Forms.Color.FromHex("#E75158");
                this.pinLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center;
            }
            else {
                this.navigationGrid.HeightRequest = 56;
                this.navigationGrid.BackgroundColor = global::Xamarin.Forms.Color.FromHex("#E75158");
                this.pinLabel.TextColor = global::Xamarin.Forms.Color.White;
                this.pinLabel.Margin = new global::Xamarin.Forms.Thickness(0, 16, 0, 0);
                this.cancelButton.Margin = new global::Xamarin.Forms.Thickness(0, 10, 0, 0);
                this.pinLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start;
            }
        }

        private async void UpdateButtonClicked(object sender, global::System.EventArgs e) => await Plugin.LatestVersion.CrossLatestVersion.Current.OpenAppInStore();
    }
}
