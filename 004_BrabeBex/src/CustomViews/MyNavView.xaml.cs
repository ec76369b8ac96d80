using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.CustomViews
{
    /// <summary>
    /// Title bar for pages that hide the navigation bar: a title and an optional left (back)
    /// button whose taps are reported by OnLeftButtonTapped.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyNavView : ContentView
    {
        public event EventHandler OnLeftButtonTapped;

        public MyNavView()
        {
            InitializeComponent();
        }

        public bool IsLeftButtonVisible
        {
            get => btnLeft.IsVisible;
            set => imgLeft.IsVisible = btnLeft.IsVisible = value;
        }

        public ImageSource LeftImage
        {
            get => imgLeft.Source;
            set => imgLeft.Source = value;
        }

        public string TitleTest
        {
            get => headingLabel.Text;
            set => headingLabel.Text = value;
        }

        void LeftButtonClicked(object sender, EventArgs e)
        {
            OnLeftButtonTapped?.Invoke(this, e);
        }
    }
}
