/*
 * Declares token-based retrieval of a school's MCASConfiguration entries, either as a collection
 * or as the unparsed string.
 */
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.MCAS.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Framework.WebServices.Contracts.WebServices.MCAS
{
    public interface IConfigurationWebServices
    {
        Task<ICollection<MCASConfiguration>> GetSchoolConfigurationsAsync(ServiceToken serviceToken);
        Task<string> GetSchoolConfigurationsStringAsync(ServiceToken serviceToken);
    }
}
