/*
 * Exception that adds no state of its own; its three constructors pass an optional message and
 * inner exception straight to System.Exception.
 */
namespace Framework.Business.Parent.Exceptions.Environment
{
    public class AccountProfileNotExistsException : System.Exception
    {
        public AccountProfileNotExistsException()
        { }

        public AccountProfileNotExistsException(string message) : base(message)
        { }

        public AccountProfileNotExistsException(string message, System.Exception inner) : base(message, inner)
        { }
    }
}
