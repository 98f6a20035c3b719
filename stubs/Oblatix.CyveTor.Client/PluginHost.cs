// Stand-in for the host programs (desktop client, tracker) that load the plug-ins: the plug-in
// contract types both share and a plain container that builds a plug-in class by its
// constructor, as the host does with a [Plugin] class. Not the real host.
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Core;
using Oblatix.CyveTor.Common.Localization;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Shared.Ioc;
using Oblatix.CyveTor.Shared.ObjectBuilding;
using Oblatix.CyveTor.Shared.Plugins;

namespace Oblatix.CyveTor.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance) where T : class;
        void RegisterInstance<T>() where T : class;
    }
}

namespace Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager
{
    public partial class PluginContext
    {
        public string PluginDirectory { get; set; }
        public string DataDirectory { get; set; }
    }
}

namespace Oblatix.CyveTor.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }
}

namespace Oblatix.CyveTor.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>();
    }
}

namespace Oblatix.CyveTor.Client
{
    /// <summary>One store of services: what is registered is handed to the constructors it builds.</summary>
    public partial class PluginHost : IServiceRegistry, IServiceLocator, IObjectBuilder
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly HashSet<Type> lazyTypes = new HashSet<Type>();

        public PluginHost()
        {
            instances[typeof(IServiceRegistry)] = this;
            instances[typeof(IServiceLocator)] = this;
            instances[typeof(IObjectBuilder)] = this;
            var timelines = new TimelineRegistry();
            instances[typeof(TimelineRegistry)] = timelines;
            instances[typeof(ITimelineTypeRegistry)] = timelines;
            instances[typeof(ITimelineFactory)] = timelines;
            instances[typeof(ITimelineEntityFactory)] = timelines;
            var sources = new SourceTypeRegistry();
            instances[typeof(SourceTypeRegistry)] = sources;
            instances[typeof(ISourceTypeRegistry)] = sources;
            instances[typeof(ITranslator)] = Loc.Translator;
            instances[typeof(IPasswordEncryptor)] = new PasswordEncryptor();
        }

        public void RegisterInstance<T>(T instance) where T : class => instances[typeof(T)] = instance;

        public void RegisterInstance<T>() where T : class => lazyTypes.Add(typeof(T));

        public T GetInstance<T>() => (T)Resolve(typeof(T));

        public T Build<T>() => (T)Build(typeof(T));

        /// <summary>Builds a plug-in class as the host does when it loads the plug-in.</summary>
        public T LoadPlugin<T>() where T : class
        {
            if (!Attribute.IsDefined(typeof(T), typeof(PluginAttribute)))
                throw new InvalidOperationException(typeof(T) + " is not a plug-in");
            return Build<T>();
        }

        private object Resolve(Type type)
        {
            if (instances.TryGetValue(type, out var instance))
                return instance;
            if (type.IsInterface || type.IsAbstract)
                throw new InvalidOperationException("Nothing is registered for " + type);
            instance = Build(type);
            if (lazyTypes.Contains(type))
                instances[type] = instance;
            return instance;
        }

        private object Build(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
