/*
 * Reads a school's configuration settings from the API, either as key/value objects or as the raw
 * response text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Framework.WebServices.Contracts.ServiceExecutor;
using Framework.WebServices.Contracts.WebServices.MCAS;
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.Shared;
using Framework.WebServices.Models.WebServices.MCAS.Configuration;

namespace Framework.WebServices.WebServices.MCAS
{
    public class ConfigurationWebServices : IConfigurationWebServices
    {
        private readonly IServiceExecutor _serviceExecutor;

        public ConfigurationWebServices(IServiceExecutor serviceExecutor)
        {
            _serviceExecutor = serviceExecutor;
        }

        public async Task<ICollection<MCASConfiguration>> GetSchoolConfigurationsAsync(ServiceToken serviceToken)
        {
            // The reply is an object whose Table property holds the rows, so it is read into
            // TableContainer and unwrapped. If the JSON has no Table property, null is returned.
            return (await _serviceExecutor.GetAsync<TableContainer<MCASConfiguration>>(
                "api/v1/mcas/configurations", serviceToken)).Table;
        }

        public async Task<string> GetSchoolConfigurationsStringAsync(ServiceToken serviceToken)
        {
            // Same endpoint as above, returned as unparsed text with the Table wrapper still in
            // place.
            return await _serviceExecutor.GetContentAsync("api/v1/mcas/configurations", serviceToken);
        }
    }
}
