/*
 * Exception for a terminal that cannot be reached; it carries only a message.
 */
using System;

namespace Clients.NGenius.Exceptions
{
    public class NGeniusNotConnectionException : Exception
    {
        public NGeniusNotConnectionException(string message) : base(message)
        {
        }
    }
}
