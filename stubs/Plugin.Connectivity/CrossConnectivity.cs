// Stand-in for the Plugin.Connectivity package (not served here). It reports the same network
// state as the Xamarin.Essentials stand-in, so one switch (Connectivity.NetworkAccess) takes the
// device off line for both.
using Plugin.Connectivity.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new DeviceConnectivity();

        sealed class DeviceConnectivity : IConnectivity
        {
            public bool IsConnected => Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}
