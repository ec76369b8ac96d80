// Stand-in for the Plugin.Fingerprint package (not served here): by default a device without a
// sensor. Tests set SensorAvailable (and NextResult, what the user's finger does).
using System.Diagnostics;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        /// <summary>Whether the device has a usable fingerprint sensor.</summary>
        public static bool SensorAvailable { get; set; }

        /// <summary>Whether the next authentication prompt succeeds (when a sensor is available).</summary>
        public static bool NextResult { get; set; } = true;

        public static IFingerprint Current { get; } = new DeviceFingerprint();

        sealed class DeviceFingerprint : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(SensorAvailable);

            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
            {
                Trace.WriteLine($"fingerprint prompt {authRequestConfig.Title}: {authRequestConfig.Reason}", "Device");
                return Task.FromResult(new FingerprintAuthenticationResult { Authenticated = SensorAvailable && NextResult });
            }
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);

        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig);
    }
}
