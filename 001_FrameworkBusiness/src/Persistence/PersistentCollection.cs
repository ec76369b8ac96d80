using System.Collections;
using System.Collections.Generic;
using Framework.Persistence.Contracts.Persistence;
using Newtonsoft.Json;

namespace Framework.Persistence.Persistence
{
    /// <summary>
    /// A list stored under one key: every change is written through to the store, and enumeration
    /// runs over a snapshot, so items may be removed while looping.
    /// </summary>
    public class PersistentCollection<T> : ICollection<T>
    {
        private readonly IPersistenceService _persistenceService;
        private readonly string _key;

        public PersistentCollection(IPersistenceService persistenceService, string key)
        {
            _persistenceService = persistenceService;
            _key = key;
        }

        public int Count => Items().Count;

        public bool IsReadOnly => false;

        public void Add(T item)
        {
            var items = Items();
            items.Add(item);
            _persistenceService.InsertObject(_key, items);
        }

        public bool Remove(T item)
        {
            var items = Items();
            // The list is read afresh on every call, so an item handed out earlier is found by its stored form.
            var stored = JsonConvert.SerializeObject(item);
            var index = items.FindIndex(i => EqualityComparer<T>.Default.Equals(i, item) || JsonConvert.SerializeObject(i) == stored);
            if (index >= 0)
            {
                items.RemoveAt(index);
            }
            _persistenceService.InsertObject(_key, items);
            return index >= 0;
        }

        public void Clear()
        {
            _persistenceService.InvalidateObject<List<T>>(_key);
        }

        public bool Contains(T item) => Items().Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => Items().CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => Items().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private List<T> Items()
        {
            return _persistenceService.HasObject<List<T>>(_key) ? _persistenceService.GetObject<List<T>>(_key) : new List<T>();
        }
    }
}
