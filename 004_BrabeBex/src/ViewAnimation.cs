/*
 * Animation entry points for a ContentView and a ListView; both bodies are empty and leave the
 * view unchanged.
 */
using Xamarin.Forms;

namespace BrabeBex
{
	public static class ViewAnimation
	{
        #region Public Methods

        public static async void AnimateAsync(ContentView contentView)
        {
        }

        public static async void AnimateAsync(ListView listView)
        {
        }

        #endregion
    }
}
