/*
 * Declares token-based device management: registering, deregistering and updating a device, and
 * listing registered devices.
 */
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.Framework.Device;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Framework.WebServices.Contracts.WebServices.Framework
{
    public interface IDeviceWebServices
    {
        /// <summary>
        /// Register, deregister and update each take their own request DTO and report the outcome
        /// as a bool rather than a payload.
        /// </summary>
        Task<bool> RegisterDeviceAsync(RegisterDeviceRequestDTO registerDeviceRequest, ServiceToken serviceToken);
        Task<bool> DeRegisterDeviceAsync(DeRegisterDeviceRequestDTO deRegisterDeviceRequest, ServiceToken serviceToken);
        Task<bool> UpdateDeviceRequestAsync(UpdateDeviceRequestDTO updateDeviceRequest, ServiceToken serviceToken);
        Task<IEnumerable<RegisteredDeviceDTO>> GetRegisteredDevicesAsync(ServiceToken serviceToken);
    }
}
