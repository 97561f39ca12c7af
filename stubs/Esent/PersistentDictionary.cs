// Stand-in for ESENT's Microsoft.Isam.Esent.Collections.Generic.PersistentDictionary (esent.dll is Windows only
// and no registry serves the library): a dictionary whose entries are kept in one file in its directory, written
// through on every change, so that they survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Microsoft.Isam.Esent.Collections.Generic
{
    public sealed class PersistentDictionary<TKey, TValue> : IDisposable
    {
        private readonly Dictionary<TKey, TValue> _entries = new Dictionary<TKey, TValue>();
        private readonly string _file;

        public PersistentDictionary(string directory)
        {
            Directory.CreateDirectory(directory);
            _file = Path.Combine(directory, "entries.bin");
            if (File.Exists(_file))
            {
                using (var stream = File.OpenRead(_file))
                {
                    _entries = (Dictionary<TKey, TValue>)new BinaryFormatter().Deserialize(stream);
                }
            }
        }

        public int Count
        {
            get { lock (_entries) { return _entries.Count; } }
        }

        /// <summary>
        /// A copy, so that the caller may remove entries while it enumerates them.
        /// </summary>
        public ICollection<TValue> Values
        {
            get { lock (_entries) { return new List<TValue>(_entries.Values); } }
        }

        public TValue this[TKey key]
        {
            get { lock (_entries) { return _entries[key]; } }
            set { lock (_entries) { _entries[key] = value; Flush(); } }
        }

        public bool ContainsKey(TKey key)
        {
            lock (_entries) { return _entries.ContainsKey(key); }
        }

        public bool Remove(TKey key)
        {
            lock (_entries)
            {
                var removed = _entries.Remove(key);
                Flush();
                return removed;
            }
        }

        public void Flush()
        {
            lock (_entries)
            {
                var temp = _file + ".tmp";
                using (var stream = File.Create(temp))
                {
                    new BinaryFormatter().Serialize(stream, _entries);
                }
                File.Delete(_file);
                File.Move(temp, _file);
            }
        }

        public void Dispose()
        {
            Flush();
        }
    }
}
