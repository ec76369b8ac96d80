namespace Framework.WebServices.Exceptions.Authentication
{
    using System;

    /// <summary>
    /// Raised when getting a user's hashed password fails. It derives straight from Exception, so
    /// catching GetTokenException never catches it; pass the underlying failure as inner to keep
    /// it.
    /// </summary>
    public class GetHashedPasswordException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetHashedPasswordException"/> class.
        /// </summary>
        public GetHashedPasswordException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetHashedPasswordException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public GetHashedPasswordException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetHashedPasswordException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public GetHashedPasswordException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
