/*
 * A Xamarin.Forms ContentPage subclass that only adds five string properties.
 */
using Xamarin.Forms;

namespace BrabeBex.Models
{
    public class CustomListModel : ContentPage
    {
        public string MyTitle { get; set; }
        public string Discription { get; set; }
        public string MySubTitle { get; set; }
        public string Image { get; set; }
        public string SubImage { get; set; }

    }
}
