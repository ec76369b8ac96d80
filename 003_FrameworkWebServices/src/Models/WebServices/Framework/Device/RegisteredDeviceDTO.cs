/*
 * One entry in the list from the registered devices endpoint, linking a person to a device, its
 * token and a numeric type ID.
 */
namespace Framework.WebServices.Models.WebServices.Framework.Device
{
    public class RegisteredDeviceDTO
    {
        public int PersonDeviceID { get; set; }
        public int PersonID { get; set; }
        public string UniqueDeviceID { get; set; }
        public int DeviceTypeID { get; set; }
        public string DeviceToken { get; set; }
    }
}
