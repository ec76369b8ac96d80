using System;

namespace Framework.Business.Exceptions.Environment
{
    /// <summary>
    /// Thrown when the selected account is read but none is stored.
    /// </summary>
    public class AccountNotSelectedException : Exception
    {
    }
}
