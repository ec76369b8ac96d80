/*
 * Builds each analytics event's properties, adds the shared Success and Reason entries in Send,
 * and passes the result to the app logger.
 */
using System.Collections.Generic;
using Framework.Logging.Contracts;
using Microsoft.Extensions.DependencyInjection;

namespace BrabeBex.Helpers
{
    /// <summary>
    /// Sends the sign-in and account analytics events through the app logger.
    /// </summary>
    public static class EventSender
    {
        public static void SendInitAppEnvironmentEvent(bool success, string reason)
        {
            Send(Constant.InitAppEnvironmentEvent, success, reason, new Dictionary<string, string>());
        }

        public static void SendAddAccountEvent(bool withProfileSelection, bool success, string reason, int profileCount)
        {
            // Values go through ToString, so true becomes "True" and a profile count of 3 becomes
            // "3".
            Send(Constant.AddAccountEvent, success, reason, new Dictionary<string, string>
            {
                ["WithProfileSelection"] = withProfileSelection.ToString(),
                ["ProfileCount"] = profileCount.ToString()
            });
        }

        public static void SendSwitchAccountEvent(bool success, bool withProfileSelection, string reason)
        {
            Send(Constant.SwitchAccountEvent, success, reason, new Dictionary<string, string>
            {
                ["WithProfileSelection"] = withProfileSelection.ToString()
            });
        }

        private static void Send(string name, bool success, string reason, Dictionary<string, string> properties)
        {
            // These are set after the caller's entries, so these two keys always win over any
            // caller entry of the same name.
            properties["Success"] = success.ToString();
            properties["Reason"] = reason;
            // Resolved on every call, so AppContainer.ServiceProvider must be built before the
            // first event; GetRequiredService throws if no IAppLogger is registered.
            AppContainer.ServiceProvider.GetRequiredService<IAppLogger>().TrackEvent(name, properties);
        }
    }
}
