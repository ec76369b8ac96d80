namespace Framework.Persistence.Contracts.Persistence
{
    /// <summary>
    /// Objects kept on the device under their keys.
    /// </summary>
    public interface IPersistentObjectStore
    {
        void InsertObject<T>(string key, T value);

        /// <summary>
        /// Throws KeyNotFoundException when nothing is stored under the key.
        /// </summary>
        T GetObject<T>(string key);

        bool HasObject<T>(string key);

        void InvalidateObject<T>(string key);
    }
}
