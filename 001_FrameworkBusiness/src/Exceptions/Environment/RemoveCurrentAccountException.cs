/*
 * Raised by the account store when removing the selected account while other accounts remain;
 * every constructor records the rejected account in Account, beside an optional message and inner
 * exception.
 */
using System;
using Framework.Business.Entities.Environment;

namespace Framework.Business.Exceptions.Environment
{
    public class RemoveCurrentAccountException : Exception
    {
        public RemoveCurrentAccountException(Account account)
        {
            Account = account;
        }

        public RemoveCurrentAccountException(Account account, string message) : base(message)
        {
            Account = account;
        }

        public RemoveCurrentAccountException(Account account, string message, Exception inner) : base(message, inner)
        {
            Account = account;
        }

        public Account Account { get; }
    }
}
