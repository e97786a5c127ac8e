// Stand-in for the N-Genius card terminal (a device): answers the client's JSON over HTTP on 127.0.0.1 for one
// card, whose balance in minor units it is started with. It prints each request it handles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Clients.NGenius.Enums;
using Clients.NGenius.Models;
using Newtonsoft.Json;

namespace NGeniusTerminal
{
    public class Terminal : IDisposable
    {
        /// <summary>
        /// Every transaction uses this one fixed card, whose masked number and the VISA type are
        /// written into each finished transaction. A real card terminal reports whichever card the
        /// cardholder presents.
        /// </summary>
        private const string CardNumber = "4111111111111111";
        private readonly HttpListener _listener = new HttpListener();
        private readonly TextWriter _output;
        private readonly Dictionary<string, Transaction> _transactions = new Dictionary<string, Transaction>();
        private readonly Dictionary<string, long> _refundable = new Dictionary<string, long>();
        private Transaction _current;
        private long _balance;
        private int _authCodes, _sales, _refunds;
        private long _salesSum, _refundsSum;

        public Terminal(int port, long balance, TextWriter output)
        {
            _balance = balance;
            _output = output;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Listen);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (HttpListenerException)
                {
                    return;
                }

                var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                var path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                _output.WriteLine($"terminal: {string.Join("/", path)} {body}");
                var (ok, answer) = Handle(path, JsonConvert.DeserializeObject<Transaction>(body));
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = ok ? 200 : 400;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        private (bool, object) Handle(string[] path, Transaction request)
        {
            switch (path[0])
            {
                case "sale":
                case "refund":
                    request.InProgress = true;
                    request.DisplayText = "PRESENT CARD";
                    _current = _transactions[request.Sourceid] = request;
                    return (true, request);
                case "status":
                    // The first status poll after a sale or refund finishes that transaction at
                    // once, although the display still asks to present a card. A real card
                    // terminal stays in progress until the cardholder presents a card or the
                    // attempt times out.
                    if (_current?.InProgress == true)
                    {
                        Finish(_current);
                    }

                    return (true, _current ?? new Transaction { DisplayText = "SYSTEM IDLE" });
                case "result":
                    return _transactions.TryGetValue(path[1], out var transaction)
                        ? (true, transaction)
                        : Error(404, $"No transaction {path[1]}");
                case "cancel":
                    if (_current?.InProgress == true)
                    {
                        End(_current, false, "Cancelled");
                    }

                    _current = null;
                    return (true, new Transaction { DisplayText = "SYSTEM IDLE" });
                case "update":
                    return Error(203, "Nothing to update");
                case "report":
                    var report = $"{path[1]} report: {_sales} sales {_salesSum}, {_refunds} refunds {_refundsSum}";
                    _output.WriteLine($"terminal: {report}");
                    _sales = _refunds = 0;
                    _salesSum = _refundsSum = 0;
                    return (true, new Transaction { DisplayText = report, Success = true, Complete = true });
                default:
                    return Error(404, $"Unknown request {path[0]}");
            }
        }

        private static (bool, object) Error(int status, string message) =>
            (false, new ErrorMessage { Status = status, Message = message });

        private void Finish(Transaction transaction)
        {
            var amount = long.Parse(transaction.Amount);
            if (transaction.Type == TransactionType.SALE)
            {
                if (amount > _balance)
                {
                    End(transaction, false, "Insufficient funds");
                    return;
                }

                _balance -= amount;
                _refundable[transaction.Sourceid] = amount;
                _sales++;
                _salesSum += amount;
            }
            else
            {
                if (transaction.VoidOriginalId is null ||
                    !_refundable.TryGetValue(transaction.VoidOriginalId, out var refundable) || refundable < amount)
                {
                    End(transaction, false, "No approved sale for this refund");
                    return;
                }

                _refundable[transaction.VoidOriginalId] = refundable - amount;
                _balance += amount;
                _refunds++;
                _refundsSum += amount;
            }

            transaction.AuthCode = (++_authCodes).ToString("D6");
            End(transaction, true, "Approved");
        }

        private void End(Transaction transaction, bool approved, string description)
        {
            transaction.InProgress = false;
            transaction.Complete = true;
            transaction.Success = approved;
            transaction.ResultCode = approved ? ResultCode.Ok : ResultCode.Declined;
            transaction.ResultCodeDescription = description;
            transaction.DisplayText = approved ? "APPROVED" : "DECLINED";
            transaction.PanMasked = CardNumber.Substring(0, 6) + "******" + CardNumber.Substring(12);
            transaction.CardType = "VISA";
            transaction.TransactionDate = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            _output.WriteLine($"terminal: {transaction.Type} {transaction.Amount} {description}, balance {_balance}");
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
