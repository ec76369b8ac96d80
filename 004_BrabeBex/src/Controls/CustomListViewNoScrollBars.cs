using Xamarin.Forms;

namespace BrabeBex.Controls
{
    /// <summary>
    /// List view drawn without scroll bars (the platform renderer hides them).
    /// </summary>
    public class CustomListViewNoScrollBars : ListView
    {
    }
}
