/*
 * Adds an "N-Genius: Configuration" item to the plugins menu when the handler is constructed.
 * Clicking the item passes the click's vm argument to the view service's ShowConfiguration.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.EventHandlers
{
    [Precreation]
    public class PluginButtonHandler : IEventsHandler
    {
        private readonly ILogger _logger;
        private readonly IViewService _viewService;

        /// <summary>
        /// Holds the disposable returned when the menu button is registered, so Dispose releases
        /// that registration along with the handler.
        /// </summary>
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public PluginButtonHandler(ILogger logger, IViewService viewService, IOperationService operationService)
        {
            _logger = logger;
            _viewService = viewService;
            operationService.AddButtonToPluginsMenu("N-Genius: Configuration",
                    (args) => _viewService.ShowConfiguration(args.vm))
                .DisposeWith(_disposable);
        }

        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
