// Stand-in for iikoFront's plug-in API (assembly Resto.Front.Api): only the types and members this plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public sealed class PluginContext
    {
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
    }

    public interface INotification<out T>
    {
        IDisposable Subscribe(Action<T> handler);
    }

    public interface IReceiptPrinter
    {
    }

    public interface IPaymentDataContext
    {
        void SetInfoForReports(string cardNumber, string cardType);
    }

    public interface INotificationService
    {
        INotification<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosing { get; }
    }

    public interface IOperationService
    {
        IOrder GetOrderById(Guid id);
        IOrder TryGetOrderById(Guid id);
        IReadOnlyList<ICafeSession> GetCafeSessions();
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        string GetPaymentSystemKey(IPaymentType paymentType);
        IPaymentItem AddDonation(IOrder order, IDonationType donationType, IPaymentType paymentType,
            IPaymentItemAdditionalData additionalData, bool isProcessed, decimal donationSum, ICredentials credentials);
        IReadOnlyList<IDonationType> GetDonationTypesCompatibleWith(IOrder order);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
        ICredentials GetDefaultCredentials();
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context);
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context);
        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context);
        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context);
        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context);
        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        bool ShowYesNoPopup(string title, string message);
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message)
        {
        }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public interface IEntity
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder : Common.IEntity
    {
        int Number { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IPaymentItem> Donations { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentItem : Common.IEntity
    {
        decimal Sum { get; }
        IPaymentType Type { get; }
    }

    public interface IPaymentType : Common.IEntity
    {
        string Name { get; }
    }

    public interface IDonationType : Common.IEntity
    {
        string Name { get; }
        IReadOnlyList<IPaymentType> PaymentTypes { get; }
    }

    public interface IPaymentItemAdditionalData
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Device
{
    public interface ICafeSession
    {
        int Number { get; }
    }
}
