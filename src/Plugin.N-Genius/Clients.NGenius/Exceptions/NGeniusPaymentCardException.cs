/*
 * Exception for a failed card payment. The two-argument constructor also keeps the terminal's
 * display text, which stays null with the one-argument constructor.
 */
using System;

namespace Clients.NGenius.Exceptions
{
    public class NGeniusPaymentCardException : Exception
    {
        public NGeniusPaymentCardException(string message) : base(message)
        {
        }

        public NGeniusPaymentCardException(string message, string displayText) : base(message)
        {
            DisplayText = displayText;
        }

        /// <summary>What the terminal shows.</summary>
        public string DisplayText { get; }
    }
}
