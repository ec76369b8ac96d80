/*
 * Raised by the account store when an account to remove or update is not in the stored list; every
 * constructor records that account in Account, with an optional message and inner exception.
 */
using System;
using Framework.Business.Entities.Environment;

namespace Framework.Business.Exceptions.Environment
{
    public class AccountNotFoundException : Exception
    {
        public AccountNotFoundException(Account account)
        {
            Account = account;
        }

        public AccountNotFoundException(Account account, string message) : base(message)
        {
            Account = account;
        }

        public AccountNotFoundException(Account account, string message, Exception inner) : base(message, inner)
        {
            Account = account;
        }

        public Account Account { get; }
    }
}
