namespace Framework.Persistence.Contracts.Persistence
{
    /// <summary>
    /// The device store as a whole: what PersistentCollection reads and writes through, and Clear
    /// to forget everything.
    /// </summary>
    public interface IPersistenceService : IPersistentObjectStore
    {
        void Clear();
    }
}
