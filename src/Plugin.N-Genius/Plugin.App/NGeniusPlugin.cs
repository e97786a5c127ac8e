/*
 * The constructor does all the work. It builds an Autofac container from the iikoFront services, a
 * file logger, a cache, the configuration and the terminal client, plus every assembly type whose
 * name ends in Service or ViewModel. It then creates each [Precreation] class as a singleton and
 * registers the ones that are IPaymentProcessor with iikoFront. Dispose first removes those
 * registrations, then disposes the container and the singletons it created.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Autofac;
using Clients.NGenius;
using Clients.NGenius.Interfaces;
using Clients.NGenius.Models;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Services;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App
{
    /// <summary>
    /// The plug-in that iikoFront creates: builds the services, creates the [Precreation] classes and registers
    /// the payment systems among them.
    /// </summary>
    public class NGeniusPlugin : IFrontPlugin
    {
        private readonly IContainer _container;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public NGeniusPlugin()
        {
            var assembly = typeof(NGeniusPlugin).Assembly;
            // The log file and NGeniusConfiguration.json are both looked up next to the plug-in
            // assembly.
            var folder = Path.GetDirectoryName(assembly.Location);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(PluginContext.Operations);
            builder.RegisterInstance(PluginContext.Notifications);
            builder.RegisterInstance(PluginContext.Operations.GetDefaultCredentials());
            builder.RegisterInstance<ILogger>(new LoggerConfiguration()
                .WriteTo.File(Path.Combine(folder, "Plugin.N-Genius.log")).CreateLogger());
            builder.RegisterInstance<IAppCache>(
                new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()))));
            builder.RegisterInstance(
                new ConfigurationService<NGeniusConfiguration>(Path.Combine(folder, "NGeniusConfiguration.json")));
            // This registration has Autofac's default per-dependency lifetime, so Get is called
            // each time a configuration is resolved, for example for each new NGeniusClient.
            builder.Register(c => c.Resolve<ConfigurationService<NGeniusConfiguration>>().Get());
            builder.RegisterType<NGeniusClient>().As<INGeniusClient>();
            builder.RegisterType<Plugin.Sdk.Wpf.Services.DialogService>().As<IDialogService>().AsSelf().SingleInstance();
            // Matching types are singletons exposed only through their interfaces, so OrderService
            // is reached as IOrderService, and one instance lives until the container is disposed.
            builder.RegisterAssemblyTypes(assembly).Where(t => t.Name.EndsWith("Service"))
                .AsImplementedInterfaces().SingleInstance();
            // View models are created anew on each resolve, as their own types.
            builder.RegisterAssemblyTypes(assembly).Where(t => t.Name.EndsWith("ViewModel"));
            // With inherit set to false, an attribute placed only on a base class does not count.
            var precreation = assembly.GetTypes().Where(t => t.IsDefined(typeof(PrecreationAttribute), false)).ToArray();
            builder.RegisterTypes(precreation).SingleInstance();
            _container = builder.Build();

            // The container is published to the Wpf PluginContext before the [Precreation]
            // instances are created below.
            Plugin.Sdk.Wpf.PluginContext.Container = _container;
            new ResourceService();
            // Every [Precreation] type is resolved here, so all of them are constructed at
            // start-up, but only those implementing IPaymentProcessor are registered as payment
            // systems.
            foreach (var instance in precreation.Select(_container.Resolve).OfType<IPaymentProcessor>())
            {
                PluginContext.Operations.RegisterPaymentSystem(instance).DisposeWith(_disposables);
            }
        }

        public void Dispose()
        {
            // Payment systems are unregistered before the container disposes the singletons they
            // depend on.
            _disposables.Dispose();
            _container.Dispose();
        }
    }
}
