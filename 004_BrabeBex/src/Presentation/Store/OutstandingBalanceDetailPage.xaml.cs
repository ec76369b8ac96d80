/*
 * Shows an outstanding balance's detail view, titled with its club name when present, and reloads
 * its attachments on each appearance. A static appearance counter, reset by the constructor,
 * decides when to swap in a view built without the model if the shared schedule is still null.
 */
using BrabeBex.Models.Store;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Store;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class OutstandingBalanceDetailPage : ContentPage
{
    private static int refreshPage;

    public OutstandingBalanceDetailPage(OutstandingBalanceModel ob)
    {
        InitializeComponent();
        Global.StudentClubsAndTripsSchedule = null;
        refreshPage = 0;
        if (!string.IsNullOrEmpty(ob.ClubName)) 
        {
            Title = ob.ClubName;
        }
        Content = new OutstandingBalanceDetailContentView(ob);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        var Detail = this.Content as OutstandingBalanceDetailContentView;

        await Detail.PopulateAttachmentList();

        refreshPage++;

        // && binds before ||, so iOS swaps from the second appearance and Android from the third.
        // Other platforms never swap.
        if (Device.RuntimePlatform == "iOS" && refreshPage > 1 || Device.RuntimePlatform == "Android" && refreshPage > 2)
        {
            if (Global.StudentClubsAndTripsSchedule == null) 
            {
                Content = new OutstandingBalanceDetailContentView();
            }
        }
    }
}
