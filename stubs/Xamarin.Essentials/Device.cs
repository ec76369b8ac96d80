// Stand-in for Xamarin.Essentials DeviceInfo, DeviceDisplay and Browser (the served package
// throws off a phone). Values are settable by the phone host or tests; opening the browser is
// reported as a device action.
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>The operating system version of the device.</summary>
        public static string VersionString { get; set; } = Environment.OSVersion.Version.ToString();
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>Width in pixels.</summary>
        public double Width { get; }

        /// <summary>Height in pixels.</summary>
        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920, 3);
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Trace.WriteLine("open browser " + uri, "Device");
            return Task.CompletedTask;
        }
    }
}
