/*
 * Request body for the device update endpoint; unlike registration, it has no device type and no
 * user ID.
 */
namespace Framework.WebServices.Models.WebServices.Framework.Device
{
    public class UpdateDeviceRequestDTO
    {
        public string UniqueDeviceID { get; set; }
        public string DeviceToken { get; set; }
        public string AppVersion { get; set; }
        public string DeviceVersion { get; set; }
    }
}
