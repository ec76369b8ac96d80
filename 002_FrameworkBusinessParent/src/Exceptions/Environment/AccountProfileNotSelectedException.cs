/*
 * AccountStore throws this when no profile is stored under an account's username key; its
 * constructors only forward a message and inner exception.
 */
namespace Framework.Business.Parent.Exceptions.Environment
{
    public class AccountProfileNotSelectedException : System.Exception
    {
        public AccountProfileNotSelectedException()
        { }

        public AccountProfileNotSelectedException(string message) : base(message)
        { }

        public AccountProfileNotSelectedException(string message, System.Exception inner) : base(message, inner)
        { }
    }
}
