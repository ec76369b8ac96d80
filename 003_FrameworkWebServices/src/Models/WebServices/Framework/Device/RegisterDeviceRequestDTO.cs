/*
 * Request body posted to the device registration endpoint. It carries the device identifier,
 * device token, device type, user ID, app version and device version.
 */
namespace Framework.WebServices.Models.WebServices.Framework.Device
{
    public class RegisterDeviceRequestDTO
    {
        public string UniqueDeviceID { get; set; }
        public string DeviceToken { get; set; }
        public string DeviceType { get; set; }
        public int UserID { get; set; }
        public string AppVersion { get; set; }
        public string DeviceVersion { get; set; }
    }
}
