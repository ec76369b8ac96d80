/*
 * Holds a bearer token that Newtonsoft reads from JSON, along with a JSON string of linked
 * accounts that is turned into LinkedAccount objects when asked for.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Framework.WebServices.Models.Authentication
{
    public class AuthenticationToken
    {
        [JsonProperty("access_token")]
        public string Token { get; private set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; private set; }

        [JsonProperty("school_scope")]
        public string LinkedAccountsJson { get; private set; }

        public IEnumerable<LinkedAccount> LinkedAccounts {
            get {
                // The string is parsed again on every read of LinkedAccounts. An empty or missing
                // string gives null, not an empty sequence.
                if (!string.IsNullOrEmpty(LinkedAccountsJson))
                {
                    return JsonConvert.DeserializeObject<IEnumerable<LinkedAccount>>(LinkedAccountsJson);
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
