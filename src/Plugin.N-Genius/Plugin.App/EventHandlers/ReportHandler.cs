/*
 * Requests a Z report from the N-Genius client each time the cafe session is closing. The
 * subscription is made in the constructor and kept in a CompositeDisposable, so Dispose ends it.
 * An error returned by the client is only logged as a warning and is not rethrown.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Clients.NGenius.Enums;
using Clients.NGenius.Interfaces;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.EventHandlers
{
    [Precreation]
    public class ReportHandler: IEventsHandler
    {
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public ReportHandler(ILogger logger, INGeniusClient client, INotificationService notificationService)
        {
            notificationService.CafeSessionClosing.Subscribe(args =>
            {
                var (_, error) = client.Report(ReportType.Z);
                if (error is not null)
                {
                    logger.Warning("calling Z report return error: {0}", error.Message);
                }
            }).DisposeWith(_disposable);
        }

        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
