using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        GlobalAppSettingsSnapshot Get();
    }

    /// <summary>
    /// The program's global settings: those saved in the settings file of the data folder, with
    /// the values given for this run (command line) laid over them. Only saved values are written
    /// back to the file.
    /// </summary>
    public class GlobalAppSettings : IGlobalAppSettingsSnapshot
    {
        public const string FileName = "AppSettings.json";
        public const string DatabaseDirectoryKey = "DatabaseDirectory";
        public const string TempDirectoryKey = "TempDirectory";
        public const string LogsDirectoryKey = "LogsDirectory";

        private readonly object sync = new object();
        private readonly IReadOnlyDictionary<string, string> runValues;
        private Dictionary<string, string> savedValues;

        public GlobalAppSettings(string databaseDirectory, IReadOnlyDictionary<string, string> runValues)
        {
            this.runValues = runValues;
            FilePath = Path.Combine(databaseDirectory, FileName);
            // A missing file, or one holding JSON null, starts with no saved values. Malformed
            // JSON throws here.
            savedValues = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public string FilePath { get; }

        public GlobalAppSettingsSnapshot Get()
        {
            lock (sync)
            {
                // Snapshot lookups ignore case. If the saved keys include two that differ only in
                // case, this copy throws.
                var values = new Dictionary<string, string>(savedValues, StringComparer.OrdinalIgnoreCase);
                // Run values are applied last, so they win over saved values.
                foreach (var pair in runValues)
                    values[pair.Key] = pair.Value;
                return new GlobalAppSettingsSnapshot(values);
            }
        }

        public Task<GlobalAppSettingsUpdater> UpdateAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // This completes synchronously.
            return Task.FromResult(new GlobalAppSettingsUpdater(this));
        }

        internal void Save(IDictionary<string, string> changes)
        {
            lock (sync)
            {
                // Run values are never written to the file. The saved keys keep case-sensitive
                // matching.
                var values = new Dictionary<string, string>(savedValues);
                foreach (var pair in changes)
                    values[pair.Key] = pair.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
                // savedValues is replaced only after the write succeeds, so a failed write leaves
                // the in-memory values unchanged.
                savedValues = values;
            }
        }
    }

    public class GlobalAppSettingsSnapshot
    {
        private readonly IReadOnlyDictionary<string, string> values;

        public GlobalAppSettingsSnapshot(IReadOnlyDictionary<string, string> values)
        {
            this.values = values;
        }

        public object this[string key] => values.TryGetValue(key, out var value) ? value : null;

        public string DatabaseDirectory => Get<string>(GlobalAppSettings.DatabaseDirectoryKey);

        public string TempDirectory => Get<string>(GlobalAppSettings.TempDirectoryKey);

        public T Get<T>(string key)
        {
            var value = (string)this[key];
            // A missing key gives default(T). A nullable T converts to its underlying type, so "5"
            // read as int? gives 5. An unconvertible value throws.
            return value == null ? default(T) : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }
    }

    /// <summary>
    /// Collects changes; SaveAsync writes them to the settings file.
    /// </summary>
    public sealed class GlobalAppSettingsUpdater : IDisposable
    {
        private readonly GlobalAppSettings settings;
        private readonly Dictionary<string, string> changes = new Dictionary<string, string>();

        internal GlobalAppSettingsUpdater(GlobalAppSettings settings)
        {
            this.settings = settings;
        }

        public void Set(string key, string value) => changes[key] = value;

        public Task SaveAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            settings.Save(changes);
            // Changes are cleared only after Save returns, so a failed save keeps them for another
            // try.
            changes.Clear();
            return Task.FromResult(true);
        }

        /// <summary>
        /// There is nothing to release here; changes that were never saved are simply dropped.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
