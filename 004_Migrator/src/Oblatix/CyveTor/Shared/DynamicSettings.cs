using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Immutable map of setting keys to values; Set returns a new instance. Stored as a JSON object.
    /// </summary>
    [JsonConverter(typeof(DynamicSettingsConverter))]
    public sealed class DynamicSettings : IReadOnlyDictionary<string, object>
    {
        private readonly IReadOnlyDictionary<string, object> values;

        public DynamicSettings()
            : this(new Dictionary<string, object>())
        {
        }

        private DynamicSettings(IReadOnlyDictionary<string, object> values)
        {
            this.values = values;
        }

        public DynamicSettings Set<T>(string key, T value)
        {
            // Set copies all entries, so earlier instances never change. Each Set costs one copy
            // of the whole map.
            var copy = values.ToDictionary(pair => pair.Key, pair => pair.Value);
            // A key that is already present is overwritten.
            copy[key] = value;
            return new DynamicSettings(copy);
        }

        public T Get<T>(string key) =>
            !values.TryGetValue(key, out var value) || value == null ? default(T)
            : value is T typed ? typed : JToken.FromObject(value).ToObject<T>();

        public object this[string key] => values[key];
        public IEnumerable<string> Keys => values.Keys;
        public IEnumerable<object> Values => values.Values;
        public int Count => values.Count;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public bool TryGetValue(string key, out object value) => values.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private sealed class DynamicSettingsConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(DynamicSettings);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A JSON null reads as a null instance, not as empty settings.
                if (reader.TokenType == JsonToken.Null)
                    return null;
                var json = JObject.Load(reader);
                // Property values stay JTokens until Get converts them.
                return new DynamicSettings(json.Properties().ToDictionary(p => p.Name, p => (object)p.Value));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                foreach (var pair in (DynamicSettings)value)
                {
                    writer.WritePropertyName(pair.Key);
                    // Values go through the serializer, so nested objects and JTokens use its
                    // settings.
                    serializer.Serialize(writer, pair.Value);
                }
                writer.WriteEndObject();
            }
        }
    }

    public interface IDynamicSettingsSourceUpdater
    {
        Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken);
    }

    /// <summary>
    /// A settings source held in memory.
    /// </summary>
    public class MemorySettingsSource
    {
        public MemorySettingsSource(DynamicSettings settings)
        {
            Settings = settings;
        }

        public DynamicSettings Settings { get; private set; }

        /// <summary>
        /// This only replaces the reference; nothing is notified.
        /// </summary>
        public void Update(DynamicSettings settings) => Settings = settings;
    }

    /// <summary>
    /// A one-to-one map that can be read in both directions.
    /// </summary>
    public sealed class BiDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> forward = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> backward = new Dictionary<TValue, TKey>();

        public void Add(TKey key, TValue value)
        {
            // A duplicate key throws before either map changes. A duplicate value throws after
            // forward already holds the key.
            forward.Add(key, value);
            backward.Add(value, key);
        }
    }
}
