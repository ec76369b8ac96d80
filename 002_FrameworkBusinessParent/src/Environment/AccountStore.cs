/*
 * Keeps one selected AccountProfile per account in the persistent object store, on top of the
 * account handling inherited from AccountStoreBase. Each profile is stored under a key built from
 * the account's Username, so the property and both methods share the same entries. Reads throw
 * AccountProfileNotSelectedException when nothing is stored for that username.
 */
using Framework.Business.Entities.Environment;
using Framework.Business.Exceptions.Environment;
using Framework.Business.Parent.Contracts.Environment;
using Framework.Business.Parent.Entities.Environment;
using Framework.Business.Parent.Exceptions.Environment;
using Framework.Persistence.Contracts.Persistence;
using System.Linq;

namespace Framework.Business.Parent.Environment
{
    public class AccountStore : Business.Environment.AccountStoreBase<Account>, IAccountStore
    {
        #region Constructors

        public AccountStore(
            IPersistenceService persistenceService,
            IPersistentObjectStore persistentObjectStore) : base(persistenceService, persistentObjectStore)
        { }

        #endregion

        #region Properties

        public AccountProfile SelectedAccountProfile
        {
            get
            {
                var selectedAccount = GetSelectedAccount();
                // For username "anna" the key is "KeySelectedAccountProfile_anna"; checking
                // HasObject first makes a missing entry surface as
                // AccountProfileNotSelectedException.
                if (!PersistentObjectStore.HasObject<AccountProfile>($"KeySelectedAccountProfile_{selectedAccount.Username}"))
                {
                    throw new Framework.Business.Parent.Exceptions.Environment.AccountProfileNotSelectedException();
                }
                return PersistentObjectStore.GetObject<AccountProfile>($"KeySelectedAccountProfile_{selectedAccount.Username}");
            }
            set
            {
                var selectedAccount = GetSelectedAccount();
                // Unlike SetSelectedAccountProfile, this setter does not check the account against
                // GetAccounts(); it writes straight under the selected account's key.
                PersistentObjectStore.InsertObject($"KeySelectedAccountProfile_{selectedAccount.Username}", value);
            }
        }

        #endregion

        #region Methods

        public void SetSelectedAccountProfile(Account account, AccountProfile accountProfile)
        {
            // Only an account found in GetAccounts() may get a profile; otherwise
            // AccountNotFoundException is thrown and nothing is written.
            if (!GetAccounts().Contains(account))
            {
                throw new AccountNotFoundException(account);
            }

            PersistentObjectStore.InsertObject($"KeySelectedAccountProfile_{account.Username}", accountProfile);
        }

        public AccountProfile GetSelectedAccountProfile(Account account = null)
        {
            // A null account means the currently selected one, so calling this with no argument
            // reads the same entry as the SelectedAccountProfile getter.
            if (account == null)
            {
                account = GetSelectedAccount();
            }

            var key = $"KeySelectedAccountProfile_{account.Username}";
            if (!PersistentObjectStore.HasObject<AccountProfile>(key))
            {
                throw new Framework.Business.Parent.Exceptions.Environment.AccountProfileNotSelectedException();
            }

            return PersistentObjectStore.GetObject<AccountProfile>(key);
        }

        #endregion

        const string KeySelectedAccountProfile = "SelectedAccountProfile";
    }
}
