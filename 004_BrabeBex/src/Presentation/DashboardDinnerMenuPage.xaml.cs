/*
 * Each time the dashboard page appears, it asks ConfigurationDataAccess to check enabled options
 * when a token exists, then runs the view model's load command. Only on the first appearance does
 * it check hidden menus. List taps go to the open-detail command, and the back button is
 * swallowed.
 */
using BrabeBex.DataAccess;
using BrabeBex.ViewModels;

using System;
using System.Threading.Tasks;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardDinnerMenuPage : ContentPage
    {
        public DashboardDinnerMenuPageViewModel ViewModel { get; set; }
        /// <summary>
        /// Set false only after the hidden-menu check completes, so if that check throws, it runs
        /// again next time.
        /// </summary>
        bool _isFirstPass = true;
        public DashboardDinnerMenuPage()
        {
            InitializeComponent();
            ViewModel = new DashboardDinnerMenuPageViewModel(Navigation);
            BindingContext = ViewModel;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Awaited so the option check finishes before loading starts.
            await GetAllModulesProperties();
            ViewModel.LoadCommand.Execute(null);
            if (_isFirstPass)
            {
                await ViewModel.CheckHiddenMenusAsync();
                _isFirstPass = false;
            }
        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page stays open.
            return true;
        }

        private async Task GetAllModulesProperties()
        {
            try
            {
                if (await DataAccess.DataAccess.GetToken(false) != null)
                {
                    ConfigurationDataAccess configurationDataAccess = new ConfigurationDataAccess();
                    await configurationDataAccess.CheckWhichOptionsAreEnabled();
                }
            }
            catch (Exception ex)
            {
                // Logged, not rethrown, so loading still proceeds.
                Log.Logger.Error(ex, "GetAllModulesProperties failed!");
            }
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing the selection below re-raises this event with null, which returns here;
                // clearing also lets the same item be tapped again.
                if ((sender as ListView).SelectedItem == null)
                {
                    return;
                }
                ViewModel.OpenDetailCommand.Execute((sender as ListView).SelectedItem);
                (sender as ListView).SelectedItem = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
