/*
 * Declares the user-data operations, each authorised by a service token: reading the signed-in
 * user's details as a typed object or a raw string, reading a collection of users in either form,
 * and recording a user activity.
 */
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.MCAS.User;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Framework.Business.Parent.Contracts.DataServices
{
    public interface IUserDataService
    {
        Task<MCASUserDTO> GetUserDetailsAsync(ServiceToken serviceToken);

        Task<string> GetUserDetailsAsStringAsync(ServiceToken serviceToken);

        Task<IEnumerable<MCASUserDTO>> GetUserDetailsCollectionAsync(ServiceToken serviceToken);

        Task<string> GetUserDetailsCollectionAsStringAsync(ServiceToken serviceToken);

        Task SaveUserActivityAsync(int userId, int studentId, MCASUserActivityType activityType, ServiceToken serviceToken);
    }
}
