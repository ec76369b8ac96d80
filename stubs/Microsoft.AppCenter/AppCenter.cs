// Stand-in for the Microsoft.AppCenter Crashes and Analytics packages (not served here): what
// would be sent to AppCenter is written to the log and reported as a device action.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Serilog;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Log.Logger.Error(exception, "AppCenter error {@Properties}", properties);
            Trace.WriteLine("AppCenter error " + exception?.Message, "Device");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Log.Logger.Information("AppCenter event {EventName} {@Properties}", name, properties);
            Trace.WriteLine("AppCenter event " + name, "Device");
        }
    }
}
