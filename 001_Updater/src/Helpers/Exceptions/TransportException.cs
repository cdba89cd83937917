/*
 * Exception that HttpRequests.GetRequest throws for any non-success HTTP status.
 */
using System;

namespace Updater.Helpers.Exceptions
{
    public class TransportException : Exception
    {
        public TransportException(string message) : base(message)
        {
        }
    }
}
