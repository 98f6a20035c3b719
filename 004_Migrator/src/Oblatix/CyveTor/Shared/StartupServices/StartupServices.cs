using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;

namespace Oblatix.CyveTor.Shared.StartupServices
{
    public interface IStartupService
    {
        Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// A service answers Continue (the default) to let the next one start, or Stop to end the
    /// start-up; the controller answers Success when every service continued.
    /// </summary>
    public enum StartupServiceStartResult
    {
        Continue,
        Stop,
        Success
    }

    public interface IStartupServiceRegistry
    {
        IStartupServiceRegistry Add<T>() where T : IStartupService;

        void DisableWpfStartup();

        IReadOnlyList<Type> Services { get; }
    }

    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        private readonly List<Type> services = new List<Type>();

        public IReadOnlyList<Type> Services => services;

        public IStartupServiceRegistry Add<T>() where T : IStartupService
        {
            services.Add(typeof(T));
            return this;
        }

        // The Migrator has no desktop window, so there is no WPF start-up to turn off.
        public void DisableWpfStartup()
        {
        }
    }

    /// <summary>
    /// Starts the registered services in order, each resolved only when its turn comes (an
    /// earlier service may register what a later one needs), and stops the started ones in
    /// reverse order.
    /// </summary>
    public class StartupServiceController
    {
        private readonly IStartupServiceRegistry registry;
        private readonly IContainer container;
        private readonly List<IStartupService> started = new List<IStartupService>();

        public StartupServiceController(IStartupServiceRegistry registry, IContainer container)
        {
            this.registry = registry;
            this.container = container;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            foreach (var type in registry.Services)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var service = (IStartupService)container.Resolve(type);
                started.Add(service);
                if (await service.StartAsync(cancellationToken).ConfigureAwait(false) == StartupServiceStartResult.Stop)
                    return StartupServiceStartResult.Stop;
            }
            return StartupServiceStartResult.Success;
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            for (var i = started.Count - 1; i >= 0; i--)
                await started[i].StopAsync(cancellationToken).ConfigureAwait(false);
            started.Clear();
        }
    }
}
