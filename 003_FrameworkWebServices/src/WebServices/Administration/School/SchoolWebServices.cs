/*
 * Fetches a school's details, as a DTO or as raw text, and its logo as image bytes. The school ID
 * and credentials come from the service token, passed to the shared executor.
 */
using System;
using System.Threading.Tasks;
using Framework.WebServices.Contracts.ServiceExecutor;
using Framework.WebServices.Contracts.WebServices.Administration.School;
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.Administration.School;

namespace Framework.WebServices.WebServices.Administration.School
{
    public class SchoolWebServices : ISchoolWebServices
    {
        private readonly IServiceExecutor _serviceExecutor;

        public SchoolWebServices(IServiceExecutor serviceExecutor)
        {
            _serviceExecutor = serviceExecutor;
        }

        public async Task<SchoolDTO> GetSchoolDetailAsync(ServiceToken serviceToken)
        {
            var result =
                await _serviceExecutor.GetAsync<SchoolDTO>("api/v1/school/details/" + serviceToken.SchoolId,
                    serviceToken);

            // The ID is copied from the token rather than trusted from the response, so the DTO
            // carries the school ID that was asked for.
            result.ID = serviceToken.SchoolId;
            return result;
        }

        public async Task<string> GetSchoolDetailAsStringAsync(ServiceToken serviceToken)
        {
            return await _serviceExecutor.GetContentAsync("api/v1/school/details/" + serviceToken.SchoolId,
                serviceToken);
        }

        public async Task<byte[]> GetSchoolLogoAsync(ServiceToken serviceToken)
        {
            // The logo comes from an authenticated POST without a body, not from a GET.
            var result = await _serviceExecutor.PostContentAsync("api/v1/school/logo", serviceToken);

            // Removes a jpg data URI prefix and any double quotes, such as those around a JSON
            // string body, then decodes the base64. Any other prefix is left in place and makes
            // FromBase64String throw FormatException.
            return
                Convert.FromBase64String(result
                    .Replace("data:image/jpg;base64,", "")
                    .Replace("\"", ""));
        }
    }
}
