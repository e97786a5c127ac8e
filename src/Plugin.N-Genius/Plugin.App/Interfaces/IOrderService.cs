/*
 * Reads a value of type T stored for an order under a key.
 */
using System;

namespace Plugin.App.Interfaces
{
    internal interface IOrderService 
    {
        T GetExternalData<T>(Guid orderId, string key);
    }
}
