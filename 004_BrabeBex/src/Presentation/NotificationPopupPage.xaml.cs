using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPopupPage : PopupPage
    {
        public NotificationPopupPage()
        {
            InitializeComponent();
        }
        private void SelectButtonClicked(object sender, EventArgs e)
        {
            // Index 2 is the third tab, so reordering the bottom bar's children changes where this
            // lands.
            Global.bottomBarPage.CurrentPage = Global.bottomBarPage.Children[2];
        }
    }
}
