using System;
using System.IO;
using Framework.Business.Parent.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SchoolServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrabeBex.Tests
{
    /// <summary>
    /// One stand-in school server for all tests, on a loopback port; BRABEBEX_SERVER points the code
    /// at it, and each test gets an empty device folder.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string SarahPassword = "Brook2024!";
        public const string MarkPassword = "Hill!2024";

        public WebApplication Server { get; } = SchoolServerHost.StartAsync().GetAwaiter().GetResult();

        public ServerFixture()
        {
            Environment.SetEnvironmentVariable("BRABEBEX_SERVER", Server.GetAddress());
        }

        public static void NewDevice()
        {
            var folder = Path.Combine(Path.GetTempPath(), "brabebex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        /// <summary>The services as the app wires them (a new provider is an app restart).</summary>
        public static IServiceProvider Services() => new ServiceCollection().AddParentBusinessServices().BuildServiceProvider();

        public void Dispose() => Server.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
