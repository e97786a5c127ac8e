/*
 * Runs one card sale on an N-Genius terminal as a TPL Dataflow state machine and hands its outcome
 * back to a blocking caller. StartTransaction posts a request into _startPipeline, and
 * GetTransaction turns it into a TransactionPipelineData with status New. Every step block sends
 * its output back to the _blockData buffer, which forwards the item to the next step according to
 * its Status. The steps poll the terminal client, ask the cashier whether to retry after a failure
 * and set the next status, so the item circles until it reaches Success or Failed. GetResult then
 * builds the TransactionPipelineResult that StartTransaction receives from _resultTransaction.
 */
using System;
using System.Threading;
using System.Threading.Tasks.Dataflow;
using Clients.NGenius.Exceptions;
using Clients.NGenius.Interfaces;
using LazyCache;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Services
{
    public class PaymentProcessorService : IPaymentProcessorService
    {
        private readonly ILogger                  _logger;
        private readonly IOperationService        _operationService;
        private readonly INGeniusClient           _client;
        /// <summary>
        /// Final block of the pipeline; StartTransaction waits on Receive here for the outcome of
        /// the request it posted.
        /// </summary>
        private readonly TransformBlock<TransactionPipelineData, TransactionPipelineResult> _resultTransaction;
        /// <summary>
        /// Entry point of the pipeline, linked only to the GetTransaction block.
        /// </summary>
        private readonly BufferBlock<TransactionPipelineNew> _startPipeline = new BufferBlock<TransactionPipelineNew>();
        /// <summary>
        /// Hub buffer that every step block feeds back into; its filtered links in the constructor
        /// choose the next step from each item's Status.
        /// </summary>
        private readonly BufferBlock<TransactionPipelineData> _blockData = new BufferBlock<TransactionPipelineData>();

        public PaymentProcessorService(ILogger logger, IOperationService operationService, INGeniusClient client, IAppCache cache)
        {
            _logger           = logger;
            _operationService = operationService;
            _client           = client;

            // Each block wraps one step method with default options, so a block handles one item
            // at a time and runs the step on a thread-pool task.
            var blockGetTransaction = new TransformBlock<TransactionPipelineNew, TransactionPipelineData>(GetTransaction);
            var blockSendTransaction = new TransformBlock<TransactionPipelineData, TransactionPipelineData>(SendTransaction);
            var blockCheckTransaction = new TransformBlock<TransactionPipelineData, TransactionPipelineData>(CheckTransactionStatus);
            var blockProcessingFailedTransaction = new TransformBlock<TransactionPipelineData, TransactionPipelineData>(ProcessingFailedTransaction);
            var blockUpdateTransaction = new TransformBlock<TransactionPipelineData, TransactionPipelineData>(UpdateTransaction);
            var blockCancelingTransaction = new TransformBlock<TransactionPipelineData, TransactionPipelineData>(CancelingTransaction);
            var blockCheckFailedTransaction = new TransformBlock<TransactionPipelineData, TransactionPipelineData>(CheckFailedTransaction);
            _resultTransaction = new TransformBlock<TransactionPipelineData, TransactionPipelineResult>(GetResult);

            // Linking every step back to _blockData is what lets an item pass through several
            // steps, and lets CheckTransactionStatus run again and again while the sale is in
            // progress.
            _startPipeline.LinkTo(blockGetTransaction);
            blockGetTransaction.LinkTo(_blockData);
            blockSendTransaction.LinkTo(_blockData);
            blockProcessingFailedTransaction.LinkTo(_blockData);
            blockCheckTransaction.LinkTo(_blockData);
            blockUpdateTransaction.LinkTo(_blockData);
            blockCancelingTransaction.LinkTo(_blockData);
            blockCheckFailedTransaction.LinkTo(_blockData);

            // Each link accepts only items with one status, so these predicates define the state
            // machine: Canceling, New, Process, FailedProcess with an exception,
            // FailedProcessNext, Update, and finally Success or Failed to the result block. An
            // item whose status matches no predicate is taken by no link and stays in _blockData.
            _blockData.LinkTo(blockCancelingTransaction,
                data => data.Status == TransactionStatus.Canceling);
            _blockData.LinkTo(blockSendTransaction,
                data => data.Status == TransactionStatus.New);
            _blockData.LinkTo(blockCheckTransaction,
                data => data.Status == TransactionStatus.Process);
            // FailedProcess reaches the retry prompt only when Exception is set; each step here
            // that sets FailedProcess also assigns an exception.
            _blockData.LinkTo(blockProcessingFailedTransaction, 
                data => data.Status == TransactionStatus.FailedProcess && data.Exception is { });
            _blockData.LinkTo(blockCheckFailedTransaction,
                data => data.Status == TransactionStatus.FailedProcessNext);
            _blockData.LinkTo(blockUpdateTransaction,
                data => data.Status == TransactionStatus.Update);
            _blockData.LinkTo(_resultTransaction,
                data => data.Status is TransactionStatus.Success or TransactionStatus.Failed);
        }

        /// <summary>
        /// Turns a client error into the failure state. Status 300 becomes
        /// NGeniusNotConnectionException, which the retry prompt maps to FailedProcessNext and so
        /// to CheckFailedTransaction; any other status becomes a plain Exception, which on retry
        /// returns to Process polling.
        /// </summary>
        private static void SetTransactionError(TransactionPipelineData data, 
            Clients.NGenius.Models.ErrorMessage error)
        {
            data.Exception = error.Status == 300 ? new NGeniusNotConnectionException(error.Message) : new Exception(error.Message);
            data.Status    = TransactionStatus.FailedProcess;
        }

        private void WriteLogToRunMethod(string methodName, object data)
        {
            // The {@Data} placeholder makes Serilog log the item's properties as a structured
            // object instead of its ToString text.
            _logger?.Information("[{Module}] Run method - {Method} with data:\r\n{@Data}",
                nameof(PaymentProcessorService), methodName, data);
        }

        /// <summary>
        /// Handles a retry after a connection error. It asks the terminal for its current status,
        /// and a client error sends the item back to FailedProcess. When the display shows SYSTEM
        /// IDLE, it fetches the result for this Sourceid: Success ends the sale, and InProgress
        /// resumes polling. All other paths that have no error also resume polling with status
        /// Process.
        /// </summary>
        private TransactionPipelineData CheckFailedTransaction(TransactionPipelineData data)
        {
            WriteLogToRunMethod(nameof(CheckFailedTransaction), data);
            var (transaction, error) = _client.StatusTransaction();

            if (error is { })
            {
                SetTransactionError(data, error);
                return data;
            }

            // Both sides are lowercased, so the idle text matches in any casing.
            if (transaction.DisplayText.ToLower().Contains("SYSTEM IDLE".ToLower()))
            {
                (transaction, error) = _client.ResultTransaction(data.Transaction.Sourceid);
                if (error is { })
                {
                    SetTransactionError(data, error);
                    return data;
                }

                if (transaction.Success ?? false)
                {
                    data.Transaction = transaction;
                    data.Status      = TransactionStatus.Success;
                    return data;
                }

                if (transaction.InProgress ?? false)
                {
                    data.Transaction = transaction;
                    data.Status      = TransactionStatus.Process;
                    return data;
                }
            }

            // Reached when the terminal is not idle, or when the fetched result is neither
            // successful nor in progress; in the second case transaction holds the fetched result.
            data.Status      = TransactionStatus.Process;
            data.Transaction = transaction;

            return data;
        }

        /// <summary>
        /// Only logs and returns the item unchanged, so its status stays Canceling.
        /// </summary>
        private TransactionPipelineData CancelingTransaction(TransactionPipelineData data)
        {
            WriteLogToRunMethod(nameof(CancelingTransaction), data);

            return data;
        }

        private TransactionPipelineData UpdateTransaction(TransactionPipelineData data)
        {
            WriteLogToRunMethod(nameof(UpdateTransaction), data);
            // Status is set to Process first, so every return path leads back to status polling.
            data.Status = TransactionStatus.Process;

            // Only when the terminal reports a Parameter does this step send a copy of the current
            // transaction, with ParameterValue set to "ok" and every other listed field kept.
            if (data.Transaction.Parameter is { })
            {
                var transaction = new Clients.NGenius.Models.Transaction
                {
                    Success          = data.Transaction.Success,
                    Amount           = data.Transaction.Amount,
                    Cashback         = data.Transaction.Cashback,
                    Sourceid         = data.Transaction.Sourceid,
                    Currency         = data.Transaction.Currency,
                    InProgress       = data.Transaction.InProgress,
                    DisplayText      = data.Transaction.DisplayText,
                    Parameter        = data.Transaction.Parameter,
                    ParameterType    = data.Transaction.ParameterType,
                    ParameterValue   = "ok"
                };
                var (updateTransaction, error) = _client.UpdateTransaction(transaction);
                // A 203 error keeps the current transaction; any other outcome replaces it with
                // what the client returned.
                if (error is { } && error.Status == 203)
                {
                    return data;
                }

                data.Transaction = updateTransaction;

                return data;
            }

            return data;
        }

        /// <summary>
        /// Last step. For Failed it calls CancelTransaction on the client and returns the item's
        /// own transaction and exception. For Success it fetches the final record by Sourceid. If
        /// that call errors, the result becomes Failed with the error message and the pipeline's
        /// transaction; otherwise the fetched transaction is returned.
        /// </summary>
        private TransactionPipelineResult GetResult(TransactionPipelineData data)
        {
            WriteLogToRunMethod(nameof(GetResult), data);
            if (data.Status == TransactionStatus.Failed)
            {
                _client.CancelTransaction();

                return new TransactionPipelineResult
                {
                    Exception = data.Exception,
                    Status    = data.Status,
                    Transaction = data.Transaction
                };
            }
            var (transaction, error) = _client.ResultTransaction(data.Transaction.Sourceid);
            var result = new TransactionPipelineResult
                {Transaction = transaction, Status = data.Status, Exception = data.Exception};

            if (error is { })
            {
                result.Status      = TransactionStatus.Failed;
                result.Exception   = new Exception(error.Message);
                result.Transaction = data.Transaction;

                return result;
            }

            return result;
        }

        private TransactionPipelineData ProcessingFailedTransaction(TransactionPipelineData data)
        {
            WriteLogToRunMethod(nameof(ProcessingFailedTransaction), data);
            // Asks the cashier through a Yes/No popup whether to retry. On Yes the exception type
            // picks the next step: card or timeout errors go to Update, a lost connection goes to
            // FailedProcessNext, and anything else goes back to Process. On No the item becomes
            // Failed, and GetResult then cancels it.
            if (data.ViewManager.ShowYesNoPopup("N-Genius: transaction error",
                (data.Exception?.Message ?? "Transaction is failed") + ". Retry?"))
            {
                data.Status = data.Exception is NGeniusPaymentCardException or NGeniusTimeoutTransactionException 
                    ? TransactionStatus.Update 
                    : data.Exception is NGeniusNotConnectionException 
                        ? TransactionStatus.FailedProcessNext 
                        : TransactionStatus.Process;
                // Clearing Exception and resetting StartAt gives the retried sale a fresh
                // 40-second window in CheckTransactionStatus.
                data.Exception = null;
                data.StartAt   = DateTimeOffset.UtcNow;
            }
            else
            {
                data.Status = TransactionStatus.Failed;
            }

            return data;
        }

        /// <summary>
        /// Polls the terminal once per pass; an item that is still Process goes back here through
        /// _blockData, so repeated passes form the polling loop.
        /// </summary>
        private TransactionPipelineData CheckTransactionStatus(TransactionPipelineData data)
        {
            WriteLogToRunMethod(nameof(CheckTransactionStatus), data);

            // More than 40 seconds since StartAt ends polling with a timeout exception, which the
            // retry prompt maps to Update. With at least 3 seconds per pass, about thirteen polls
            // fit into one window.
            if (DateTimeOffset.UtcNow - data.StartAt > TimeSpan.FromSeconds(40))
            {
                data.Exception = new NGeniusTimeoutTransactionException("Transaction timeout");
                data.Status    = TransactionStatus.FailedProcess;

                return data;
            }
            // Blocks this block's worker; because the block handles one item at a time, this also
            // spaces out the status requests.
            Thread.Sleep(TimeSpan.FromSeconds(3));
            var (transaction, error) = _client.StatusTransaction();

            if (error is { })
            {
                SetTransactionError(data, error);
                return data;
            }

            data.Transaction = transaction;
            // The checks run in order and the first match wins: a result code other than Ok, then
            // a non-empty ParameterType, then an idle display. Each of these becomes a card
            // exception with status FailedProcess.
            if (transaction.ResultCode is not null && transaction.ResultCode != Clients.NGenius.Enums.ResultCode.Ok)
            {
                data.Exception = new NGeniusPaymentCardException(transaction.ResultCodeDescription,
                    transaction.ResultCodeDescription);
                data.Status = TransactionStatus.FailedProcess;
                return data;
            }

            // Here the failure carries DisplayText as its message; on retry it goes to Update,
            // which sends the "ok" reply for the parameter.
            if (!string.IsNullOrEmpty(transaction.ParameterType))
            {
                data.Exception = new NGeniusPaymentCardException(transaction.DisplayText,
                    transaction.DisplayText);
                data.Status = TransactionStatus.FailedProcess;
                return data;
            }

            if (transaction.DisplayText.ToLower().Contains("SYSTEM IDLE".ToLower()))
            {
                data.Exception = new NGeniusPaymentCardException("Transaction is canceling");
                data.Status    = TransactionStatus.FailedProcess;
                return data;
            }

            // Either an Ok result code or Complete marks success; when neither is set, the status
            // stays Process and the item is polled again.
            if (transaction.ResultCode is not null && transaction.ResultCode == Clients.NGenius.Enums.ResultCode.Ok)
            {
                data.Status = TransactionStatus.Success;
            }

            if (transaction.Complete ?? false)
            {
                data.Status = TransactionStatus.Success;
            }

            return data;
        }

        /// <summary>
        /// Starts the sale on the terminal. Error status 101 becomes a timeout exception, which
        /// leads to Update on retry; any other error becomes a plain Exception, which leads back to
        /// Process. On success the returned transaction replaces the request and polling begins.
        /// </summary>
        private TransactionPipelineData SendTransaction(TransactionPipelineData data)
        {
            WriteLogToRunMethod(nameof(SendTransaction), data);
            
            var (transaction, error) = _client.SaleTransaction(data.Transaction);

            if (error is { })
            {
                _logger.Information("[{0}] Error: {1}/ status: {2}", nameof(SendTransaction), error.Message,
                    error.Status);
                data.Exception = error.Status == 101 
                    ? new NGeniusTimeoutTransactionException(error.Message) 
                    : new Exception(error.Message);
                data.Status    = TransactionStatus.FailedProcess;
                return data;
            }

            data.Transaction = transaction;
            data.Status = TransactionStatus.Process;

            return data;
        }

        private TransactionPipelineData GetTransaction(TransactionPipelineNew data)
        {
            WriteLogToRunMethod(nameof(GetTransaction), data);

            // The amount goes to minor units by multiplying by 100 and truncating to int: 12.345
            // becomes 1234.5, then "1234". Sourceid comes from the service's own operation
            // service, while the item keeps the caller's operation service when one is given.
            var pipelineData = new TransactionPipelineData
            {
                Transaction = new Clients.NGenius.Models.Transaction
                {
                    Amount  = ((int) (data.Amount * 100)).ToString(),
                    Type    = Clients.NGenius.Enums.TransactionType.SALE,
                    Success = false,
                    Sourceid = _operationService.GetSourceId()
                },
                StartAt        = DateTimeOffset.UtcNow,
                OrderId        = data.OrderId,
                Status         = TransactionStatus.New,
                OperationService = data.OperationService ?? _operationService,
                ViewManager      = data.ViewManager
            };
            _logger.Information("[{Module}] Method {Method} get new transaction {@Transaction}",
                nameof(PaymentProcessorService), nameof(GetTransaction), pipelineData);

            return pipelineData;
        }
        public TransactionPipelineResult StartTransaction(Guid orderId, decimal amount, IOperationService operationService, IViewManager viewManager)
        {
            WriteLogToRunMethod(nameof(StartTransaction), new {orderId, amount});
            var pipeline      = new TransactionPipelineNew
            {
                ViewManager      = viewManager,
                Amount           = amount,
                OperationService = operationService,
                OrderId          = orderId
            };

            // Posts the request, then blocks the calling thread on Receive until
            // _resultTransaction outputs a result.
            _startPipeline.Post(pipeline);
            var result = _resultTransaction.Receive();
            _logger.Information("[{Module}] Method {Method} is end with data:\r\n{@Data}",
                nameof(PaymentProcessorService), nameof(StartTransaction), result);

            return result;
        }
    }
}
