/*
 * Xamarin.Forms page that rebuilds its title and content every time it appears and swallows
 * back-button presses.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DashboardOnReportPage : ContentPage
{
    public DashboardOnReportPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        Title = Global.GetDynamicDashboardPageTitle("OnReport");
        Content = new DashboardOnReportContentView();
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true marks the back press as handled, so the page stays in place.
        return true;
    }
}
