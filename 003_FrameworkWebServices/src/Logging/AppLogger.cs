/*
 * Replaces Serilog's global logger when constructed, sending every event at Debug or above to
 * System.Diagnostics.Trace with the level as its category.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Framework.Logging.Contracts;
using Framework.WebServices.Extensions;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Framework.Logging
{
    /// <summary>
    /// Sets Serilog's shared logger, writing to the trace listeners, with the destructures that keep
    /// secrets in request URIs out of the log.
    /// </summary>
    public class AppLogger : IAppLogger
    {
        public AppLogger()
        {
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .AddSerilogDestructures()
                .WriteTo.Sink(new TraceSink())
                .CreateLogger();
            Logger = Log.Logger;
        }

        public ILogger Logger { get; private set; }

        public void SetAppCenterUserDetails()
        {
            // Later events through Logger carry the OS user name, and Log.Logger itself is left as
            // it was.
            Logger = Log.Logger.ForContext("AppCenterUserId", System.Environment.UserName);
            Logger.Information("AppCenter user details set");
        }

        public void TrackEvent(string name, IDictionary<string, string> properties)
        {
            // The @ makes Serilog capture the dictionary as structured properties instead of its
            // ToString text.
            Logger.Information("Event {EventName} {@Properties}", name, properties);
        }

        private class TraceSink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
                // Only the exception's message is appended, not its type or stack trace.
                Trace.WriteLine(logEvent.RenderMessage() + (logEvent.Exception == null ? "" : " " + logEvent.Exception.Message), logEvent.Level.ToString());
            }
        }
    }
}
