/*
 * Resolves a front-end payment type from a string key.
 */
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    public interface IPaymentService
    {
        IPaymentType GetPayment(string paymentKey);
    }
}
