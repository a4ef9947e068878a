using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;

namespace Common.Configurations
{
    /// <summary>
    /// Keyed JSON setting files. A relative path is taken from the Config folder beside the
    /// program; an unknown key, or a missing optional file, reads as null.
    /// </summary>
    public class ConfigHelper
    {
        private class Entry
        {
            public Type Type;
            public string Path;
            public bool Optional;
            public object Value;
            public bool Loaded;
        }

        private readonly ConcurrentDictionary<string, Entry> entries = new ConcurrentDictionary<string, Entry>();

        public static string ConfigDirectory => Path.Combine(AppContext.BaseDirectory, "Config");

        public static string GetFullPath(string path) => Path.GetFullPath(Path.Combine(ConfigDirectory, path));

        public ConfigHelper AddJsonFileConfig<T>(string key, string path, bool optional = false)
        {
            entries[key] = new Entry { Type = typeof(T), Path = GetFullPath(path), Optional = optional };
            return this;
        }

        public async Task<T> GetJsonFileConfigAsync<T>(string key)
        {
            if (!entries.TryGetValue(key, out var entry))
            {
                return default;
            }
            if (!entry.Loaded)
            {
                // Not resumed on the caller's context: the client's view models wait for this on
                // the UI thread (GetAwaiter().GetResult()).
                await Load(entry).ConfigureAwait(false);
            }
            return (T)entry.Value;
        }

        public async Task ReloadJsonFile(string key)
        {
            if (entries.TryGetValue(key, out var entry))
            {
                await Load(entry);
            }
        }

        /// <summary>
        /// Updates the stored setting and writes it to fileName; with no setting yet, the file
        /// gets the default content.
        /// </summary>
        public async Task SaveJsonFileConfigAsync<T>(string key, Action<T> update, string fileName, Func<JObject> createDefault)
        {
            var current = await GetJsonFileConfigAsync<T>(key);
            JObject json;
            if (current != null)
            {
                update(current);
                json = JObject.FromObject(current, JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }));
            }
            else
            {
                json = createDefault();
            }
            var path = GetFullPath(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            await File.WriteAllTextAsync(path, json.ToString());
            if (entries.TryGetValue(key, out var entry))
            {
                await Load(entry);
            }
        }

        private static async Task Load(Entry entry)
        {
            if (!File.Exists(entry.Path))
            {
                if (!entry.Optional)
                {
                    throw new FileNotFoundException("config file not found", entry.Path);
                }
                entry.Value = null;
            }
            else
            {
                entry.Value = JsonConvert.DeserializeObject(await File.ReadAllTextAsync(entry.Path).ConfigureAwait(false), entry.Type);
            }
            entry.Loaded = true;
        }
    }
}
