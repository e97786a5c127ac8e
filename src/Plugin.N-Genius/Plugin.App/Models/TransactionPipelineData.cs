/*
 * Holds the state of one order's N-Genius transaction: its status, an exception if one was set,
 * and the front-end operation and view services needed to act on the order.
 */
using System;
using Clients.NGenius.Models;
using Plugin.App.Enums;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.App.Models
{
    public class TransactionPipelineData
    {
        public TransactionStatus Status { set; get; }
        public Transaction Transaction { set; get; }
        public Exception Exception { set; get; }
        public IOperationService OperationService { set; get; }
        public IViewManager ViewManager { set; get; }
        /// <summary>
        /// DateTimeOffset keeps the start time's UTC offset.
        /// </summary>
        public DateTimeOffset StartAt { set; get; }
        public Guid OrderId { set; get; }
    }
}
