using Xamarin.Forms;

namespace BrabeBex.Controls
{
    /// <summary>
    /// Payment web page host; script calls go through WebView.EvaluateJavaScriptAsync.
    /// </summary>
    public class CustomWebView : WebView
    {
    }
}
