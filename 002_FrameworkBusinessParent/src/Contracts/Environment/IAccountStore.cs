/*
 * Extends the shared account store contracts for Account by tracking which AccountProfile is
 * selected for an account. ServiceTokenProvider reads that profile to pick a school and contact.
 */
using Framework.Business.Contracts.Environment;
using Framework.Business.Entities.Environment;
using Framework.Business.Parent.Entities.Environment;

namespace Framework.Business.Parent.Contracts.Environment
{
    public interface IAccountStore : IMutableAccountStoreBase<Account>, IAccountStoreBase<Account>
    {
        void SetSelectedAccountProfile(Account account, AccountProfile accountProfile);

        AccountProfile GetSelectedAccountProfile(Account account = null);
    }
}
