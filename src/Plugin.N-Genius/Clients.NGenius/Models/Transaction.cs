/*
 * One shape serves both as the request sent to the terminal and as its answer. With the client's
 * serializer settings, null fields are left out of the JSON that is sent, and Type is written by
 * name, for example SALE.
 */
using Clients.NGenius.Enums;

namespace Clients.NGenius.Models
{
    public class Transaction
    {
        /// <summary>In minor units.</summary>
        public string Amount { get; set; }
        public string Cashback { get; set; }
        public string Currency { get; set; }
        public string Sourceid { get; set; }
        public TransactionType Type { get; set; }
        /// <summary>
        /// Success, InProgress and Complete are nullable, so an answer that omits them reads as
        /// null rather than false; callers must tell the two apart.
        /// </summary>
        public bool? Success { get; set; }
        public bool? InProgress { get; set; }
        public bool? Complete { get; set; }
        public string DisplayText { get; set; }
        public string Parameter { get; set; }
        public string ParameterType { get; set; }
        public string ParameterValue { get; set; }
        public ResultCode? ResultCode { get; set; }
        public string ResultCodeDescription { get; set; }
        public string PanMasked { get; set; }
        public string CardType { get; set; }
        /// <summary>dd/MM/yyyy</summary>
        public string TransactionDate { get; set; }
        public string AuthCode { get; set; }
        public string RefundApprovalCode { get; set; }
        public string VoidOriginalId { get; set; }
    }
}
