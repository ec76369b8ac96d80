/*
 * Write side of an account store: adds, removes, force-removes and updates accounts and sets the
 * selected one.
 */
using Framework.Business.Entities.Environment;

namespace Framework.Business.Contracts.Environment
{
    public interface IMutableAccountStoreBase<in T>
        where T : Account
    {
        void AddAccount(T account);
        void RemoveAccount(T account);
        void ForceRemoveAccount(T account);
        void UpdateAccount(T account);
        void SetSelectedAccount(T account);
    }
}
