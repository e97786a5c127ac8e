/*
 * Resolves a payment type by key and caches the lookup through LazyCache, so the operation service
 * is scanned only on a cache miss for that key.
 */
using System;
using System.Linq;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;
using Serilog;

namespace Plugin.App.Services
{
    public class PaymentService : IPaymentService
    {
        private readonly IAppCache _cache;
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;

        public PaymentService(IAppCache cache, IOperationService operationService, ILogger logger)
        {
            _cache = cache;
            _operationService = operationService;
            _logger = logger;
        }

        public IPaymentType  GetPayment(string paymentKey)
        {
            // On a miss, each payment type's system key is checked with ToContains. When several
            // match, the last one wins, since each match overwrites result. A match gets a one-day
            // sliding expiration; with no match, null is cached under the cache's default policy.
            return _cache.GetOrAdd(paymentKey, (cacheEntity) =>
            {
                IPaymentType result = null;
                _operationService.GetPaymentTypes().ToList().ForEach(payment =>
                {
                    if (_operationService.GetPaymentSystemKey(payment).ToContains(paymentKey))
                    {
                        cacheEntity.SlidingExpiration = TimeSpan.FromDays(1);
                        result = payment;
                    }
                });
                
                _logger.Information($"Add payment type [{result?.Name}] to cache");

                return result;
            });
        }
    }
}
