/*
 * Loads the given url into a web view, styles the top bar per platform, and leaves by popping the
 * modal stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage
    {
       
        public SignUpPage(string url)
        {
            // Must run first: it builds WebViewMain, NavigationGrid and pinLabel from the XAML.
            InitializeComponent();
            WebViewMain.Source = url;
            SetOSLevelProperties();
        }

        async void CancelButtonPressed(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        void SetOSLevelProperties()
        {
            // iOS gets a light 44-unit bar with a centered label; other platforms get a colored
            // 56-unit bar with a start-aligned white label.
            if(Device.RuntimePlatform == Device.iOS)
            {
                NavigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                NavigationGrid.HeightRequest = 44;
                pinLabel.HorizontalOptions = LayoutOptions.Center;
                pinLabel.TextColor = Color.FromHex("#E75158");
            }
            else
            {
                NavigationGrid.BackgroundColor = Color.FromHex("#E75158");
                NavigationGrid.HeightRequest = 56;
                pinLabel.TextColor = Color.White;
                pinLabel.HorizontalOptions = LayoutOptions.Start;
            }
        }
    }
}
