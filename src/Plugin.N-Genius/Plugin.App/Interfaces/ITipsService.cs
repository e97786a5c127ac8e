using System;
using Resto.Front.Api;

namespace Plugin.App.Interfaces
{
    public interface ITipsService
    {
        /// <summary>
        /// Проверяет заказ на то, был ли добавлен в него плагин чаевых "N-Genius: Tips".
        /// </summary>
        bool IsConfigurePluginTips(IOperationService operationService, Guid orderId);
        bool AddTipsToOrder(IOperationService operationService, Guid orderId);
        bool AddTipsInfo(IOperationService operationService, Guid orderId, decimal tipsAmount);
    }
}
