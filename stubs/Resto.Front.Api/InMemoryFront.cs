// Stand-in for iikoFront itself: an in-memory host with orders, the payment type "N-Genius" (system key
// NGeniusPayment), the donation type "N-Genius: Tips" and one open cafe session. It sets PluginContext,
// keeps the plug-in menu buttons and registered payment systems, and calls them as iikoFront does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public class InMemoryFront : IOperationService, INotificationService, IViewManager, IPaymentDataContext, ICredentials
    {
        private readonly TextReader _input;
        private readonly TextWriter _output;
        private readonly List<Order> _orders = new List<Order>();
        private readonly List<IPaymentProcessor> _paymentSystems = new List<IPaymentProcessor>();
        private readonly Dictionary<string, Action<(IViewManager vm, IReceiptPrinter printer)>> _buttons =
            new Dictionary<string, Action<(IViewManager vm, IReceiptPrinter printer)>>();
        private readonly Subject<(IReceiptPrinter printer, IViewManager vm)> _cafeSessionClosing =
            new Subject<(IReceiptPrinter printer, IViewManager vm)>();
        private readonly CafeSession _cafeSession = new CafeSession { Number = 1 };
        private readonly PaymentType _nGenius = new PaymentType { Name = "N-Genius" };
        private readonly DonationType _tips;

        public InMemoryFront(TextReader input, TextWriter output)
        {
            _input = input;
            _output = output;
            _tips = new DonationType { Name = "N-Genius: Tips", PaymentTypes = new[] { _nGenius } };
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
        }

        public INotification<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosing =>
            new Notification<(IReceiptPrinter printer, IViewManager vm)>(_cafeSessionClosing);

        public IOrder CreateOrder(decimal sum)
        {
            var order = new Order { Number = _orders.Count + 1, ResultSum = sum };
            _orders.Add(order);
            return order;
        }

        /// <summary>The cashier adds an N-Genius payment to the order.</summary>
        public IPaymentItem AddPayment(IOrder order, decimal sum)
        {
            var item = new PaymentItem { Sum = sum, Type = _nGenius };
            ((Order)order).PaymentItems.Add(item);
            PaymentSystem(item).OnPaymentAdded(order, item, null, this, null, this, this);
            return item;
        }

        public void Pay(IOrder order)
        {
            foreach (var item in order.Payments)
            {
                PaymentSystem(item).Pay(item.Sum, order, item, Guid.NewGuid(), null, null, this, null, this, this);
            }
        }

        public void ReturnPayment(IOrder order)
        {
            foreach (var item in order.Payments)
            {
                PaymentSystem(item).ReturnPayment(item.Sum, order.Id, item.Type.Id, Guid.NewGuid(), null, null, null,
                    this, this);
            }
        }

        public void CloseCafeSession() => _cafeSessionClosing.OnNext((null, this));

        public void PressButton(string caption) => _buttons[caption]((this, null));

        private IPaymentProcessor PaymentSystem(IPaymentItem item) =>
            _paymentSystems.Single(q => q.PaymentSystemKey == GetPaymentSystemKey(item.Type));

        /// <summary>
        /// No popup is shown. The question is written to the output and one line is read from the
        /// input, and only "y" (any case, surrounding spaces ignored) gives true. If the input
        /// ends, the answer is false. iikoFront instead shows the question to the cashier on its
        /// screen.
        /// </summary>
        public bool ShowYesNoPopup(string title, string message)
        {
            _output.WriteLine($"{title}: {message} [y/N]");
            return _input.ReadLine()?.Trim().ToLower() == "y";
        }

        public void SetInfoForReports(string cardNumber, string cardType) =>
            _output.WriteLine($"SetInfoForReports: {cardNumber} {cardType}");

        public IOrder GetOrderById(Guid id) => _orders.Single(q => q.Id == id);

        public IOrder TryGetOrderById(Guid id) => _orders.FirstOrDefault(q => q.Id == id);

        public IReadOnlyList<ICafeSession> GetCafeSessions() => new[] { _cafeSession };

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => new[] { _nGenius };

        public string GetPaymentSystemKey(IPaymentType paymentType) =>
            paymentType.Id == _nGenius.Id ? "NGeniusPayment" : "";

        public IPaymentItem AddDonation(IOrder order, IDonationType donationType, IPaymentType paymentType,
            IPaymentItemAdditionalData additionalData, bool isProcessed, decimal donationSum, ICredentials credentials)
        {
            var item = new PaymentItem { Sum = donationSum, Type = paymentType };
            ((Order)order).DonationItems.Add(item);
            return item;
        }

        public IReadOnlyList<IDonationType> GetDonationTypesCompatibleWith(IOrder order) => new[] { _tips };

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            ((Order)order).ExternalData.TryGetValue(key, out var value) ? value : null;

        public IDisposable AddButtonToPluginsMenu(string caption,
            Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            _buttons.Add(caption, callback);
            return Disposable.Create(() => _buttons.Remove(caption));
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
        {
            _paymentSystems.Add(paymentProcessor);
            return Disposable.Create(() => _paymentSystems.Remove(paymentProcessor));
        }

        public ICredentials GetDefaultCredentials() => this;

        private class Notification<T> : INotification<T>
        {
            private readonly IObservable<T> _source;

            public Notification(IObservable<T> source) => _source = source;

            public IDisposable Subscribe(Action<T> handler) => _source.Subscribe(handler);
        }
    }

    internal class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public decimal ResultSum { get; set; }
        public List<PaymentItem> PaymentItems { get; } = new List<PaymentItem>();
        public List<PaymentItem> DonationItems { get; } = new List<PaymentItem>();
        public IReadOnlyList<IPaymentItem> Payments => PaymentItems;
        public IReadOnlyList<IPaymentItem> Donations => DonationItems;
        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();
    }

    internal class PaymentItem : IPaymentItem
    {
        public Guid Id { get; } = Guid.NewGuid();
        public decimal Sum { get; set; }
        public IPaymentType Type { get; set; }
    }

    internal class PaymentType : IPaymentType
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    internal class DonationType : IDonationType
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public IReadOnlyList<IPaymentType> PaymentTypes { get; set; }
    }

    internal class CafeSession : ICafeSession
    {
        public int Number { get; set; }
    }
}
