/*
 * Exception for a terminal transaction that timed out; it carries only its message.
 */
using System;

namespace Clients.NGenius.Exceptions
{
    public class NGeniusTimeoutTransactionException : Exception
    {
        public NGeniusTimeoutTransactionException(string message) : base(message)
        {
        }
    }
}
