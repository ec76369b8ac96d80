// Stand-in for the Syncfusion PDF viewer: keeps the loaded PDF's bytes and shows its page count and
// size as text, with the unlicensed notice. It does not render pages.
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class SfPdfViewer : ContentView
    {
        static readonly Regex PageObject = new Regex(@"/Type\s*/Page(?![A-Za-z])");

        public SfPdfViewer()
        {
            Trace.WriteLine("SfPdfViewer runs unlicensed.", "Syncfusion");
            Content = new StackLayout { Children = { new Label { Text = "No document loaded" }, UnlicensedLabel() } };
        }

        public byte[] DocumentData { get; private set; }

        public int PageCount { get; private set; }

        public void LoadDocument(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            DocumentData = buffer.ToArray();
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(DocumentData);
            var header = text.IndexOf("%PDF-");
            // Pages are counted by matching "/Type /Page" markers (the lookahead skips "/Type
            // /Pages") when "%PDF-" lies in the first 1024 bytes, not by reading the page tree as
            // Syncfusion does.
            PageCount = header >= 0 && header < 1024 ? PageObject.Matches(text).Count : 0;
            var summary = PageCount > 0
                ? $"PDF document: {PageCount} page(s), {DocumentData.Length} bytes"
                : $"Not a PDF document ({DocumentData.Length} bytes)";
            Content = new StackLayout { Children = { new Label { Text = summary }, UnlicensedLabel() } };
        }

        static Label UnlicensedLabel() => new Label { Text = "Unlicensed PDF viewer" };
    }
}
