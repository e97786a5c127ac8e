using System;
using System.IO;
using System.Linq;
using Autofac;
using Clients.NGenius;
using Clients.NGenius.Models;
using LazyCache;
using NGeniusTerminal;
using Plugin.App.Enums;
using Plugin.App.Services;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests
{
    /// <summary>
    /// Payments, refunds, the Z report, configuration and tips, through the plug-in started as iikoFront starts it,
    /// on the terminal stand-in.
    /// </summary>
    public sealed class PluginTests : IDisposable
    {
        private readonly StringWriter _log = new StringWriter();
        private readonly TextWriter _output;
        /// <summary>
        /// Each test instance takes its own port. The declined-refund test starts a second terminal
        /// on this same port.
        /// </summary>
        private readonly int _port = Terminal.FreePort();
        private Terminal _terminal;
        private InMemoryFront _front;
        private NGeniusPlugin _plugin;

        public PluginTests()
        {
            _output = TextWriter.Synchronized(_log);
        }

        /// <summary>
        /// There is one configuration file for all tests, and each Start overwrites it. This shared
        /// file and the static PluginContext are why test parallelization is off for the assembly.
        /// </summary>
        private static string ConfigurationPath => Path.Combine(AppContext.BaseDirectory, "NGeniusConfiguration.json");

        private void Start(long balance = 100000, string answers = "", int? configuredPort = null)
        {
            _terminal = new Terminal(_port, balance, _output);
            // configuredPort lets a test point the plug-in at a port other than the terminal's.
            File.WriteAllText(ConfigurationPath, $"{{ \"Address\": \"http://127.0.0.1:{configuredPort ?? _port}/\" }}");
            // The host is built before the plug-in because its constructor sets
            // PluginContext.Operations and Notifications. Each yes/no popup reads one line of
            // answers, and a missing line counts as no.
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

            // 12.50 goes to the terminal as 1250, and 100000 - 1250 leaves 98750.
            Assert.Contains("terminal: SALE 1250 Approved, balance 98750", _log.ToString());
            Assert.Contains("SetInfoForReports: 411111******1111 VISA", _log.ToString());
            Assert.Contains("\"Success\":true", _front.TryGetOrderExternalDataByKey(order, "NGeniusPayment"));
        }

        [Fact]
        public void Declined_payment_not_retried_fails_with_the_terminal_description_and_is_cancelled()
        {
            // A balance of 1000 is below the 1250 charged, so the sale is declined. "n" answers
            // the retry prompt.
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
            // A fresh free port with no terminal on it, so the configured address does not answer.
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
            // The card line appears twice, once for the sale and once for the refund. Split gives
            // one more part than there are matches.
            Assert.Equal(2, _log.ToString().Split("SetInfoForReports: 411111******1111 VISA").Length - 1);
            Assert.Null(_front.TryGetOrderExternalDataByKey(order, "NGeniusPayment"));
        }

        [Fact]
        public void Refund_declined_by_the_terminal_fails_and_keeps_the_result()
        {
            Start();
            var order = AddPayment(12.50m);
            _front.Pay(order);
            // The new terminal on the same port has no record of the sale, so it declines the
            // refund.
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
            // The second close reports zero counts, which shows the first Z report reset them.
            _front.CloseCafeSession();

            Assert.Contains("terminal: Z report: 1 sales 1250, 0 refunds 0", _log.ToString());
            Assert.Contains("terminal: Z report: 0 sales 0, 0 refunds 0", _log.ToString());
        }

        [Fact]
        public void Terminal_error_answer_reaches_the_caller_as_its_error_message()
        {
            // No Start here. The client talks to a terminal directly, without the plug-in or the
            // host.
            using var terminal = new Terminal(_port, 0, _output);
            var client = new NGeniusClient(new NGeniusConfiguration { Address = $"http://127.0.0.1:{_port}/" });

            // An empty transaction makes the terminal answer with status 203.
            var (transaction, error) = client.UpdateTransaction(new Transaction());

            Assert.Null(transaction);
            Assert.Equal(203, error.Status);
            Assert.Equal("Nothing to update", error.Message);
        }

        /// <summary>
        /// The last dialog the plug-in opened, cast by each test to the view model it expects.
        /// </summary>
        private static object OpenDialog =>
            Plugin.Sdk.Wpf.PluginContext.Container.Resolve<DialogService>().OpenDialog;

        [Fact]
        public void Saved_configuration_sends_the_next_payment_and_refund_to_the_new_terminal()
        {
            Start();
            var secondLog = new StringWriter();
            var secondPort = Terminal.FreePort();
            using var second = new Terminal(secondPort, 100000, TextWriter.Synchronized(secondLog));

            _front.PressButton("N-Genius: Configuration");
            var configuration = (ConfigurationViewModel)OpenDialog;
            configuration.Address = $"http://127.0.0.1:{secondPort}/";
            configuration.Save();
            var order = AddPayment(10m);
            _front.Pay(order);
            _front.ReturnPayment(order);

            Assert.Contains($":{secondPort}/", File.ReadAllText(ConfigurationPath));
            Assert.Contains("terminal: SALE 1000 Approved", secondLog.ToString());
            Assert.Contains("terminal: REFUND 1000 Approved", secondLog.ToString());
            // The first terminal must see nothing once the new address is saved.
            Assert.DoesNotContain("terminal:", _log.ToString());
        }

        [Fact]
        public void Tip_entered_on_the_keypad_is_charged_with_the_payment_and_added_to_the_order()
        {
            Start();
            var order = _front.CreateOrder(20m);
            // The tips dialog read on the next line is the one opened while this payment was
            // added.
            _front.AddPayment(order, 0m);
            var tips = (TipsViewModel)OpenDialog;
            // C clears the 9, then 2, the separator and 5 give 2.5. The sale is the order's 20
            // plus 2.5, sent as 2250.
            foreach (var content in new[] { "9", "C", "2", null, "5" })
            {
                tips.PressButton(tips.Buttons.Single(q => content is null
                    ? q.Type == ButtonType.Separation
                    : q.Content == content));
            }

            Assert.True(tips.Apply());
            _front.Pay(order);

            Assert.Contains("terminal: SALE 2250 Approved", _log.ToString());
            Assert.Equal(2.5m, order.Donations.Single().Sum);
        }

        [Fact]
        public void Tip_entered_for_one_order_is_not_added_to_another_order_paid_first()
        {
            Start();
            var other = AddPayment(10m);
            var order = _front.CreateOrder(20m);
            _front.AddPayment(order, 0m);
            var tips = (TipsViewModel)OpenDialog;
            // A tip of 3 for order only. The other order's sale stays at 1000.
            tips.PressButton(tips.Buttons.Single(q => q.Content == "3"));
            tips.Apply();

            _front.Pay(other);
            _front.Pay(order);

            Assert.Empty(other.Donations);
            Assert.Contains("terminal: SALE 1000 Approved", _log.ToString());
            Assert.Equal(3m, order.Donations.Single().Sum);
        }

        [Fact]
        public void Payment_key_that_no_payment_type_has_gives_no_payment_type()
        {
            var front = new InMemoryFront(new StringReader(""), _output);
            var service = new PaymentService(new CachingService(), front, Serilog.Core.Logger.None);

            // This host gives a system key only to its N-Genius type.
            Assert.Null(service.GetPayment("OtherPayment"));
        }

        public void Dispose()
        {
            // Null-conditional because some tests never call Start.
            _plugin?.Dispose();
            _terminal?.Dispose();
        }
    }
}
