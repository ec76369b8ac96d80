// Stand-in for the app's platform head project (Android): creates the app, hands it push notifications,
// and registers the platform implementations it asks DependencyService for. The only file that names
// the app's types.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using BrabeBex;
using BrabeBex.Interfaces;
using Plugin.LatestVersion;
using Xamarin.Forms;

namespace PhoneHost
{
    public static class Platform
    {
        public static Application CreateApp() => new BrabeBex.App();

        /// <summary>What the push service's message callback calls.</summary>
        public static void DeliverPush(IDictionary<string, string> data) => PushNotificationsManager.HandleIncomingPush(data);

        /// <summary>What the launcher activity does when the user opens a notification: hands its data to the app.</summary>
        public static async void OpenNotification(IDictionary<string, string> data)
        {
            BrabeBex.Helpers.Settings.NotificationPage = data.TryGetValue("page", out var page) ? page : "";
            BrabeBex.Helpers.Settings.NotificationSchoolId = data.TryGetValue("schoolId", out var schoolId) ? schoolId : "";
            BrabeBex.Helpers.Settings.NotificationRecordId = data.TryGetValue("recordId", out var recordId) ? recordId : "";
            await ((BrabeBex.App)Application.Current).HandleNotificationOpened();
        }

        /// <summary>The installed app's version (the app assembly's version).</summary>
        public static string AppVersion
        {
            get
            {
                var assembly = typeof(BrabeBex.App).Assembly;
                var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                    ?? assembly.GetName().Version.ToString();
                return version.Split('+')[0];
            }
        }

        public static void RegisterServices(Phone phone)
        {
            CrossLatestVersion.AppVersion = AppVersion;
            DependencyService.RegisterSingleton<IProgressInterface>(new ProgressIndicator(phone));
            DependencyService.RegisterSingleton<IHideKeyBoard>(new Keyboard(phone));
            DependencyService.RegisterSingleton<IDevice>(new DeviceIdentity());
            DependencyService.RegisterSingleton<IVersionInfo>(new VersionInfo());
            DependencyService.RegisterSingleton<IInAppReview>(new InAppReview());
            DependencyService.RegisterSingleton<IDocumentOpener>(new DocumentOpener());
            DependencyService.RegisterSingleton<IBrightnessService>(new Brightness());
            // The launcher activity hands the app this device's push token from the push service.
            BrabeBex.Helpers.Settings.DeviceToken = "push-" + new DeviceIdentity().GetIdentifier();
        }

        /// <summary>The device's storage folder (XDG_DATA_HOME, set by the phone).</summary>
        static string DeviceFolder => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        sealed class ProgressIndicator : IProgressInterface
        {
            readonly Phone phone;

            public ProgressIndicator(Phone phone) => this.phone = phone;

            public void Show(string text) => phone.Busy = text ?? "";

            public void Hide() => phone.Busy = null;
        }

        sealed class Keyboard : IHideKeyBoard
        {
            readonly Phone phone;

            public Keyboard(Phone phone) => this.phone = phone;

            public void DismissKeyboard() => phone.DismissKeyboard();
        }

        /// <summary>A GUID made on first use and kept in the device storage, like a device id.</summary>
        sealed class DeviceIdentity : IDevice
        {
            public string GetIdentifier()
            {
                var path = Path.Combine(DeviceFolder, "device-id");
                if (File.Exists(path))
                    return File.ReadAllText(path).Trim();
                var id = Guid.NewGuid().ToString();
                File.WriteAllText(path, id);
                return id;
            }
        }

        sealed class VersionInfo : IVersionInfo
        {
            public string GetVersion() => AppVersion;
        }

        sealed class InAppReview : IInAppReview
        {
            public void LaunchReview() => Trace.WriteLine("in-app review", "Device");
        }

        /// <summary>Hands the document to the device's viewer: content is saved to Download/ first.</summary>
        sealed class DocumentOpener : IDocumentOpener
        {
            public void OpenDocument(string document, string fileName)
            {
                if (Uri.TryCreate(document, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https" || uri.IsFile && File.Exists(document)))
                {
                    Trace.WriteLine($"open document {fileName}: {document}", "Device");
                    return;
                }
                var bytes = Convert.FromBase64String(document);
                var folder = Directory.CreateDirectory(Path.Combine(DeviceFolder, "Download")).FullName;
                var path = Path.Combine(folder, Path.GetFileName(fileName));
                File.WriteAllBytes(path, bytes);
                Trace.WriteLine($"open document {fileName} ({bytes.Length} bytes)", "Device");
            }
        }

        sealed class Brightness : IBrightnessService
        {
            float level = 0.5f;

            public float GetBrightness() => level;

            public void SetBrightness(float brightness)
            {
                level = brightness;
                Trace.WriteLine($"screen brightness {brightness:0.##}", "Device");
            }
        }
    }
}
