/*
 * Pairs an N-Genius transaction with its order and a flag marking failure.
 */
using System;
using Clients.NGenius.Models;

namespace Plugin.App.Models
{
    public class TransactionData
    {
        public Transaction Transaction { get; set; }
        public bool IsFailed { get; set; }
        public Guid OrderId { get; set; }
    }
}
