using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Device = Xamarin.Forms.Device;
using BrabeBex.DataAccess;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyContentView : ContentView
    {
        public PrivacyPolicyContentView()
        {
            InitializeComponent();

            ViewAnimation.AnimateAsync(this);
            SetProperties();
            // Not awaited, since CallWebView is async void; the constructor returns before the
            // check or download finishes.
            CallWebView();
        }

        /// <summary>
        /// Calls the web view property to check Internet connection
        /// and displays a lost connectivity message if there is no internet connection,
        /// or else it loads the web content
        /// </summary>
        public async void CallWebView()
        {
            if (DataAccess.DataAccess.CheckConnection())
            {
                // A failed download leaves the browser empty, as on the terms page.
                try
                {
                    await WebView();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(" ",Constant.LOST_CONNECTIVITY, "ok"); 
            }
        }
        /// <summary>
        /// Downloads the privacy statement content (webCite) and loads it into the WebView
        /// </summary>
        private async Task WebView()
        {
            WebClient webClient = new WebClient();

            // The fixed suffix is appended directly to the PRIVACY_POLICY base, so that constant
            // must end with the separator the address needs.
            string webCite = await webClient.DownloadStringTaskAsync(Constant.PRIVACY_POLICY + "PrivacyStatementContent"); 
            string _text;
            string _htmlText;
            _text = webCite;
            // The downloaded text goes into the body as it is, with no escaping, so any markup in
            // it is rendered by the WebView.
            _htmlText = "<html><body> " + _text + " </body></html>";
            var htmlSource = new HtmlWebViewSource();
            htmlSource.Html = _htmlText;

            Browser.Source = htmlSource;
        }

        /// <summary>
        /// Event Handler for the BackClicked
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        private void backClicked(object sender, EventArgs e)
        {
            // Set before the ProfilePage is created so that the new page sees the flag when it
            // builds.
            Global.shouldProfilePageAnimate = true;
            var privacyPolicyPage = new ProfilePage();
            // Back navigation swaps this view's Content for a new ProfilePage instead of popping a
            // page, so the profile view is rebuilt each time.
            Content = privacyPolicyPage;
        }

        /// <summary>
        /// Sets properties to controllers according to the platform.
        /// </summary>
        private void SetProperties()
        {
            // Other platforms get the taller header with white, left-aligned text.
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
                pinLabel.HorizontalOptions = LayoutOptions.Start;
            }
        }
    }
}
