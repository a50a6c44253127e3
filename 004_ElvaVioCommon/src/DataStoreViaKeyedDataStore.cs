/*
 * Adapts a keyed store into a single-entry store by sending every Store, Restore and Clear call to
 * one fixed key, with Clear mapping to Remove.
 */
namespace ElvaVio.Common
{
    public class DataStoreViaKeyedDataStore : IDataStore
    {
        private readonly IKeyedDataStore keyedDataStore;
        private readonly string key;

        public DataStoreViaKeyedDataStore(IKeyedDataStore keyedDataStore, string key)
        {
            // Both arguments pass through the Throw helpers, and the values those helpers return
            // are the ones stored.
            this.keyedDataStore = Throw.IfNull(keyedDataStore, nameof(keyedDataStore));
            this.key = Throw.IfNullOrEmpty(key, nameof(key));
        }

        public void Store(byte[] data) => this.keyedDataStore.Store(this.key, data);

        public byte[] Restore() => this.keyedDataStore.Restore(this.key);

        public void Clear() => this.keyedDataStore.Remove(this.key);
    }
}
