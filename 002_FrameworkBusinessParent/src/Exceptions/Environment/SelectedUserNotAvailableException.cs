/*
 * Exception with no added members; its three constructors forward an optional message and inner
 * exception unchanged to System.Exception.
 */
namespace Framework.Business.Parent.Exceptions.Environment
{
    public class SelectedUserNotAvailableException : System.Exception
    {
        public SelectedUserNotAvailableException()
        { }

        public SelectedUserNotAvailableException(string message) : base(message)
        { }

        public SelectedUserNotAvailableException(string message, System.Exception inner) : base(message, inner)
        { }
    }
}
