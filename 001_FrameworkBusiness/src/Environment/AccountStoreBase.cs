/*
 * Keeps a persisted list of accounts and a separately persisted selected account, with rules tying
 * the two together. The list is a PersistentCollection built over the persistence service under
 * the "Accounts" key each time a method runs. The selection is a single object in the persistent
 * object store under "SelectedAccount". Adding an account selects it when nothing is selected, and
 * removals clear or move the selection when the list shrinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Business.Contracts.Environment;
using Framework.Business.Entities.Environment;
using Framework.Business.Exceptions.Environment;
using Framework.Persistence.Persistence;
using Framework.Persistence.Contracts.Persistence;


namespace Framework.Business.Environment
{
    public class AccountStoreBase<T> : IMutableAccountStoreBase<T>,
        IAccountStoreBase<T>
        where T : Account
    {
        private const string KeyAccounts = "Accounts";
        private const string KeySelectedAccount = "SelectedAccount";

        private readonly IPersistenceService _persistenceService;

        protected readonly IPersistentObjectStore PersistentObjectStore;

        public AccountStoreBase(IPersistenceService persistenceService, IPersistentObjectStore persistentObjectStore)
        {
            _persistenceService = persistenceService;
            PersistentObjectStore = persistentObjectStore;
        }

        public void AddAccount(T account)
        {
            // Dropping an equal entry before adding replaces the stored copy instead of keeping
            // two equal accounts.
            var accounts = new PersistentCollection<Account>(_persistenceService, KeyAccounts);
            if (accounts.Contains(account))
            {
                accounts.Remove(account);
            }

            accounts.Add(account);

            if (!HasSelectedAccount())
            {
                SetSelectedAccount(account);
            }
        }

        public void RemoveAccount(T account)
        {
            var accounts = new PersistentCollection<Account>(_persistenceService, KeyAccounts);
            if (!accounts.Contains(account))
            {
                throw new AccountNotFoundException(account);
            }

            // The selected account may only be removed when it is the last one; with A selected
            // and B also stored, removing A throws while removing B leaves A selected.
            if (account.Equals(GetSelectedAccount()) && accounts.Count > 1)
            {
                throw new RemoveCurrentAccountException(account);
            }

            accounts.Remove(account);

            // With the list empty, the selection is invalidated so no removed account stays
            // selected.
            if (accounts.Count == 0)
            {
                PersistentObjectStore.InvalidateObject<T>(KeySelectedAccount);
            }
        }

        public void ForceRemoveAccount(T account)
        {
            var accounts = new PersistentCollection<Account>(_persistenceService, KeyAccounts);
            if (!accounts.Contains(account))
            {
                throw new AccountNotFoundException(account);
            }

            accounts.Remove(account);

            if (accounts.Count == 0)
            {
                PersistentObjectStore.InvalidateObject<T>(KeySelectedAccount);
            }
            else
            {
                // The first remaining account becomes selected, even when the removed account was
                // not the selected one.
                var newAccount = accounts.First();
                PersistentObjectStore.InsertObject(KeySelectedAccount, newAccount);
            }
        }

        public void UpdateAccount(T account)
        {
            var accounts = new PersistentCollection<Account>(_persistenceService, KeyAccounts);
            if (!accounts.Contains(account))
            {
                throw new AccountNotFoundException(account);
            }

            accounts.Remove(account);
            accounts.Add(account);
            // Updating an account also makes it the selected account.
            SetSelectedAccount(account);
        }

        public void SetSelectedAccount(T account)
        {
            // No check is made that the account is in the stored list.
            PersistentObjectStore.InsertObject(KeySelectedAccount, account);
        }

        public IEnumerable<T> GetAccounts()
        {
            return new PersistentCollection<T>(_persistenceService, KeyAccounts);
        }

        public bool HasSelectedAccount()
        {
            return PersistentObjectStore.HasObject<T>(KeySelectedAccount);
        }

        public T GetSelectedAccount()
        {
            try
            {
                return PersistentObjectStore.GetObject<T>(KeySelectedAccount);
            }
            catch (KeyNotFoundException)
            {
                // A missing selection surfaces as AccountNotSelectedException instead of
                // KeyNotFoundException.
                throw new AccountNotSelectedException();
            }
        }
    }
}
