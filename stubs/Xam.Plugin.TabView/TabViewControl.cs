// Stand-in for Xam.Plugin.TabView's TabViewControl; the app only creates one and never shows it.
using Xamarin.Forms;

namespace Xam.Plugin.TabView
{
    public class TabViewControl : ContentView
    {
    }
}
