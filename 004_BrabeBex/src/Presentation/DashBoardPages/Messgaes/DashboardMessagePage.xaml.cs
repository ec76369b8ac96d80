/*
 * Code-behind for a dashboard messages view whose constructor only loads its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages.Messgaes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardMessagePage : ContentView
    {
        public DashboardMessagePage()
        {
            // Builds the XAML-declared controls; named elements are unusable until this runs.
            InitializeComponent();
        }
    }
}
