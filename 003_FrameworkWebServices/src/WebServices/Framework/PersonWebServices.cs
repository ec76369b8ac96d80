/*
 * Fetches a person's photo from the API and decodes it into image bytes.
 */
using System;
using System.Threading.Tasks;
using Framework.WebServices.Contracts.ServiceExecutor;
using Framework.WebServices.Contracts.WebServices.Framework;
using Framework.WebServices.Models.Authentication;

namespace Framework.WebServices.WebServices.Framework
{
    public class PersonWebServices : IPersonWebServices
    {
        private readonly IServiceExecutor _serviceExecutor;

        public PersonWebServices(IServiceExecutor serviceExecutor)
        {
            _serviceExecutor = serviceExecutor;
        }

        public async Task<byte[]> GetPersonRawPhotoAsync(int personId, ServiceToken serviceToken)
        {
            // Uses an authenticated GET, with the person ID placed in the path.
            var result = await _serviceExecutor.GetContentAsync($"api/v1/person/rawphoto/{personId}",
                serviceToken);

            // Handled like the school logo: the jpg data URI prefix and double quotes are removed
            // before base64 decoding. Any other leftover text makes decoding throw
            // FormatException.
            return
                Convert.FromBase64String(result
                    .Replace("data:image/jpg;base64,", "")
                    .Replace("\"", ""));
        }
    }
}
