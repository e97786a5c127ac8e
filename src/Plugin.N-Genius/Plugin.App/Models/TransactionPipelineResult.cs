/*
 * Result of a payment pipeline: the transaction, any exception, and the final status.
 */
using System;
using Clients.NGenius.Models;
using Plugin.App.Enums;

namespace Plugin.App.Models
{
    public class TransactionPipelineResult
    {
        public Transaction Transaction { get; set; }
        public Exception Exception { get; set; }
        public TransactionStatus Status { get; set; }
    }
}
