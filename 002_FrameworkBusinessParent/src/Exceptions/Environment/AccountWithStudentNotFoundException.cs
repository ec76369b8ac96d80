/*
 * Exception with no fields or logic of its own; each constructor hands its optional message and
 * inner exception to the System.Exception base.
 */
namespace Framework.Business.Parent.Exceptions.Environment
{
    public class AccountWithStudentNotFoundException : System.Exception
    {
        public AccountWithStudentNotFoundException()
        { }

        public AccountWithStudentNotFoundException(string message) : base(message)
        { }

        public AccountWithStudentNotFoundException(string message, System.Exception inner) : base(message, inner)
        { }
    }
}
