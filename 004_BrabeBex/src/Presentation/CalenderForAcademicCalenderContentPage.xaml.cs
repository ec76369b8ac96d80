/*
 * Code-behind for a compiled XAML page that only builds its layout and adds no behavior of its
 * own.
 */
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalenderForAcademicCalenderContentPage : ContentPage
    {
        public CalenderForAcademicCalenderContentPage()
        {
            InitializeComponent();
        }

    }
}
