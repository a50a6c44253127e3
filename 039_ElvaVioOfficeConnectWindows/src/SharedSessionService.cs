/*
 * Extends the persisted credential store with a last-active timestamp kept in a second data store.
 * SetLastActive writes the current UTC time as the eight-byte result of DateTime.ToBinary, and
 * LastActive reads it back. When the store is empty or the number can't be turned into a date,
 * LastActive falls back to DateTime.MinValue. Clear wipes the base store and then the timestamp
 * store.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace ElvaVio.OfficeConnect.Windows
{
    public class SharedSessionService : PersistedCredentialStore, ISharedSessionService
    {
        private readonly IDataStore lastActiveStore;

        public SharedSessionService(IDataStore credentialStore, IDataStore lastActiveStore, IDataProtection dataProtection)
            : base(credentialStore, dataProtection)
        {
            this.lastActiveStore = Throw.IfNull(lastActiveStore, "lastActiveStore");
        }

        public DateTime LastActive
        {
            get
            {
                var serializedBytes = this.lastActiveStore.Restore();
                if (serializedBytes.IsNullOrEmpty())
                {
                    // A store with nothing saved yields DateTime.MinValue, which serves as the
                    // value for never active.
                    return DateTime.MinValue;
                }

                using (var memoryStream = new MemoryStream(serializedBytes))
                using (var reader = new BinaryReader(memoryStream))
                {
                    var lastActive = reader.ReadInt64();
                    try
                    {
                        // FromBinary restores the Kind that ToBinary wrote, so a value saved by
                        // SetLastActive comes back as UTC; an out-of-range number throws
                        // ArgumentException and yields DateTime.MinValue.
                        return DateTime.FromBinary(lastActive);
                    }
                    catch (ArgumentException)
                    {
                        return DateTime.MinValue;
                    }
                }
            }
        }

        public override void Clear()
        {
            base.Clear();
            // The timestamp store is cleared after base.Clear, so one Clear call removes the
            // last-active date as well.
            this.lastActiveStore.Clear();
        }

        public void SetLastActive()
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memoryStream))
                {
                    writer.Write(DateTime.UtcNow.ToBinary());
                }

                // ToArray runs after the writer is disposed, which flushes the eight bytes into
                // the stream; MemoryStream.ToArray still works on a closed stream.
                this.lastActiveStore.Store(memoryStream.ToArray());
            }
        }

        private sealed class CustomSerializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type typeToDeserialize = typeof(DateTime);

                if (typeName.Equals(typeToDeserialize.FullName, StringComparison.Ordinal))
                {
                    return typeToDeserialize;
                }

                throw new ArgumentException("Unexpected type", "typeName");
            }
        }
    }
}
