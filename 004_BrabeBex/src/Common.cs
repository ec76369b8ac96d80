using Xamarin.Forms;

namespace BrabeBex
{
    /// <summary>
    /// Shared page helpers.
    /// </summary>
    public class Common
    {
        public void HideKeyBoardAndroid()
        {
            DependencyService.Get<IHideKeyBoard>()?.DismissKeyboard();
        }
    }
}
