/*
 * Message asking to add or remove keyed data on an order, sent through RxOrderSubject.
 */
using System;
using Plugin.App.Enums;

namespace Plugin.App.Models
{
    internal class OrderExternalData
    {
        public ExternalDataOperation Operation { get; set; }
        public Guid OrderId { get; set; }
        public string Key { set; get; }
        public object ExternalData { get; set; }
    }
}
