/*
 * Registers, deregisters and updates a device with the API, and lists registered devices, all
 * through the authenticated executor. The three write calls post a JSON body and read the raw
 * reply text as a boolean.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Framework.WebServices.Contracts.ServiceExecutor;
using Framework.WebServices.Contracts.WebServices.Framework;
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.Framework.Device;

namespace Framework.WebServices.WebServices.Framework
{
    public class DeviceWebServices : IDeviceWebServices
    {
        private readonly IServiceExecutor _serviceExecutor;

        public DeviceWebServices(IServiceExecutor serviceExecutor)
        {
            _serviceExecutor = serviceExecutor;
        }

        public async Task<bool> RegisterDeviceAsync(RegisterDeviceRequestDTO registerDeviceRequest,
            ServiceToken serviceToken)
        {
            // TryParse accepts true or false in any letter case, ignoring surrounding whitespace.
            // Any other text, including an empty body, leaves result false, so an unexpected reply
            // reads as failure instead of throwing. HTTP error statuses still throw from the
            // executor.
            bool.TryParse(
                await _serviceExecutor.PostContentAsync("api/v1/devices/register", registerDeviceRequest, serviceToken),
                out bool result);

            return result;
        }

        public async Task<bool> DeRegisterDeviceAsync(DeRegisterDeviceRequestDTO deRegisterDeviceRequest,
            ServiceToken serviceToken)
        {
            // Parsed the same way as registration: only a reply of true, in any case, gives true.
            bool.TryParse(
                await _serviceExecutor.PostContentAsync("api/v1/devices/deregister", deRegisterDeviceRequest,
                    serviceToken),
                out bool result);

            return result;
        }

        public async Task<bool> UpdateDeviceRequestAsync(UpdateDeviceRequestDTO updateDeviceRequest,
            ServiceToken serviceToken)
        {
            // Update follows the same rule; a non-boolean reply returns false.
            bool.TryParse(
                await _serviceExecutor.PostContentAsync("api/v1/devices/update", updateDeviceRequest, serviceToken),
                out bool result);

            return result;
        }

        public async Task<IEnumerable<RegisteredDeviceDTO>> GetRegisteredDevicesAsync(ServiceToken serviceToken)
        {
            // Returns whatever the JSON array deserializes to; a JSON null body gives null rather
            // than an empty sequence.
            return await _serviceExecutor.GetAsync<IEnumerable<RegisteredDeviceDTO>>(
                "api/v1/devices/registeredDevices", serviceToken);
        }
    }
}
