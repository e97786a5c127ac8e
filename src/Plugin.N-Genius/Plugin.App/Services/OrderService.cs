/*
 * Subscribes at construction to RxOrderSubject.ExternalData. Each message either stores its
 * payload as JSON on the order under its key or deletes that key, using the credentials captured
 * at construction. GetExternalData reads a key back and deserializes it. Dispose ends the
 * subscription.
 */
using System;
using Newtonsoft.Json;
using Plugin.App.Enums;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;

namespace Plugin.App.Services
{
    /// <summary>
    /// Keeps what RxOrderSubject sends on the order, as the order's external data (JSON) under its key.
    /// </summary>
    internal class OrderService : IOrderService, IDisposable
    {
        private readonly IOperationService _operationService;
        private readonly IDisposable _subscription;

        public OrderService(IOperationService operationService, ICredentials credentials)
        {
            _operationService = operationService;
            _subscription = RxOrderSubject.ExternalData.Subscribe(data =>
            {
                var order = operationService.GetOrderById(data.OrderId);
                // Any operation other than Add is treated as a delete.
                if (data.Operation == ExternalDataOperation.Add)
                {
                    operationService.AddOrderExternalData(data.Key, JsonConvert.SerializeObject(data.ExternalData),
                        false, order, credentials);
                }
                else
                {
                    operationService.DeleteOrderExternalData(data.Key, order, credentials);
                }
            });
        }

        public T GetExternalData<T>(Guid orderId, string key)
        {
            var data = _operationService.TryGetOrderExternalDataByKey(_operationService.GetOrderById(orderId), key);
            // A missing key yields default(T): null for a class, 0 for an int.
            return data is null ? default : JsonConvert.DeserializeObject<T>(data);
        }

        public void Dispose()
        {
            _subscription.Dispose();
        }
    }
}
