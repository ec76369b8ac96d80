namespace Framework.WebServices.Exceptions.Authentication
{
    using System;

    /// <summary>
    /// Raised when getting an access token fails. It shares no base with GetHashedPasswordException
    /// beyond Exception, so handling both takes two catch clauses or a catch of Exception.
    /// </summary>
    public class GetTokenException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetTokenException"/> class.
        /// </summary>
        public GetTokenException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetTokenException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public GetTokenException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetTokenException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public GetTokenException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
