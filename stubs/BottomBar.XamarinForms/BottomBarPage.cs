// Stand-in for BottomBar.XamarinForms: a TabbedPage whose tabs sit in a bottom bar, and the badge
// count a tab shows (kept as an attached property so the host can read it).
using Xamarin.Forms;

namespace BottomBar.XamarinForms
{
    public class BottomBarPage : TabbedPage
    {
        public enum BarThemeTypes
        {
            Light,
            DarkWithAlpha,
            DarkWithoutAlpha
        }

        /// <summary>True: every tab keeps its title shown; false: only the current tab's.</summary>
        public bool FixedMode { get; set; }

        public BarThemeTypes BarTheme { get; set; }
    }

    public static class BottomBarPageExtensions
    {
        public static readonly BindableProperty BadgeCountProperty =
            BindableProperty.CreateAttached("BadgeCount", typeof(int), typeof(BottomBarPageExtensions), 0);

        public static void SetBadgeCount(this Page page, int badgeCount) => page.SetValue(BadgeCountProperty, badgeCount);

        public static int GetBadgeCount(this Page page) => (int)page.GetValue(BadgeCountProperty);
    }
}
