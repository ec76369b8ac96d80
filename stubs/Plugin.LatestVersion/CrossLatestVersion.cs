// Stand-in for the Plugin.LatestVersion package (not served here): the installed version and a
// request to open the app's store page, reported as a device action.
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        string InstalledVersionNumber { get; }

        Task OpenAppInStore();
    }

    public static class CrossLatestVersion
    {
        /// <summary>
        /// The installed app version. Defaults to the entry assembly's informational version (or
        /// its version); the phone host or a test may set it.
        /// </summary>
        public static string AppVersion { get; set; } = EntryVersion();

        public static ILatestVersion Current { get; } = new LatestVersion();

        static string EntryVersion()
        {
            var assembly = Assembly.GetEntryAssembly();
            var version = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? assembly?.GetName().Version?.ToString() ?? "1.0.0";
            var plus = version.IndexOf('+');
            return plus < 0 ? version : version.Substring(0, plus);
        }

        sealed class LatestVersion : ILatestVersion
        {
            public string InstalledVersionNumber => AppVersion;

            public Task OpenAppInStore()
            {
                Trace.WriteLine("open store", "Device");
                return Task.CompletedTask;
            }
        }
    }
}
