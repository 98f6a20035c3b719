/*
 * Collects assemblies and ready-made instances through chained With calls, then builds them once
 * into an Autofac container wrapped in a service locator. Configure adds each collected assembly,
 * registers SqliteDatabaseProvider as itself and as ISqliteDatabaseProvider, and exposes the
 * container as IContainer through a closure. It then registers each collected instance under its
 * service types. Assemblies or instances added after Configure are not registered, and a second
 * Configure throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Ioc;
using Shared.Storage.Sqlite;

namespace CyveTor.Client.Win.Migrator.Infrastructure
{
    public class ApplicationConfigurator
    {
        private readonly List<Assembly> registeredAssemblies = new List<Assembly>();

        /// <summary>
        /// Keyed by the instance itself, so repeated WithInstance calls for one object merge their
        /// service types into one registration; key matching follows the instance's Equals and
        /// GetHashCode.
        /// </summary>
        private readonly Dictionary<object, List<Type>> instancesToRegister = new Dictionary<object, List<Type>>();

        private bool isConfigured;

        public ApplicationConfigurator WithAssembly(Assembly assembly)
        {
            // Adding the same assembly twice throws instead of registering its components twice.
            if (this.registeredAssemblies.Contains(assembly))
            {
                throw new InvalidOperationException(string.Format("Assembly already being registered", assembly));
            }

            this.registeredAssemblies.Add(assembly);
            return this;
        }

        public ApplicationConfigurator WithInstance(object instance)
        {
            // Registers only the runtime type, not its interfaces or base types.
            return this.WithInstance(instance, instance.GetType());
        }

        public ApplicationConfigurator WithInstance<TService>(object instance)
        {
            return this.WithInstance(instance, typeof(TService));
        }

        public ApplicationConfigurator WithInstance(object instance, params Type[] serviceTypes)
        {
            if (instance == null)
            {
                throw new ArgumentException("Instance can not be null");
            }

            List<Type> types;
            if (!this.instancesToRegister.TryGetValue(instance, out types))
            {
                types = new List<Type>();
                this.instancesToRegister.Add(instance, types);
            }

            // Service types are appended, so a type passed twice for one instance stays in the
            // list twice.
            types.AddRange(serviceTypes);

            return this;
        }

        public IServiceLocator Configure()
        {
            if (isConfigured)
            {
                throw new InvalidOperationException("Already configured.");
            }

            IContainer container = null;

            // The flag is set before the build starts, so a Configure that fails partway still
            // blocks a later call.
            this.isConfigured = true;

            var builder = new ContainerBuilder();

            this.RegisterOwnAssemblies(builder);

            builder.RegisterType<SqliteDatabaseProvider>().AsSelf().As<ISqliteDatabaseProvider>();

            // The lambda captures the local variable, which is still null here; it holds the built
            // container by the time anything resolves IContainer.
            builder.Register(componentContext => container).As<IContainer>();

            // Each instance is registered as all the service types gathered for it.
            this.instancesToRegister.Each(registration => builder.RegisterInstance(registration.Key).As(registration.Value.ToArray()));

            container = builder.Build(ContainerBuildOptions.None);

            return new AutofacServiceLocator(container);
        }

        private void RegisterOwnAssemblies(ContainerBuilder builder)
        {
            foreach (var assembly in this.registeredAssemblies)
            {
                builder.AddAssembly(assembly);
            }
        }
    }
}
