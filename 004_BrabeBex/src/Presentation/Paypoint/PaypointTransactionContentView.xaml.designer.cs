namespace BrabeBex.Presentation.Paypoint
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaypointTransactionContentView : global::Xamarin.Forms.ContentView
    {
        public PaypointTransactionContentView()
        {
            this.InitializeComponent();
            btnBack.Clicked += BtnBack_Clicked;
            btnPaypointBarcode.Clicked += BtnPaypointBarcode_Clicked;
            SetOSLevelProperties();
        }
        
        private void SetOSLevelProperties()
        {
            if(Device.RuntimePlatform == "iOS"){
                navigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                navigationGrid.HeightRequest = 44;
                headingLabel.HorizontalOptions = LayoutOptions.Center;
                headingLabel.TextColor = Color.FromHex("#E75158");
            }
            else
            {
                navigationGrid.BackgroundColor = Color.FromHex("#E75158");
                navigationGrid.HeightRequest = 56;
                headingLabel.TextColor = Color.White;
                headingLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                headingLabel.HorizontalTextAlignment = TextAlignment.Start;                
            }

        }

        void BtnPaypointBarcode_Clicked(object sender, EventArgs e)
        {
            this.Content = new PaypointBarcodeContentView();
        }

        void BtnBack_Clicked(object sender, EventArgs e){
            ProfilePage profilePage = new ProfilePage();
            this.Content = profilePage;
        }
    }
}
