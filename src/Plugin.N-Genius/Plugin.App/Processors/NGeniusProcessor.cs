/*
 * Payment processor that connects the POS payment flow to the N-Genius terminal client. Pay adds
 * tips to the order, charges the payment sum plus tip donations through IPaymentProcessorService,
 * and on success publishes the pipeline result under PaymentSystemKey through RxOrderSubject.
 * ReturnPayment reads that stored result back through IOrderService, sends a refund or
 * void-or-refund request, and polls the terminal with PaymentCheck until it finishes, the
 * 40-second deadline in _currentTime passes, or the cashier declines a retry; on failure it
 * cancels the terminal operation. OnPaymentAdded fills a zero payment with the remaining balance
 * and opens the tips dialog. A configuration change replaces both the configuration and the
 * client.
 */
using Autofac;
using Clients.NGenius.Enums;
using Clients.NGenius.Exceptions;
using Clients.NGenius.Interfaces;
using Clients.NGenius.Models;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Threading;
using Resto.Front.Api.Data.Organization;

namespace Plugin.App.Processors
{
    [Precreation]
    internal class NGeniusProcessor : MarshalByRefObject, IPaymentProcessor
    {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly IViewService _viewService;
        private readonly IOrderService _orderService;
        private readonly IPaymentService _paymentService;
        private readonly ITipsService _tipsService;
        private readonly ICredentials _credentials;
        /// <summary>
        /// Payment type found by PaymentSystemKey; order donations of this type are counted as
        /// tips. It is looked up once, in the constructor, and the payment and refund code checks
        /// it for null.
        /// </summary>
        private readonly IPaymentType _tipPaymentType;
        private readonly IPaymentProcessorService _processorService;
        /// <summary>
        /// Deadline shared by Pay, ReturnPayment and PaymentCheck. It is set 40 seconds ahead, and
        /// the refund polling loop throws once the clock passes it.
        /// </summary>
        private DateTime _currentTime;
        private NGeniusConfiguration _configuration;
        /// <summary>
        /// Replaced together with _configuration when the configuration changes, so later calls use
        /// a client built for the new settings.
        /// </summary>
        private INGeniusClient _client;

        /// <summary>
        /// Also the key used to find the tips payment type and to store and read the transaction
        /// data on the order.
        /// </summary>
        public string PaymentSystemKey => "NGeniusPayment";
        public string PaymentSystemName => "N-Genius payment type";

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {

        }

        /// <summary>
        /// Holds the configuration change subscription made in the constructor.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public NGeniusProcessor(ConfigurationService<NGeniusConfiguration> configurationService,
            ILogger logger, INGeniusClient nGeniusClient, IViewService viewService, IOrderService orderService,
            IOperationService operationService, IPaymentService paymentService, ITipsService tipsService,
            ICredentials credentials, IPaymentProcessorService processorService)
        {
            _logger = logger;
            _tipsService = tipsService;
            _client = nGeniusClient;
            _viewService = viewService;
            _orderService = orderService;
            _operationService = operationService;
            _paymentService = paymentService;
            _configuration = configurationService.Get();
            _credentials = credentials;
            _processorService = processorService;
            // Must run after _paymentService is assigned, since the lookup goes through it.
            _tipPaymentType = _paymentService.GetPayment(PaymentSystemKey);
            // On each configuration change, a new client is resolved from the container with the
            // new configuration passed as the "configuration" argument. The old client object is
            // no longer used for new calls.
            configurationService.Changed.Subscribe(config =>
            {
                _configuration = config;
                _client = Plugin.Sdk.Wpf.PluginContext.Container.Resolve<INGeniusClient>(
                    new NamedParameter("configuration", config));
            }).DisposeWith(_disposables);
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Построение пайтлана платежа
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            // Sets the shared deadline 40 seconds ahead for this payment.
            _currentTime = DateTime.UtcNow.AddSeconds(40);

            if (_configuration.Debug)
            {
                _logger.Warning("Create transaction payment:\r\nOrder: {0}\r\nResult sum: {1}\r\nNGenius sum: {2}",
                    order.Number, order.ResultSum, paymentItem.Sum);
            }

            // When tips were added, the order is reloaded so that its Donations include them. The
            // old order object would leave the tip out of the sum below.
            if (_tipsService.AddTipsToOrder(operationService, order.Id))
            {
                order = operationService.GetOrderById(order.Id);
            }

            // The charged sum is the payment item plus every tip donation. For example, an item of
            // 100 with tip donations of 5 and 3 charges 108. If there is no tips payment type,
            // only the item sum is charged.
            var paymentSum = _tipPaymentType is not null
                ? paymentItem.Sum + order.Donations.Where(q => q.Type.Id == _tipPaymentType.Id).Sum(s => s.Sum)
                : paymentItem.Sum;

            var result = _processorService.StartTransaction(order.Id, paymentSum,
                operationService, viewManager);

            // Any pipeline exception is rethrown as PaymentActionFailedException with the same
            // message, so the payment action fails.
            if (result.Exception is not null)
            {
                throw new PaymentActionFailedException(result.Exception.Message);
            }

            // A null Transaction or a Success of false or null skips this block. The payment then
            // stays in place but has no card data for reports and no stored result.
            if (result.Transaction?.Success is true)
            {
                context.SetInfoForReports(result.Transaction.PanMasked, result.Transaction.CardType);

                // Stores the whole pipeline result on the order under PaymentSystemKey.
                // ReturnPayment later reads it back as a TransactionPipelineResult with the same
                // key.
                RxOrderSubject.SendToOrderService(new OrderExternalData
                {
                    ExternalData = result,
                    Key = PaymentSystemKey,
                    OrderId = order.Id,
                    Operation = ExternalDataOperation.Add
                });
            }
        }

        /// <summary>
        /// Проверка транзакции
        /// </summary>
        private bool PaymentCheck(Tuple<Transaction, ErrorMessage> result, IViewManager viewManager)
        {
            // Reads one status response and returns true while the terminal is still in progress,
            // so callers keep polling. It throws on a client error, on a result code other than
            // Ok, or on a non-empty ParameterType when the cashier declines to retry. A null
            // InProgress counts as finished.
            _logger.Information("Run method {0}", nameof(PaymentCheck));
            var (transaction, error) = result;

            if (error is not null)
            {
                throw new Exception(error.Message);
            }

            // A null ResultCode passes; only a code that is set and is not Ok throws. The
            // description is passed as both arguments of the exception.
            if (transaction.ResultCode is not null and not ResultCode.Ok)
            {
                throw new NGeniusPaymentCardException(transaction.ResultCodeDescription, transaction.ResultCodeDescription);
            }

            // A non-empty ParameterType is treated as an error. Its DisplayText is shown to the
            // cashier with a retry prompt.
            if (!string.IsNullOrEmpty(transaction.ParameterType))
            {
                if (viewManager.ShowYesNoPopup("payment error", $"{transaction.DisplayText}. Retry?"))
                {
                    // On retry the deadline moves 40 seconds ahead, which gives the caller's
                    // polling loop more time.
                    _currentTime = DateTime.Now.AddSeconds(40);
                    return transaction.InProgress ?? false;
                }

                throw new NGeniusPaymentCardException(transaction.DisplayText, transaction.DisplayText);
            }

            return transaction.InProgress ?? false;
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {

        }

        /// <summary>
        /// Реализация возврата платежа для ngenius
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            // The catch below handles only PaymentActionFailedException. Other exceptions, such as
            // a null orderId cast, a date parse failure or an exception thrown by PaymentCheck,
            // pass through without cancelling the terminal operation.
            try
            {
                _currentTime = DateTime.Now.AddSeconds(40);
                var order = _operationService.TryGetOrderById((Guid)orderId);
                var tipsPayment = _tipPaymentType is not null
                    ? order.Donations.FirstOrDefault(q => q.Type.Id == _tipPaymentType.Id)
                    : null;

                // Only the first tip donation is added. For example, a sum of 100 with a tip of 5
                // refunds 105.
                var resultSum = sum + (tipsPayment?.Sum ?? decimal.Zero);

                // This is the pipeline result that Pay stored under the same key when the payment
                // succeeded.
                var result = _orderService.GetExternalData<TransactionPipelineResult>(order.Id, PaymentSystemKey);
                if (_configuration.Debug)
                {
                    _logger?.Warning("Create transaction payment, order - {0}; sum - {1}", order.Number, sum);
                }

                // The original transaction date is parsed as dd/MM/yyyy and compared by date only.
                // The same day gives zero; a later day gives one day or more.
                var timeDifference = _currentTime.Date - DateTime.ParseExact(result.Transaction.TransactionDate,
                    "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture).Date;

                if (_configuration.Debug)
                {
                    _logger?.Warning("get timeDifference {0}", timeDifference);
                }


                // Amount is the sum in minor units, truncated by the int cast. For example, 105.50
                // gives "10550" and 10.555 gives "1055". Type is VOIDORREFUND from one day after
                // the original transaction, and REFUND on the same day. The refund gets a new
                // Sourceid and points to the original through its AuthCode and Sourceid.
                var transactionData = new Transaction
                {
                    Amount = ((int)(resultSum * 100)).ToString(),
                    Type = timeDifference >= TimeSpan.FromDays(1)
                        ? TransactionType.VOIDORREFUND
                        : TransactionType.REFUND,
                    Success = false,
                    Sourceid = _operationService.GetSourceId(),
                    RefundApprovalCode = result.Transaction.AuthCode,
                    VoidOriginalId = result.Transaction.Sourceid
                };

                // The terminal status is checked before anything is sent. An error here goes to
                // the catch, which cancels the terminal operation.
                var (transactionResult, transactionRefundError) = _client.StatusTransaction();
                if (transactionRefundError is not null)
                {
                    _logger?.Warning("Refund error smg {0}", transactionRefundError.Message);
                    throw new PaymentActionFailedException(transactionRefundError.Message);
                }

                // If InProgress has a value, a refund is sent only when it is false. If InProgress
                // is null, the value of Success decides: a refund is sent when Success is false or
                // null. For example, InProgress true sends nothing, and the loop below only waits
                // for the current operation.
                if (!transactionResult.InProgress ?? !transactionResult.Success ?? true)
                {
                    var (_, error) = _client.RefundTransaction(transactionData);

                    if (error is not null)
                    {
                        throw new PaymentActionFailedException(error.Message);
                    }
                }

                // Polls every two seconds. Passing the deadline throws
                // PaymentActionFailedException, which triggers the cancel in the catch.
                while (PaymentCheck(_client.StatusTransaction(), viewManager))
                {
                    Thread.Sleep(TimeSpan.FromSeconds(2));

                    if (DateTime.Now > _currentTime)
                    {
                        throw new PaymentActionFailedException("Timeout payment operation, retry?");
                    }
                }

                // The final result is fetched by the refund's own Sourceid, not by the original
                // one.
                var (successTransaction, resultError) = _client.ResultTransaction(transactionData.Sourceid);
                if (resultError is not null)
                {
                    throw new PaymentActionFailedException(resultError.Message);
                }

                // Success is nullable, so a null value counts as failure and throws.
                if (successTransaction.Success == true)
                {
                    context.SetInfoForReports(successTransaction.PanMasked, successTransaction.CardType);
                    // Sends a Remove of the stored payment data under PaymentSystemKey. Here the
                    // data is the refund transaction, not a pipeline result.
                    RxOrderSubject.SendToOrderService(new OrderExternalData
                    {
                        ExternalData = successTransaction,
                        Key = PaymentSystemKey,
                        OrderId = order.Id,
                        Operation = ExternalDataOperation.Remove
                    });
                }
                else
                {
                    throw new PaymentActionFailedException(successTransaction.ResultCodeDescription);
                }
            }
            catch (PaymentActionFailedException)
            {
                // Cancels the terminal operation and waits, with no deadline, until the terminal
                // is no longer in progress, then rethrows the original exception. If PaymentCheck
                // throws in this loop, that exception is raised instead.
                _client.CancelTransaction();

                while (PaymentCheck(_client.StatusTransaction(), viewManager))
                {
                    Thread.Sleep(TimeSpan.FromSeconds(2));
                }

                throw;
            }
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Runs only when the order has the tips plugin set up and has no tip donation yet, so
            // the dialog is not opened again after a tip is added.
            if (_tipsService.IsConfigurePluginTips(operationService, order.Id) && order.Donations.All(q => q.Type.Id != _tipPaymentType.Id))
            {
                // A zero payment is given the remaining balance: ResultSum minus all other
                // payments. For example, a ResultSum of 120 with 50 already paid gives 70. The
                // order is then reloaded so the dialog sees the new sum.
                if (paymentItem.Sum == decimal.Zero)
                {
                    var sum = order.ResultSum -
                              order.Payments
                                  .Where(q => q.Id != paymentItem.Id)
                                  .Sum(q => q.Sum);

                    operationService.ChangePaymentItemSum(sum, paymentItem: paymentItem, order: order,
                        credentials: _credentials);

                    order = operationService.GetOrderById(order.Id);
                }

                _viewService.ShowTipsDialog(operationService, order, _tipsService);
            }
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            return false;
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {

        }

        /// <summary>
        /// The silent payment methods have no body, and CanPaySilently returns false for every
        /// input.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {

        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {

        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }
    }
}
