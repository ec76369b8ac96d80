/*
 * Supplies service tokens either from raw credentials at sign-in or for an account together with a
 * chosen profile or linked contact. Setting invalidateCache asks for a fresh token instead of a
 * cached one.
 */
using Framework.Business.Entities.Environment;
using Framework.Business.Parent.Entities.Environment;
using Framework.WebServices.Models.Authentication;
using System.Threading.Tasks;

namespace Framework.Business.Parent.Contracts.Environment
{
    public interface IServiceTokenProvider
    {
        Task<ServiceToken> GetTokenAsync(string email, string password, bool isPasswordHashed);

        /// <summary>
        /// Uses the account and profile that are currently selected.
        /// </summary>
        Task<ServiceToken> GetTokenAsync(bool invalidateCache = false);

        Task<ServiceToken> GetTokenAsync(Account account, AccountProfile accountProfile, bool invalidateCache = false);

        Task<ServiceToken> GetTokenAsync(Account account, LinkedContact linkedContact, bool invalidateCache = false);
    }
}
