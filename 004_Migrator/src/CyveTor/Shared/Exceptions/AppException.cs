using System;

namespace CyveTor.Shared.Exceptions
{
    /// <summary>
    /// A failure whose message is meant for the user.
    /// </summary>
    public class AppException : Exception
    {
        public AppException(string message)
            : base(message)
        {
        }
    }
}
