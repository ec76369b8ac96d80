using Xamarin.Forms;

namespace BrabeBex.Controls
{
    /// <summary>
    /// A ListView that never shows scroll bars (used inside pages that scroll as a whole).
    /// </summary>
    public class CustomListViewNoScrollBars : ListView
    {
        public CustomListViewNoScrollBars()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
        }
    }
}
