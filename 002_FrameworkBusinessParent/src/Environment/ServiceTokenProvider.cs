/*
 * Obtains parent service tokens from the authentication service and caches them in the persistent
 * object store for ten minutes, keyed by username and school base address. Credential sign-in
 * tries each linked school in turn and returns the first one that yields a token. The
 * account-based overloads resolve a school and contact, then either return a still-fresh cached
 * token or request and validate a new one. Every token obtained is written to the cache, so later
 * account-based calls for the same user and base address can reuse it.
 */
using Framework.Business.Contracts.Environment;
using Framework.Business.Entities.Environment;
using Framework.Business.Parent.Contracts.Environment;
using Framework.Business.Parent.Entities.Environment;
using Framework.Persistence.Contracts.Persistence;
using Framework.WebServices.Contracts.Authentication;
using Framework.WebServices.Enums;
using Framework.WebServices.Models.Authentication;
using System;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace Framework.Business.Parent.Environment
{
    public class ServiceTokenProvider : IServiceTokenProvider
    {
        /// <summary>
        /// Prefix of every cache key; keys take the form token_{username}_{baseUrl}.
        /// </summary>
        private const string CacheTokenKey = "token";

        private readonly IAuthenticationService _authenticationService;
        private readonly IPersistentObjectStore _persistentObjectStore;
        private readonly IBaseAddressStore _baseAddressStore;
        private readonly IAccountStore _accountStore;

        public ServiceTokenProvider(IAuthenticationService authenticationService, IPersistentObjectStore persistentObjectStore, IBaseAddressStore baseAddressStore, 
            IAccountStore accountStore)
        {
            _authenticationService = authenticationService;
            _persistentObjectStore = persistentObjectStore;
            _baseAddressStore = baseAddressStore;
            _accountStore = accountStore;
        }

        public async Task<ServiceToken> GetTokenAsync(string email, string password, bool isPasswordHashed)
        {
            // When the email has no linked accounts, sign-in fails with InvalidCredentialException
            // before any password hashing happens.
            var linkedAccounts = (await _authenticationService.GetLinkedAccountsAsync(email)).ToList();
            if (!linkedAccounts.Any())
            {
                throw new InvalidCredentialException("Invalid email");
            }

            // A pre-hashed password is used as it is; otherwise it is hashed once and reused for
            // every school attempt.
            var hashedPassword = password;
            if (!isPasswordHashed)
            {
                hashedPassword = await _authenticationService.GetHashedPasswordAsync(password);
            }

            foreach (var linkedAccount in linkedAccounts)
            {
                // Any exception for one school, from address lookup, authentication or parsing, is
                // swallowed so the loop moves on to the next school.
                try
                {
                    var baseUrl = await _baseAddressStore.GetBaseAddressAsync(linkedAccount.SchoolID, UserType.Parent, true);
                    if (string.IsNullOrEmpty(baseUrl))
                    {
                        // School is not active
                        continue;
                    }

                    var authToken = await _authenticationService.GetTokenAsync(email, hashedPassword, true, UserType.Parent, linkedAccount.SchoolID, baseUrl);
                    // A token with no linked accounts also moves on to the next school, without
                    // raising an error.
                    if (authToken.LinkedAccounts.Any())
                    {
                        // The validity has already been checked for this account in GetTokenAsync. We can take the first linked account. We are dealing with a parent.
                        var tokenLinkedAccount = authToken.LinkedAccounts.First();

                        // int.Parse throws on a non-numeric ContactID, and the catch turns that
                        // into a try on the next school.
                        var tokenContactId = int.Parse(tokenLinkedAccount.ContactID);
                        var serviceToken = new ServiceToken(authToken, tokenLinkedAccount.SchoolID, baseUrl,
                            tokenContactId, email, hashedPassword, true, UserType.Parent);

                        CacheToken(serviceToken, GetCacheKey(serviceToken));
                        return serviceToken;
                    }
                }
                catch
                {
                    // Continue to next linked account
                }
            }

            // Reached when every school was inactive, failed, or returned no linked accounts.
            throw new InvalidCredentialException("Account not found on schools");
        }

        public async Task<ServiceToken> GetTokenAsync(bool invalidateCache = false)
        {
            // Requires an account and a profile to be selected; the profile supplies the school
            // and the contact.
            var account = _accountStore.GetSelectedAccount();
            var accountProfile = _accountStore.GetSelectedAccountProfile(account);

            return await ExecuteGetTokenAsync(account, accountProfile.SchoolId, accountProfile.ContactId, invalidateCache);
        }

        public async Task<ServiceToken> GetTokenAsync(Account account, AccountProfile accountProfile, bool invalidateCache = false)
        {
            return await ExecuteGetTokenAsync(account, accountProfile.SchoolId, accountProfile.ContactId, invalidateCache);
        }

        public async Task<ServiceToken> GetTokenAsync(Account account, LinkedContact linkedContact, bool invalidateCache = false)
        {
            // UserId is passed on as the contact id.
            return await ExecuteGetTokenAsync(account, linkedContact.SchoolId, linkedContact.UserId, invalidateCache);
        }

        private async Task<ServiceToken> ExecuteGetTokenAsync(Account account, string schoolId, int contactId, bool invalidateCache = false)
        {
            // This first address is used only to build the cache key for the lookup.
            var baseAddress = await _baseAddressStore.GetBaseAddressAsync(schoolId, UserType.Parent, false);
            var cachedToken = TryGetTokenFromCache(account, baseAddress);
            // When invalidateCache is set, a still-valid cached token is ignored, and the new
            // token later overwrites that cache entry.
            if (cachedToken != null && !invalidateCache)
            {
                return cachedToken;
            }

            // On a miss, the address is fetched again with true, and this second address goes into
            // the new token and its cache key.
            baseAddress = await _baseAddressStore.GetBaseAddressAsync(schoolId, UserType.Parent, true);
            var hashedPassword = account.Password;
            if (!account.IsPasswordHashed)
            {
                hashedPassword = await _authenticationService.GetHashedPasswordAsync(account.Password);
            }

            // Request a new token
            var authToken = await _authenticationService.GetTokenAsync(account.Username, hashedPassword, true, UserType.Parent, schoolId, baseAddress);

            // Validate returned token
            var validLinkedAccount = authToken.LinkedAccounts.FirstOrDefault(a => a.SchoolID == schoolId && a.ContactID == contactId.ToString());
            // The token must list a linked account matching both the school id and the contact id,
            // compared as strings. For example, contact 42 at school S matches an entry with
            // SchoolID "S" and ContactID "42".
            if (validLinkedAccount == null)
            {
                throw new Exception("Authentication token doesn't have specified contact");
            }

            var serviceToken = new ServiceToken(authToken, schoolId, baseAddress, contactId, account.Username, hashedPassword, true, UserType.Parent);
            CacheToken(serviceToken, GetCacheKey(serviceToken));

            return serviceToken;
        }

        private ServiceToken TryGetTokenFromCache(Account account, string baseUrl)
        {
            if (_persistentObjectStore.HasObject<ServiceToken>(GetCacheKey(account, baseUrl)))
            {
                var cachedToken = _persistentObjectStore.GetObject<CachedServiceToken>(GetCacheKey(account, baseUrl));
                // A token is served only while it is younger than ten minutes. For example, one
                // cached at minute 0 is returned until minute 10, after which null forces a new
                // request.
                if (cachedToken.CreatedDate.AddMinutes(10) > DateTimeOffset.Now)
                {
                    return cachedToken.ServiceToken;
                }
            }

            return null;
        }

        private void CacheToken(ServiceToken serviceToken, string key)
        {
            // The creation time stored here drives the ten-minute expiry check.
            var cachedToken = new CachedServiceToken(serviceToken, DateTimeOffset.Now);
            _persistentObjectStore.InsertObject(key, cachedToken);
        }

        /// <summary>
        /// Both key builders must produce equal strings for the same user and address, or cached
        /// tokens would never be found again.
        /// </summary>
        private string GetCacheKey(Account account, string baseUrl)
        {
            return $"{CacheTokenKey}_{account.Username}_{baseUrl}";
        }

        private string GetCacheKey(ServiceToken serviceToken)
        {
            return $"{CacheTokenKey}_{serviceToken.Username}_{serviceToken.BaseUrl}";
        }
    }
}
