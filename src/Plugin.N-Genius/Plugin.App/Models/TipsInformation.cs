/*
 * Carries the tip details for one order: donation type, payment type and tip amount.
 */
using System;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Models
{
    public class TipsInformation
    {
        public Guid OrderId { get; set; }
        public IDonationType DonationType { get; set; }
        public IPaymentType PaymentType { get; set; }
        public decimal TipAmount { get; set; }
    }
}
