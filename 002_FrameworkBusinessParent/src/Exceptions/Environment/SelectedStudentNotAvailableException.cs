/*
 * Exception that carries only what System.Exception carries; the constructors differ just in
 * whether a message and an inner exception are passed on.
 */
namespace Framework.Business.Parent.Exceptions.Environment
{
    public class SelectedStudentNotAvailableException : System.Exception
    {
        public SelectedStudentNotAvailableException()
        { }

        public SelectedStudentNotAvailableException(string message) : base(message)
        { }

        public SelectedStudentNotAvailableException(string message, System.Exception inner) : base(message, inner)
        { }
    }
}
