using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Paths of the temporary files of this run, in the temp folder of the settings.
    /// </summary>
    public class TempFileHandler
    {
        private readonly GlobalAppSettings appSettings;

        public TempFileHandler(GlobalAppSettings appSettings)
        {
            this.appSettings = appSettings;
        }

        /// <summary>
        /// GetFileName drops any folder part, so "sub\a.db" lands as "a.db" directly in the temp
        /// folder. The settings are read on every call.
        /// </summary>
        public string GetFilePath(string fileName) => Path.Combine(appSettings.Get().TempDirectory, Path.GetFileName(fileName));
    }

    /// <summary>
    /// Marks work that must not be cut short; the reason and its duration go to the log as a profile block.
    /// </summary>
    public sealed class ShutdownPreventer : IDisposable
    {
        private readonly IDisposable scope;

        public ShutdownPreventer(string reason)
        {
            // The only effect here is the profile block, and it is logged only when profiling is
            // on.
            scope = Log.ProfileBlock(reason, null);
        }

        public void Dispose() => scope.Dispose();
    }

    public static class SqlCeHelper
    {
        public static string GetConnectionString(string databasePath, string password) =>
            "Data Source=" + databasePath + (string.IsNullOrEmpty(password) ? string.Empty : ";Password='" + password.Replace("'", "''") + "'");

        /// <summary>
        /// Throws when the database cannot be opened or fails its integrity check.
        /// </summary>
        public static void Verify(string connectionString, CancellationToken cancellationToken)
        {
            // Cancellation is checked only once, before opening, because Verify takes no token.
            cancellationToken.ThrowIfCancellationRequested();
            using (var engine = new System.Data.SqlServerCe.SqlCeEngine(connectionString))
            {
                // A failed check gives false here. A file that cannot be opened throws from the
                // engine.
                if (!engine.Verify())
                    throw new InvalidDataException("The source database failed verification.");
            }
        }
    }

    public static class DictionaryExtensions
    {
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> items)
        {
            foreach (var pair in items)
                dictionary.Add(pair.Key, pair.Value);
        }
    }

    public static class ElapsedTimeLogger
    {
        public static IDisposable LogElapsedTime(string name) => Log.ProfileBlock(name, null);
    }
}

namespace Oblatix.CyveTor.Shared.DeviceInformation
{
    public interface IDeviceInfoReader
    {
    }

    public class DeviceInfoReader : IDeviceInfoReader
    {
    }
}

namespace Oblatix.CyveTor.Shared.DocumentTracking
{
    public static class DocumentTypes
    {
        public const string WebSite = "WebSite";
        public const string File = "File";
    }
}

namespace Oblatix.CyveTor.Shared.TimeSheet
{
    public enum TotalType
    {
    }

    public enum RoundingOption
    {
    }
}

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class EnumerableHelper
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> items, int size)
        {
            var batch = new List<T>(size);
            foreach (var item in items)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch;
                    // A new list is started after each yield, so callers may keep the batches they
                    // got.
                    batch = new List<T>(size);
                }
            }
            // The last batch may be short: 5 items with size 2 give 2, 2, 1. Empty input yields no
            // batch.
            if (batch.Count > 0)
                yield return batch;
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
            dictionary.TryGetValue(key, out var value) ? value : default(TValue);

        public static string Encode(this string value) => global::Shared.Storage.Hash.Encode(value);
    }
}

namespace Oblatix.CyveTor.Shared.Ioc
{
    public interface IServiceLocator
    {
        T Resolve<T>();
    }

    public class AutofacServiceLocator : IServiceLocator
    {
        private readonly IContainer container;

        public AutofacServiceLocator(IContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Autofac throws when T is not registered.
        /// </summary>
        public T Resolve<T>() => container.Resolve<T>();
    }

    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Registers every class of the assembly as itself and its interfaces, then the assembly's
        /// modules, whose registrations take precedence.
        /// </summary>
        public static void AddAssembly(this ContainerBuilder builder, Assembly assembly)
        {
            // Exception types are left out so they are not registered as components.
            builder.RegisterAssemblyTypes(assembly).Where(t => !typeof(Exception).IsAssignableFrom(t)).AsSelf().AsImplementedInterfaces();
            // Modules come last because in Autofac the last registration of a service wins.
            builder.RegisterAssemblyModules(assembly);
        }
    }
}
