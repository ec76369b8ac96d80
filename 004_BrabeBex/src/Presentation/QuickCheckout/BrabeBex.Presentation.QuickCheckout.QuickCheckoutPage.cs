namespace BrabeBex.Presentation.QuickCheckout {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("/Users/runner/work/1/s/BrabeBex/Presentation/QuickCheckout/QuickCheckoutPage.xaml")]
    public class QuickCheckoutPage : global::Xamarin.Forms.ContentPage {
        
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

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(QuickCheckoutPage));
        }
    }
}
