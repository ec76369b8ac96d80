/*
 * A XAML-compiled content view that builds its markup layout on construction and exposes two event
 * handlers.
 */
namespace BrabeBex.Presentation
{
    using System;

    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailMessageContentView : ContentView
    {
        public DetailMessageContentView()
        {
            // Builds the markup-declared elements, so any code using them must run after this
            // call.
            InitializeComponent();
        }

        private void Handle_Clicked(object sender, EventArgs e)
        {
        }

        private void ReplyButtonPressed(object sender, EventArgs e)
        {
        }
    }
}
