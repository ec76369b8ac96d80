// Stand-in for the Plugin.HtmlLabel package (not served here): a Label whose Text holds HTML.
// A phone renders the markup; PlainText gives the same text without tags for a text host.
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Plugin.HtmlLabel
{
    public class HtmlLabel : Label
    {
        static readonly Regex LineBreak = new Regex(@"<\s*(br|/p|/div|/li|/h\d)\s*/?\s*>", RegexOptions.IgnoreCase);
        static readonly Regex Tag = new Regex("<[^>]*>");

        /// <summary>Text with line-ending tags turned into new lines, other tags removed and entities decoded.</summary>
        public string PlainText => Text == null
            ? null
            : WebUtility.HtmlDecode(Tag.Replace(LineBreak.Replace(Text, "\n"), "")).Trim();
    }
}
