/*
 * Keeps every value as a JSON string inside a single JSON dictionary file, rereading the whole
 * file on each call and rewriting it on each change. Changes go through Update, which loads,
 * applies and saves under one lock, so two changes through this instance can't interleave. The
 * type parameter matters only to GetObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Framework.Persistence.Contracts.Persistence;
using Newtonsoft.Json;

namespace Framework.Persistence.Persistence
{
    /// <summary>
    /// Keeps each object as JSON under its key in one file in the app's data folder, so that what
    /// was stored is there again after the app restarts.
    /// </summary>
    public class PersistenceService : IPersistenceService
    {
        private readonly object _lock = new object();
        private readonly string _path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "BrabeBex", "persistence.json");

        public void InsertObject<T>(string key, T value)
        {
            // The value is first serialized on its own, then stored as a string inside the
            // dictionary's JSON.
            Update(objects => objects[key] = JsonConvert.SerializeObject(value));
        }

        public T GetObject<T>(string key)
        {
            if (!Load().TryGetValue(key, out var json))
            {
                // A missing key throws instead of returning a default, so use HasObject first when
                // the key may be absent.
                throw new KeyNotFoundException(key);
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        public bool HasObject<T>(string key)
        {
            return Load().ContainsKey(key);
        }

        public void InvalidateObject<T>(string key)
        {
            Update(objects => objects.Remove(key));
        }

        public void Clear()
        {
            Update(objects => objects.Clear());
        }

        private Dictionary<string, string> Load()
        {
            lock (_lock)
            {
                // No file, or a file holding JSON null, reads as empty, and each call returns a
                // new dictionary.
                return File.Exists(_path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(_path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            }
        }

        private void Update(Action<Dictionary<string, string>> change)
        {
            lock (_lock)
            {
                var objects = Load();
                change(objects);
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonConvert.SerializeObject(objects));
            }
        }
    }
}
