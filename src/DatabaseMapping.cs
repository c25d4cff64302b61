/*
 * Pairs a database name with a bus type and a channel number. It is serialized under three fixed
 * keys, with the bus type stored as an int.
 */
using System;
using System.Runtime.Serialization;
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Helper class that holds the mapping between a csmDatabaseObject name and a bustype and channel number.
    /// </summary>
    [Serializable]
    [Versionable(1, 0, 0)]
    internal class DatabaseMapping : ISerializable
    {
        private BusType mBusType;
        private int mChannel;
        /// <summary>
        /// Exposed as Name; DBMappingConfiguration uses it as its dictionary key.
        /// </summary>
        private string mAliasName;

        internal BusType NetworkType
        {
            get { return this.mBusType; }
            set { this.mBusType = value; }
        }

        internal int Channel
        {
            get { return this.mChannel; }
            set { this.mChannel = value; }
        }

        internal string Name
        {
            get { return this.mAliasName; }
            set { this.mAliasName = value; }
        }

        public DatabaseMapping(string name, BusType bt, int channel)
        {
            this.mBusType = bt;
            this.mAliasName = name;
            this.mChannel = channel;
        }

        protected DatabaseMapping(SerializationInfo info, StreamingContext context)
        {
            // The bus type is read as the int written in GetObjectData and then cast; an int with
            // no matching enum member still casts without error.
            this.mBusType = (BusType)info.GetValue("BusType", typeof(int));
            this.mAliasName = (String)info.GetValue("AliasName", typeof(String));
            this.mChannel = (int)info.GetValue("Channel", typeof(int));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These key names must stay identical to those read in the serialization constructor,
            // or saved data will not load.
            info.AddValue("BusType", (int)mBusType);
            info.AddValue("AliasName", mAliasName);
            info.AddValue("Channel", mChannel);
        }
    }
}
