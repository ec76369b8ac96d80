/*
 * Request body posted to the device deregistration endpoint: a device identifier and a user ID.
 */
namespace Framework.WebServices.Models.WebServices.Framework.Device
{
    public class DeRegisterDeviceRequestDTO
    {
        public string UniqueDeviceID { get; set; }
        public int UserID { get; set; }
    }
}
