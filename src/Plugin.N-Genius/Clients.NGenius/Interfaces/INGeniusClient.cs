/*
 * Gives the terminal operations as blocking calls that each return a pair: the transaction the
 * terminal answered, or an error message. In NGeniusClient exactly one half is filled when a call
 * fails, so callers check which half is set.
 */
using System;
using Clients.NGenius.Enums;
using Clients.NGenius.Models;

namespace Clients.NGenius.Interfaces
{
    public interface INGeniusClient
    {
        Tuple<Transaction, ErrorMessage> SaleTransaction(Transaction transaction);
        Tuple<Transaction, ErrorMessage> StatusTransaction();
        Tuple<Transaction, ErrorMessage> ResultTransaction(string sourceId);
        Tuple<Transaction, ErrorMessage> UpdateTransaction(Transaction transaction);
        Tuple<Transaction, ErrorMessage> RefundTransaction(Transaction transaction);
        Tuple<Transaction, ErrorMessage> CancelTransaction();
        Tuple<Transaction, ErrorMessage> Report(ReportType reportType);
    }
}
