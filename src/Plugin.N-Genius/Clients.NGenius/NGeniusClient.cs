/*
 * Turns each terminal operation into a blocking POST to a fixed path under the configured address.
 * Every outcome comes back as a tuple rather than an exception: the parsed transaction on a
 * success status, the parsed ErrorMessage on any other status, or a built ErrorMessage when the
 * call throws.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Clients.NGenius.Enums;
using Clients.NGenius.Interfaces;
using Clients.NGenius.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Clients.NGenius
{
    /// <summary>
    /// Talks to the N-Genius terminal: JSON over HTTP to the address in the configuration, read on each call.
    /// </summary>
    public class NGeniusClient : INGeniusClient
    {
        /// <summary>
        /// One static HttpClient is shared by all instances; its default 100-second timeout ends a
        /// hung call with TaskCanceledException, which Send maps to status 101.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();
        /// <summary>
        /// Ignore drops null properties from the request body, and StringEnumConverter writes enums
        /// as names, so Type = REFUND goes out as "REFUND" rather than 1.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore, Converters = { new StringEnumConverter() }
        };
        private readonly NGeniusConfiguration _configuration;

        public NGeniusClient(NGeniusConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Tuple<Transaction, ErrorMessage> SaleTransaction(Transaction transaction) => Send("sale", transaction);

        /// <summary>
        /// Calls without a transaction serialize null, so the body that is posted is the JSON
        /// literal null.
        /// </summary>
        public Tuple<Transaction, ErrorMessage> StatusTransaction() => Send("status", null);

        public Tuple<Transaction, ErrorMessage> ResultTransaction(string sourceId) => Send($"result/{sourceId}", null);

        public Tuple<Transaction, ErrorMessage> UpdateTransaction(Transaction transaction) => Send("update", transaction);

        public Tuple<Transaction, ErrorMessage> RefundTransaction(Transaction transaction) => Send("refund", transaction);

        public Tuple<Transaction, ErrorMessage> CancelTransaction() => Send("cancel", null);

        public Tuple<Transaction, ErrorMessage> Report(ReportType reportType) => Send($"report/{reportType}", null);

        private Tuple<Transaction, ErrorMessage> Send(string path, Transaction transaction)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(transaction, JsonSettings), Encoding.UTF8,
                    "application/json");
                var response = HttpClient.PostAsync(new Uri(new Uri(_configuration.Address), path), content)
                    .GetAwaiter().GetResult();
                var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                // The same body is parsed as a Transaction on 2xx and as an ErrorMessage
                // otherwise; a body that is not valid JSON throws here and ends up as status 300.
                return response.IsSuccessStatusCode
                    ? Tuple.Create(JsonConvert.DeserializeObject<Transaction>(body), (ErrorMessage)null)
                    : Tuple.Create((Transaction)null, JsonConvert.DeserializeObject<ErrorMessage>(body));
            }
            catch (TaskCanceledException exception)
            {
                // A timeout of the shared HttpClient surfaces as TaskCanceledException and is
                // reported as status 101.
                return Tuple.Create((Transaction)null, new ErrorMessage { Status = 101, Message = exception.Message });
            }
            catch (Exception exception)
            {
                // Every other failure, such as a null or malformed Address, a refused connection
                // or unparsable JSON, is reported as status 300.
                return Tuple.Create((Transaction)null, new ErrorMessage { Status = 300, Message = exception.Message });
            }
        }
    }
}
