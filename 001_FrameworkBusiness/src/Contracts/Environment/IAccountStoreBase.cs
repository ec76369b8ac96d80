/*
 * Read side of an account store: lists accounts and reports or returns the selected one.
 */
using System.Collections.Generic;
using Framework.Business.Entities.Environment;

namespace Framework.Business.Contracts.Environment
{
    public interface IAccountStoreBase<out T>
        where T : Account
    {
        IEnumerable<T> GetAccounts();
        bool HasSelectedAccount();
        T GetSelectedAccount();
    }
}
