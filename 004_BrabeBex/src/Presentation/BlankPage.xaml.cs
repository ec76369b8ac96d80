/*
 * A Xamarin.Forms content page whose content comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlankPage : ContentPage
    {
        public BlankPage()
        {
            // Loads the XAML-defined content; named elements stay null until this call runs.
            InitializeComponent();
        }
        
    }
}
