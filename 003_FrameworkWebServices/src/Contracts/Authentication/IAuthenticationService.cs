/*
 * Declares the asynchronous authentication contract: getting a token for a user, listing accounts
 * linked to an email, hashing a password, and retrieving emails for a login.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Framework.WebServices.Enums;
using Framework.WebServices.Models.Authentication;

namespace Framework.WebServices.Contracts.Authentication
{
	public interface IAuthenticationService
	{
		Task<AuthenticationToken> GetTokenAsync(string username, string password, bool isPasswordHashed, UserType userType, string schoolId, string baseUrl);
		Task<IEnumerable<LinkedAccount>> GetLinkedAccountsAsync(string email);
		Task<string> GetHashedPasswordAsync(string password);
		/// <summary>
		/// baseUrl is optional here and is null when a caller leaves it out.
		/// </summary>
		Task<RetrieveEmailsDTO> GetEmailsAsync(string schoolId, string loginName, string password, string baseUrl = null);
	}
}
