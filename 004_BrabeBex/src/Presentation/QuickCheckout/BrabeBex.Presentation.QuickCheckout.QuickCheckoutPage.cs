namespace BrabeBex.Presentation.QuickCheckout {
    public partial class QuickCheckoutPage : global::Xamarin.Forms.ContentPage {
        
        public QuickCheckoutPage() {
            this.InitializeComponent();
        }
        
        protected override async void OnAppearing()
        {
            // Call base method.
            base.OnAppearing();

            if (this.Content is QuickCheckoutContentView content)
                await content.Initial();
        }
    }
}
