/*
 * Shows an option's link in a web view, with a progress indicator shown when the page appears and
 * hidden after the web view finishes a navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrabeBex.Models;
using BrabeBex.Helpers;
using Newtonsoft.Json;
using BrabeBex.DataAccess;

namespace BrabeBex.Presentation.Options
{
    public partial class OptionsFormPage : ContentPage
    {
        public OptionsFormPage(OptionDTO optionDto)
        {
            InitializeComponent();

            WebViewMain.Source = optionDto.Link;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IProgressInterface>().Show("Loading...");
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so this page is not popped by it.
            return true;
        }

        private void WebViewMain_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            DependencyService.Get<IProgressInterface>().Hide();
        }
    }
}
