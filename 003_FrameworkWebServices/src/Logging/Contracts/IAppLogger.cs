using System.Collections.Generic;
using Serilog;

namespace Framework.Logging.Contracts
{
    /// <summary>
    /// The app's logger, with the analytics calls that go with it.
    /// </summary>
    public interface IAppLogger
    {
        ILogger Logger { get; }

        void SetAppCenterUserDetails();

        void TrackEvent(string name, IDictionary<string, string> properties);
    }
}
