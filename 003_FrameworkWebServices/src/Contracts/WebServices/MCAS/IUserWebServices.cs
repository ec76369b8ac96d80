/*
 * Declares token-based MCAS user lookups and activity logging. Each lookup comes as a typed result
 * and as an unparsed string, for either one user or a collection.
 */
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.MCAS.User;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Framework.WebServices.Contracts.WebServices.MCAS
{
    public interface IUserWebServices
    {
        Task<MCASUserDTO> GetUserDetailsAsync(ServiceToken serviceToken);
        Task<string> GetUserDetailsAsStringAsync(ServiceToken serviceToken);
        Task<IEnumerable<MCASUserDTO>> GetUserDetailsCollectionAsync(ServiceToken serviceToken);
        Task<string> GetUserDetailsCollectionAsStringAsync(ServiceToken serviceToken);

        /// <summary>
        /// Records one activity of the given MCASUserActivityType against a user and student id
        /// pair, returning no result.
        /// </summary>
        Task SaveUserActivityAsync(int userId, int studentId, MCASUserActivityType activityType, ServiceToken serviceToken);
    }
}
