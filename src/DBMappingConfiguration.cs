/*
 * Keeps the bus type and channel assigned to each database name, stored as DatabaseMapping entries
 * in a name-keyed dictionary. Serialization writes a count followed by indexed entries, and
 * deserialization rebuilds the dictionary keyed by each mapping's Name. Synchronize prunes entries
 * using the wildcard databases and channel counts reached through the owning component, so
 * SetComponent must be called first. Deserialization never sets that component. Rename moves an
 * entry to a new key so the key and Name stay equal.
 */
using System;
using System.Collections.Generic;
using Vector.CANalyzer.Serialization;
using System.Runtime.Serialization;
using Vector.CANalyzer.Database;

namespace Vector.CANalyzer.AssignDB
{
    [Serializable]
    [Versionable(1, 0, 0)]
    internal class DBMappingConfiguration : ISerializable
    {
        /// <summary>
        /// Stays null until SetComponent is called; Synchronize dereferences it without checking.
        /// </summary>
        private AssignDatabaseComponent mComponent;
        /// <summary>
        /// The indexer setter stores under whatever key it is given, so key and Name match only
        /// when callers pass the mapping's own name.
        /// </summary>
        private Dictionary<string, DatabaseMapping> mDBMapping;

        public DBMappingConfiguration()
        {
            mDBMapping = new Dictionary<string, DatabaseMapping>();
        }

        protected DBMappingConfiguration(SerializationInfo info, StreamingContext context)
        {
            mDBMapping = new Dictionary<string, DatabaseMapping>();

            // Reads entries back as Mapping_0 to Mapping_(Count-1), the same keys GetObjectData
            // writes. Null entries are skipped, and for duplicate names the last one wins.
            int count = (int)info.GetValue("Count", typeof(int));
            for (int i = 0; i < count; i++)
            {
                DatabaseMapping mapping = (DatabaseMapping)info.GetValue(("Mapping_" + i.ToString()), typeof(DatabaseMapping));
                if (mapping != null)
                {
                    mDBMapping[mapping.Name] = mapping;
                }
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Count", mDBMapping.Count);
            // The dictionary has no index, so a separate counter numbers the entries in
            // enumeration order.
            int i = 0;
            foreach (KeyValuePair<string, DatabaseMapping> de in mDBMapping)
            {
                info.AddValue("Mapping_" + i.ToString(), de.Value);
                i++;
            }
        }

        /// <summary>
        /// The getter returns null for an unknown name instead of throwing; the setter adds the
        /// entry or overwrites it. A null name still throws, as the dictionary rejects null keys.
        /// </summary>
        internal DatabaseMapping this[string name]
        {
            get
            {
                if (mDBMapping.ContainsKey(name))
                {
                    return mDBMapping[name];
                }
                return null;
            }
            set { this.mDBMapping[name] = value; }
        }

        internal void Synchronize()
        {
            // Only mappings copied into this new dictionary survive, so any name not among the
            // wildcard databases is dropped.
            Dictionary<string, DatabaseMapping> dictNew = new Dictionary<string, DatabaseMapping>();

            List<DatabaseInfo> dictWildcardDBs = mComponent.GetWildcardDatabases();
            foreach (DatabaseInfo db in dictWildcardDBs)
            {
                DatabaseMapping mapping = this[db.Name];
                if (mapping != null)
                {
                    int iChannels = mComponent.Application.AssignDBHost.GetConfiguredChannels(mapping.NetworkType);
                    // A mapping is kept when its bus has at least one configured channel, its type
                    // is not 255, and its channel fits. Example: with 2 CAN channels configured,
                    // channel 2 is kept and channel 3 is dropped.
                    if ((iChannels != 0) && ((int)mapping.NetworkType != 255) && ((iChannels >= mapping.Channel)))
                    {
                        dictNew[mapping.Name] = mapping;
                    }
                }
            }

            mDBMapping = dictNew;
        }

        internal void SetComponent(AssignDatabaseComponent component)
        {
            this.mComponent = component;
        }

        /// <summary>
        /// An old name without a mapping changes nothing. The key is removed and re-added so the
        /// dictionary key stays equal to the mapping's Name.
        /// </summary>
        internal void Rename(string oldName, string newName)
        {
            DatabaseMapping dbMapping = this[oldName];
            if (dbMapping == null) return;
            dbMapping.Name = newName;
            // If newName already held a mapping, that mapping is overwritten.
            mDBMapping.Remove(oldName);
            mDBMapping[newName] = dbMapping;
        }
    }
}
