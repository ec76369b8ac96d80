/*
 * Code-behind for a dinner menu detail page that builds a view model from the passed menu group,
 * list, content area and two balances, and binds to it. The tap and list-selection handlers take a
 * parameter from the tapped element or the selected item and hand it to the view model's commands
 * or OpenSelectedMenu. Days flagged hidden get a warning alert instead of a selection. The shared
 * Global.StudentMenuSelections decides whether appearing reloads data.
 */
using BrabeBex.Models.DinnerMenu;
using BrabeBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardDinnerMenuDetailPage : ContentPage
    {
        public DashboardDinnerMenuDetailPageViewModel ViewModel { get; set; }

        public DashboardDinnerMenuDetailPage(DinnerMenuDayGroupModel menuDisplayGroupedModel, decimal dinnerBalance, decimal currentDinnerBalance)
        {
            InitializeComponent();
            // Clearing the global here makes the first OnAppearing call Load; if it is set later,
            // returning to this page skips the reload.
            Global.StudentMenuSelections = null;
            ViewModel = new DashboardDinnerMenuDetailPageViewModel(Navigation, menuDisplayGroupedModel, this.MenuList, this.contentMain, dinnerBalance, currentDinnerBalance);
            BindingContext = ViewModel;
        }

        private async void RadioButton_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // A hidden day shows the warning and returns, so SelectOptionCommand never runs
                // for it.
                if (e is TappedEventArgs tappedEvent && tappedEvent.Parameter is DinnerMealSelectionAvailableDay selectedListItem && selectedListItem.IsHidden)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Warning", "You cannot make selections from this menu as it has been made unavailable. Please make a selection from a different menu.", Constant.OK_Message);
                    return;
                }

                // Expects an Image whose first gesture recognizer is a TapGestureRecognizer; any
                // other shape throws, and the catch only logs it.
                var t = (sender as Image).GestureRecognizers[0] as TapGestureRecognizer;
                ViewModel.SelectOptionCommand.Execute(t.CommandParameter);
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "RadioButton_Clicked failed!");
            }

        }

        private void DetailButton_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                var t = (sender as Image).GestureRecognizers[0] as TapGestureRecognizer;
                ViewModel.OpenDetailCommand.Execute(t.CommandParameter);
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "DetailButton_Clicked failed!");
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                var tapGestureRecognizer = (sender as StackLayout).GestureRecognizers[0] as TapGestureRecognizer;
                // A parameter that is not a DinnerMenuDisplayModel reaches OpenSelectedMenu as
                // null.
                var menuSelectionDayModel = tapGestureRecognizer.CommandParameter as DinnerMenuDisplayModel;
                ViewModel.OpenSelectedMenu(menuSelectionDayModel);
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "TapGestureRecognizer_Tapped failed!");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BrabeBex.Global.StudentMenuSelections == null)
            {
                ViewModel.Load();
            }
        }

        private async  void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if(e.SelectedItem is DinnerMealSelectionAvailableDay selectedListItem && selectedListItem.IsHidden)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Warning", "You cannot make selections from this menu as it has been made unavailable. Please make a selection from a different menu.", Constant.OK_Message);
                return;
            }

            // This handler has no catch. Any selection that is not a
            // DinnerMealSelectionAvailableDay, including null, runs the command with null.
            var selectedItem = e.SelectedItem as DinnerMealSelectionAvailableDay;
            ViewModel.SelectOptionCommand.Execute(selectedItem);
        }
    }
}
