/*
 * Input for a new transaction: the order and amount, plus the operation and view services to use.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.App.Models
{
    public class TransactionPipelineNew
    {
        public Guid OrderId { get; set; }
        public decimal Amount { set; get; }
        public IOperationService OperationService { set; get; }
        public IViewManager ViewManager { set; get; }
    }
}
