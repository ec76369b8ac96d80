/*
 * Each time the page appears it puts a new dinner money view in place and takes its title from
 * configuration; it ignores the back button.
 */
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DinnerMoneyContentPage : ContentPage
    {

        private DinnerMoneyContentView dinnerMoneyObj;

        public DinnerMoneyContentPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A new view replaces the old one on every appearance, so nothing from an earlier
            // visit is kept.
            dinnerMoneyObj = new DinnerMoneyContentView();
            this.Content = dinnerMoneyObj;
            this.Title = Global.ConfigurationData.MCAS_DinnerMoneyModule_Title;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the hardware back button does not
            // leave this page.
            return true;
        }
    }
}
