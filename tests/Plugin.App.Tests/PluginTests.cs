using System;
using System.IO;
using NGeniusTerminal;
using Plugin.App;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests
{
    /// <summary>The jobs, through the plug-in started as iikoFront starts it, on the terminal stand-in.</summary>
    public sealed class PluginTests : IDisposable
    {
        private readonly StringWriter _log = new StringWriter();
        private readonly TextWriter _output;
        private readonly int _port = Terminal.FreePort();
        private Terminal _terminal;
        private InMemoryFront _front;
        private NGeniusPlugin _plugin;

        public PluginTests()
        {
            _output = TextWriter.Synchronized(_log);
        }

        private static string ConfigurationPath => Path.Combine(AppContext.BaseDirectory, "NGeniusConfiguration.json");

        private void Start(long balance = 100000, string answers = "", int? configuredPort = null)
        {
            _terminal = new Terminal(_port, balance, _output);
            File.WriteAllText(ConfigurationPath, $"{{ \"Address\": \"http://127.0.0.1:{configuredPort ?? _port}/\" }}");
            _front = new InMemoryFront(new StringReader(answers), _output);
            _plugin = new NGeniusPlugin();
        }

        private IOrder AddPayment(decimal sum)
        {
            var order = _front.CreateOrder(sum);
            _front.AddPayment(order, sum);
            return order;
        }

        [Fact]
        public void Payment_is_charged_on_the_terminal_and_kept_on_the_order()
        {
            Start();
            var order = AddPayment(12.50m);

            _front.Pay(order);

            Assert.Contains("terminal: SALE 1250 Approved, balance 98750", _log.ToString());
            Assert.Contains("SetInfoForReports: 411111******1111 VISA", _log.ToString());
            Assert.Contains("\"Success\":true", _front.TryGetOrderExternalDataByKey(order, "NGeniusPayment"));
        }

        [Fact]
        public void Declined_payment_not_retried_fails_with_the_terminal_description_and_is_cancelled()
        {
            Start(balance: 1000, answers: "n");
            var order = AddPayment(12.50m);

            var exception = Assert.Throws<PaymentActionFailedException>(() => _front.Pay(order));

            Assert.Equal("Insufficient funds", exception.Message);
            Assert.Contains("Insufficient funds. Retry? [y/N]", _log.ToString());
            Assert.Contains("terminal: cancel", _log.ToString());
            Assert.Null(_front.TryGetOrderExternalDataByKey(order, "NGeniusPayment"));
        }

        [Fact]
        public void Payment_on_an_unreachable_terminal_asks_to_retry_and_fails()
        {
            Start(configuredPort: Terminal.FreePort());
            var order = AddPayment(12.50m);

            Assert.Throws<PaymentActionFailedException>(() => _front.Pay(order));

            Assert.Contains("N-Genius: transaction error", _log.ToString());
            Assert.DoesNotContain("terminal:", _log.ToString());
        }

        [Fact]
        public void Refund_credits_the_card_and_removes_the_kept_result()
        {
            Start();
            var order = AddPayment(12.50m);
            _front.Pay(order);

            _front.ReturnPayment(order);

            Assert.Contains("terminal: REFUND 1250 Approved, balance 100000", _log.ToString());
            Assert.Equal(2, _log.ToString().Split("SetInfoForReports: 411111******1111 VISA").Length - 1);
            Assert.Null(_front.TryGetOrderExternalDataByKey(order, "NGeniusPayment"));
        }

        [Fact]
        public void Refund_declined_by_the_terminal_fails_and_keeps_the_result()
        {
            Start();
            var order = AddPayment(12.50m);
            _front.Pay(order);
            _terminal.Dispose();
            _terminal = new Terminal(_port, 100000, _output);

            var exception = Assert.ThrowsAny<Exception>(() => _front.ReturnPayment(order));

            Assert.Equal("No approved sale for this refund", exception.Message);
            Assert.NotNull(_front.TryGetOrderExternalDataByKey(order, "NGeniusPayment"));
        }

        [Fact]
        public void Closing_the_cafe_session_takes_the_Z_report()
        {
            Start();
            _front.Pay(AddPayment(12.50m));

            _front.CloseCafeSession();
            _front.CloseCafeSession();

            Assert.Contains("terminal: Z report: 1 sales 1250, 0 refunds 0", _log.ToString());
            Assert.Contains("terminal: Z report: 0 sales 0, 0 refunds 0", _log.ToString());
        }

        public void Dispose()
        {
            _plugin?.Dispose();
            _terminal?.Dispose();
        }
    }
}
