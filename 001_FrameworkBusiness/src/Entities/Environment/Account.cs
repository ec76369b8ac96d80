using System;
using Framework.WebServices.Enums;
using Newtonsoft.Json;

namespace Framework.Business.Entities.Environment
{
    /// <summary>
    /// A signed-in user's credentials. Two accounts are the same account when their Username
    /// matches, so copies read back from storage compare equal.
    /// </summary>
    public class Account : IEquatable<Account>
    {
        [JsonConstructor]
        public Account(string username, string password, bool isPasswordHashed, UserType userType)
        {
            Username = username;
            Password = password;
            IsPasswordHashed = isPasswordHashed;
            UserType = userType;
        }

        public string Username { get; }
        public string Password { get; }
        public bool IsPasswordHashed { get; }
        public UserType UserType { get; }

        public bool Equals(Account other)
        {
            return other != null && string.Equals(Username, other.Username, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Account);
        }

        public override int GetHashCode()
        {
            return Username == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Username);
        }
    }
}
