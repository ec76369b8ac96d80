/*
 * A Xamarin.Forms page that, each time it appears, replaces its content with a newly built
 * PaypointBarcodeContentView.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Paypoint
{
 [XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PaypointBarcodeContentViewPage : ContentPage
{
	public PaypointBarcodeContentViewPage ()
	{
		InitializeComponent ();
	}
    PaypointBarcodeContentView _obj;
    protected override void OnAppearing()
    {
        // Runs on every appearance, so any content from InitializeComponent and the previous view
        // are replaced.
        _obj = new PaypointBarcodeContentView();
        this.Content = _obj;
    }
}
}
