/*
 * Carries the account and linked contact involved in an account switch as properties, so code
 * catching it can read both along with the usual message and inner exception.
 */
using System;
using Framework.Business.Entities.Environment;
using Framework.Business.Parent.Entities.Environment;

namespace Framework.Business.Parent.Exceptions.Environment
{
    public class SwitchAccountException : Exception
    {
        public Account Account { get; }
        public LinkedContact LinkedContact { get; }

        /// <summary>
        /// Without a message argument the base Exception supplies its default message; Account and
        /// LinkedContact are stored as given, null included.
        /// </summary>
        public SwitchAccountException (Account account, LinkedContact linkedContact)
        {
            this.Account = account;
            this.LinkedContact = linkedContact;
        }

        public SwitchAccountException (Account account, LinkedContact linkedContact, string message) : base(message)
        {
            this.Account = account;
            this.LinkedContact = linkedContact;
        }

        public SwitchAccountException (Account account, LinkedContact linkedContact, string message, Exception inner) : base(message, inner)
        {
            this.Account = account;
            this.LinkedContact = linkedContact;
        }
    }
}
