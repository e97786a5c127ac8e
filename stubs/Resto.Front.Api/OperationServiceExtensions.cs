// Stand-in for iikoFront's Resto.Front.Api.Extensions: the edits this plug-in makes, done on the in-memory host's entities.
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Extensions
{
    public static class OperationServiceExtensions
    {
        public static void ChangePaymentItemSum(this IOperationService operationService, decimal paymentSum,
            decimal? minPaymentSum = null, decimal? maxPaymentSum = null, IPaymentItem paymentItem = null,
            IOrder order = null, ICredentials credentials = null)
        {
            ((PaymentItem)paymentItem).Sum = paymentSum;
        }

        public static void AddOrderExternalData(this IOperationService operationService, string key, string value,
            bool isPublic, IOrder order, ICredentials credentials)
        {
            ((Order)order).ExternalData[key] = value;
        }

        public static void DeleteOrderExternalData(this IOperationService operationService, string key, IOrder order,
            ICredentials credentials)
        {
            ((Order)order).ExternalData.Remove(key);
        }
    }
}
