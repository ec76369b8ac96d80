using System;
using System.IO;
using Framework.Business.Parent.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using PhoneHost;
using SchoolServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrabeBex.Tests
{
    /// <summary>
    /// Each test gets its own stand-in school server on a loopback port (BRABEBEX_SERVER points the
    /// code at it) and an empty device folder.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        public const string Sarah = "sarah.collins@example.com";
        public const string SarahPassword = "Brook2024!";
        public const string Mark = "mark.collins@example.com";
        public const string MarkPassword = "Hill!2024";

        protected TestBase()
        {
            Server = SchoolServerHost.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("BRABEBEX_SERVER", Server.GetAddress());
            DeviceFolder = Path.Combine(Path.GetTempPath(), "brabebex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DeviceFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DeviceFolder);
            Plugin.Settings.CrossSettings.Current = null;
        }

        protected WebApplication Server { get; }

        protected SchoolState State => Server.GetState();

        protected string DeviceFolder { get; }

        /// <summary>The services as the app wires them (a new provider is an app restart).</summary>
        protected static IServiceProvider Services() => new ServiceCollection().AddParentBusinessServices().BuildServiceProvider();

        public virtual void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
            Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// The app in the stand-in phone: the tests drive the app's own pages as a user would.
    /// </summary>
    public abstract class AppTestBase : TestBase
    {
        public const string Pin = "12345";

        protected AppTestBase()
        {
            Phone = new Phone(new PhoneOptions { DataFolder = DeviceFolder });
        }

        protected Phone Phone { get; private set; }

        /// <summary>The user closes the app and opens it again: a new process on the same device storage.</summary>
        protected string Restart()
        {
            Phone.Dispose();
            EndProcess();
            Plugin.Settings.CrossSettings.Current = null;
            Phone = new Phone(new PhoneOptions { DataFolder = DeviceFolder });
            return Phone.Start();
        }

        /// <summary>First start: chooses the PIN, then signs in on the add-account page.</summary>
        protected string SignIn(string email, string password)
        {
            Phone.Start();
            Phone.Keys(Pin);
            Phone.Keys(Pin);
            Phone.Type("#userNameEntry", email);
            Phone.Type("#passwordEntry", password);
            return Phone.Tap("Add");
        }

        protected string SignInAsMark() => SignIn(Mark, MarkPassword);

        /// <summary>Opens a module from the pupil dashboard's menu.</summary>
        protected string OpenMenu(string item)
        {
            Phone.Tap("menu");
            return Phone.Tap(item);
        }

        public override void Dispose()
        {
            Phone.Dispose();
            EndProcess();
            base.Dispose();
        }

        /// <summary>
        /// The app's static state as a new process starts it. The basket tab is one page for the
        /// process: left shown when its phone went away, it would never appear again.
        /// </summary>
        static void EndProcess()
        {
            Global.Reset();
            Global.ProductPage = new BrabeBex.Presentation.Store.CartListingPageView();
        }
    }
}
