/*
 * Opens WPF dialogs through IDialogService, one view model type per dialog, and passes the POS
 * objects as named arguments. A failure while opening a dialog is logged as an error and not
 * rethrown, so the calling payment or settings flow continues.
 */
using System;
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Services
{
    public class ViewService : IViewService
    {
        private readonly IDialogService _dialogService;
        private readonly ILogger _logger;

        public ViewService(IDialogService dialogService, ILogger logger)
        {
            _logger = logger;
            _dialogService = dialogService;
        }

        public void ShowConfiguration(IViewManager viewManager)
        {
            try
            {
                // The view manager is passed under the name "viewManager" to the configuration
                // view model.
                _dialogService.ShowDialog<ConfigurationViewModel>(new NamedParameter("viewManager", viewManager));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "There was a crash when opening the plugin settings window: {exMessage}", ex.Message);
            }
        }

        public void ShowTipsDialog(IOperationService operationService,
            IOrder order,
            ITipsService tipsService)
        {
            try
            {
                // The names "operationService", "order" and "tipsService" are the keys for these
                // arguments. Renaming one on either side breaks the match.
                _dialogService.ShowDialog<TipsViewModel>(
                    new NamedParameter("operationService", operationService),
                    new NamedParameter("order", order),
                    new NamedParameter("tipsService", tipsService));
            }
            catch (Exception ex)
            {
                // The tips dialog uses the same log message text as the settings window.
                _logger.Error(ex, "There was a crash when opening the plugin settings window: {exMessage}", ex.Message);
            }
        }
    }
}
