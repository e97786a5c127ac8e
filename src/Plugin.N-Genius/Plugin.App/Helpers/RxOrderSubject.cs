/*
 * Static subject that carries order external data messages; SendToOrderService pushes a message to
 * every current subscriber.
 */
using System.Reactive.Subjects;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Resto.Front.Api;

namespace Plugin.App.Helpers
{
    internal static class RxOrderSubject
    {
        public static readonly ISubject<OrderExternalData> ExternalData = new Subject<OrderExternalData>();

        public static void SendToOrderService(this OrderExternalData data) => ExternalData.OnNext(data);
    }
}
