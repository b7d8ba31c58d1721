/*
 * Exception type that adds no state or behavior, passing its message and inner exception unchanged
 * to Exception.
 */
using System;

namespace IxmeDex.DbAccess
{
    public class TemplDatabaseException : Exception
    {
        public TemplDatabaseException() : base()
        {
        }

        public TemplDatabaseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so callers can still reach the original
        /// error.
        /// </summary>
        public TemplDatabaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

}
