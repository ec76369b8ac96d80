/*
 * Shows terms and conditions text in this view. The constructor loads the layout, starts the entry
 * animation, styles the navigation bar per platform, and then fetches the text if a connection is
 * available, otherwise it shows a lost-connectivity alert. Pressing back replaces this view's
 * content with a new ProfilePage.
 */
using BrabeBex.DataAccess;
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionContentView : ContentView
    {
        public TermsAndConditionContentView()
        {
            InitializeComponent();
            ViewAnimation.AnimateAsync(this);
            // SetProperties reads MainPage.Width, so a current MainPage must already exist.
            SetProperties();
            CallWebView();
            Global.IsBackbuttonenabledforTermsAndConditionPage = true;
        }
        /// <summary>
        /// Async void means the constructor does not wait for the download or the alert to finish.
        /// </summary>
        public async void CallWebView()
        {
            var result = DataAccess.DataAccess.CheckConnection();
            if (result)
            {
                WebView();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, "ok");
            }
        }
        async void WebView()
        {
            // Any failure in the download or in building the page is swallowed, so the Browser
            // keeps whatever source it had.
            try
            {
                var client = new WebClient();
                var responseString = await client.DownloadStringTaskAsync(Constant.TERMS_AND_CONDITION + "TermsAndConditionsContent");
                var result = responseString;
                // The response is treated as an HTML fragment and wrapped in html and body tags
                // for the web view.
                var GetPageSourceResult = "<html><body> " + result + " </body></html>";
                var htmlWebViewSource = new HtmlWebViewSource { Html = GetPageSourceResult };
                Browser.Source = htmlWebViewSource;
            }
            catch (Exception)
            {
            }
        }

        private void backClicked(object sender, EventArgs e)
        {
            Global.shouldProfilePageAnimate = true;
            var profilePage = new ProfilePage();
            // This swaps this view's own content instead of navigating, so this view stays in
            // place and hosts the profile page.
            this.Content = profilePage;
        }
        void SetProperties()
        {
            navigationGrid.WidthRequest = Application.Current.MainPage.Width;
            // iOS gets a 44-high bar with a centered title, while other platforms get a 56-high
            // bar with a start-aligned title and top margins.
            if (Device.RuntimePlatform == "iOS")
            {
                navigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                navigationGrid.HeightRequest = 44;
                pinLabel.HorizontalOptions = LayoutOptions.Center;
                pinLabel.TextColor = Color.FromHex("#E75158");
            }
            else
            {
                navigationGrid.BackgroundColor = Color.FromHex("#E75158");
                navigationGrid.HeightRequest = 56;
                pinLabel.TextColor = Color.White;
                pinLabel.Margin = new Thickness(0, 10, 0, 0);
                cancelButton.Margin = new Thickness(0, 8, 0, 0);
                pinLabel.HorizontalOptions = LayoutOptions.Start;
            }
        }
    }
}
