using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Wpf.ViewModels
{
    public class TipsViewModel
    {
        public TipsViewModel(IOperationService operationService, IOrder order, ITipsService tipsService)
        {
        }
    }
}
