// Stand-in for Syncfusion.Licensing. This stand-in cannot validate a licence key, so no key is
// taken as valid: the controls stay unlicensed and say so.
using System.Diagnostics;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
            Trace.WriteLine("The licence key could not be validated; Syncfusion controls run unlicensed.", "Syncfusion");
        }
    }
}
