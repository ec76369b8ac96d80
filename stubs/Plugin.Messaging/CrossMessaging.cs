// Stand-in for the Plugin.Messaging package (not served here): e-mail and phone calls are
// reported as device actions.
using System.Diagnostics;

namespace Plugin.Messaging
{
    public interface IEmailTask
    {
        void SendEmail(string to, string subject, string message);
    }

    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }

        void MakePhoneCall(string number);
    }

    public interface IMessaging
    {
        IEmailTask EmailMessenger { get; }

        IPhoneCallTask PhoneDialer { get; }
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new DeviceMessaging();

        /// <summary>
        /// Sending and dialing only write trace lines, while the plugin opens the mail or phone
        /// app; CanMakePhoneCall is always true.
        /// </summary>
        sealed class DeviceMessaging : IMessaging, IEmailTask, IPhoneCallTask
        {
            public IEmailTask EmailMessenger => this;

            public IPhoneCallTask PhoneDialer => this;

            public bool CanMakePhoneCall => true;

            public void SendEmail(string to, string subject, string message) =>
                Trace.WriteLine($"e-mail to {to}: {subject}", "Device");

            public void MakePhoneCall(string number) => Trace.WriteLine("dial " + number, "Device");
        }
    }
}
