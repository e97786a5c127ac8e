/*
 * Runs a terminal payment for an order amount and returns the transaction, status or exception.
 */
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    public interface IPaymentProcessorService
    {
        TransactionPipelineResult StartTransaction(System.Guid orderId, decimal amount, IOperationService operationService,
            IViewManager viewManager);
    }
}
