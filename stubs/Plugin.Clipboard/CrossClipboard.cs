// Stand-in for the Plugin.Clipboard package (not served here): the device clipboard holds the
// last text copied, and copying is reported as a device action.
using System.Diagnostics;

namespace Plugin.Clipboard
{
    public interface IClipboard
    {
        void SetText(string text);

        string GetText();
    }

    public static class CrossClipboard
    {
        public static IClipboard Current { get; } = new DeviceClipboard();

        sealed class DeviceClipboard : IClipboard
        {
            volatile string text;

            public void SetText(string text)
            {
                this.text = text;
                Trace.WriteLine("copy to clipboard " + text, "Device");
            }

            public string GetText() => text;
        }
    }
}
