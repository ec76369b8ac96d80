/*
 * Shows one dinner menu item in a popup by building a detail view model from that item and binding
 * the compiled XAML to it.
 */
using BrabeBex.ViewModels;
using BrabeBex.Models.DinnerMenu;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DinnerItemDetialPopupPagePage : PopupPage
    {
        public DinnerItemDetailPageViewModel ViewModel { get; set; }
        public DinnerItemDetialPopupPagePage(DinnerMealSelectionAvailableDay item)
        {
            InitializeComponent();
            ViewModel = new DinnerItemDetailPageViewModel(null, item);
            // Assigned after InitializeComponent, so the bindings created there resolve against
            // this view model.
            BindingContext = ViewModel;
        }
    }
}
