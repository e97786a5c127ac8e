/*
 * Keeps tip details for one order at a time, so that a tip amount can later be added to the order
 * as a donation. AddTipsInfo records the amount and first configures the order through
 * IsConfigurePluginTips when needed. AddTipsToOrder then writes the donation and clears the stored
 * state. All calls share the single _tipsInformation field, so configuring a new order replaces
 * the old one.
 */
using System;
using System.Linq;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Serilog;
using System.Reactive;

namespace Plugin.App.Services
{
    public class TipsService : ITipsService
    {
        private readonly ILogger _logger;
        private readonly ICredentials _credentials;
        private readonly IPaymentService _paymentService;
        /// <summary>
        /// Null when nothing is pending; otherwise holds the order id, donation type, payment type
        /// and tip amount.
        /// </summary>
        private TipsInformation _tipsInformation;

        public TipsService(ILogger logger, ICredentials credentials, IPaymentService paymentService)
        {
            _logger = logger;
            _credentials = credentials;
            _paymentService = paymentService;
        }

        /// <summary>
        /// Uses the payment type cached under "NGeniusPayment" and picks the first donation type
        /// compatible with the order whose name matches "N-Genius: Tips" through ToContains and
        /// which accepts that payment type. When none is found, it returns false and leaves the
        /// stored state untouched.
        /// </summary>
        public bool IsConfigurePluginTips(IOperationService operationService, Guid orderId)
        {
            var paymentType = _paymentService.GetPayment("NGeniusPayment");
            var donationType = operationService.GetDonationTypesCompatibleWith(operationService.GetOrderById(orderId))
                .FirstOrDefault(q => q.Name.ToContains("N-Genius: Tips") &&
                                     q.PaymentTypes.Any(p => p.Id == paymentType.Id));
            if (donationType is null)
            {
                return false;
            }

            _tipsInformation = new TipsInformation
            {
                OrderId = orderId, DonationType = donationType, PaymentType = paymentType
            };
            return true;
        }

        public bool AddTipsToOrder(IOperationService operationService, Guid orderId)
        {
            try
            {
                // Acts only for the order that was configured; any other order id returns false.
                if (_tipsInformation != null && _tipsInformation.OrderId == orderId)
                {
                    var order = operationService.GetOrderById(orderId);

                    // The donation is added only when the amount is positive and the order has no
                    // donation whose type id equals the stored payment type id.
                    if (!order.Donations.Any(q => q.Type.Id == _tipsInformation.PaymentType.Id) &&
                        _tipsInformation.TipAmount > 0)
                    {
                        operationService.AddDonation(order, _tipsInformation.DonationType, _tipsInformation.PaymentType,
                            null,
                            true, _tipsInformation.TipAmount, _credentials);
                        _logger.Information("Add donation amount: {0} to order {1}", _tipsInformation.TipAmount, order.Number);
                    }

                    // The state is cleared and true is returned even when no donation was added.
                    _tipsInformation = null;
                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                // On an exception, a warning is logged, false is returned and the stored state is
                // kept.
                _logger.Warning(exception, exception.Message);
                return false;
            }
        }

        public bool AddTipsInfo(IOperationService operationService, Guid orderId, decimal tipsAmount)
        {
            try
            {
                if (_tipsInformation != null && _tipsInformation.OrderId == orderId)
                {
                    _tipsInformation.TipAmount = tipsAmount;
                    _logger.Information("Add amount tip {0} to order {1}", tipsAmount, orderId);
                    return true;
                }

                if (IsConfigurePluginTips(operationService, orderId))
                {
                    // The recursive call takes the first branch, since IsConfigurePluginTips has
                    // just stored information for this order id.
                    return AddTipsInfo(operationService, orderId, tipsAmount);
                }

                // Thrown so that the catch below logs the missing configuration and returns false.
                throw new NullReferenceException("Not tip info");
            }
            catch (Exception exception)
            {
                _logger.Error(exception, exception.Message);
                return false;
            }
        }
    }
}
