// Stand-in of the host's database manager: an ordered in-memory list of the open databases,
// with the calls the panel makes. Renaming, moving and replacing a database are announced by
// the host itself (DatabaseChanged); the rest when the panel asks. Not the host itself.
using System;
using System.Collections.Generic;
using System.IO;
using Vector.CANalyzer.BasicTypes;
using Vector.COMdbLib;

namespace Vector.CANalyzer.Database
{
    public enum DBManagerType
    {
        None,
        DBManager_MostFCat,
        DBManagerType_WldCan,
    }

    [Serializable]
    public class DatabaseInfo
    {
        public string Name { get; set; }
        public string OriginalName { get; set; }
        public string FilePath { get; set; }
        public DatabaseFileType FileType { get; set; }
        public BusType BusType { get; set; }
        public ChannelMapping ChannelAssignment { get; set; }
    }

    /// <summary>
    /// A set of channel numbers, counted from 1; in the bit mask channel n is bit n-1.
    /// </summary>
    [Serializable]
    public class ChannelMapping
    {
        private ulong mBitMask;

        public void AddChannel(ushort channel)
        {
            mBitMask |= 1UL << (channel - 1);
        }

        public void RemoveChannel(ushort channel)
        {
            mBitMask &= ~(1UL << (channel - 1));
        }

        public bool MatchesChannelNumber(ushort channel)
        {
            return channel > 0 && (mBitMask & (1UL << (channel - 1))) != 0;
        }

        public bool IsSingleChannel()
        {
            return mBitMask != 0 && (mBitMask & (mBitMask - 1)) == 0;
        }

        public IEnumerable<ushort> GetAllChannels()
        {
            List<ushort> channels = new List<ushort>();
            for (int bit = 0; bit < 64; bit++)
            {
                if ((mBitMask & (1UL << bit)) != 0)
                {
                    channels.Add((ushort)(bit + 1));
                }
            }
            return channels;
        }

        public ulong GetBitMask()
        {
            return mBitMask;
        }

        public void SetBitMask(ulong bitMask)
        {
            mBitMask = bitMask;
        }
    }

    public interface IDatabaseManager
    {
        List<DatabaseInfo> GetDatabases();
        OpenDatabaseResult OpenDatabase(DatabaseInfo dbInfo, bool loadAsLIN);
        bool CloseDatabase(string name);
        bool SetChannelAssignment(string name, ChannelMapping mapping);
        bool RenameDatabase(string oldName, string newName);
        bool MoveDatabase(string name, int index);
        bool ReplaceDatabase(string oldName, DatabaseInfo newDbInfo);
        void ReOpenDatabases();
        BusType GetDatabaseProtocol(string name);
        void TriggerDBChangeNotification();
    }

    public class DatabaseManager : IDatabaseManager
    {
        private List<DatabaseInfo> mDatabases = new List<DatabaseInfo>();
        private ApplicationDatabase mApplicationDatabase;

        public DatabaseManager(ApplicationDatabase applicationDatabase)
        {
            mApplicationDatabase = applicationDatabase;
        }

        /// <summary>
        /// The stored objects themselves, in their order.
        /// </summary>
        public List<DatabaseInfo> GetDatabases()
        {
            return new List<DatabaseInfo>(mDatabases);
        }

        /// <summary>
        /// Replaces the whole list, as the host does when a configuration is opened.
        /// </summary>
        public void SetDatabases(List<DatabaseInfo> databases)
        {
            mDatabases = databases;
        }

        /// <summary>
        /// Fails for a missing file; an empty name becomes the network name, else the file name
        /// without its extension, made unique with a number.
        /// </summary>
        public OpenDatabaseResult OpenDatabase(DatabaseInfo dbInfo, bool loadAsLIN)
        {
            if (!File.Exists(dbInfo.FilePath))
            {
                return OpenDatabaseResult.ODR_FILE_NOT_FOUND;
            }
            if (string.IsNullOrEmpty(dbInfo.Name))
            {
                dbInfo.Name = UniqueName(string.IsNullOrEmpty(dbInfo.OriginalName) ? Path.GetFileNameWithoutExtension(dbInfo.FilePath) : dbInfo.OriginalName);
            }
            if (dbInfo.ChannelAssignment == null)
            {
                dbInfo.ChannelAssignment = new ChannelMapping();
            }
            mDatabases.Add(dbInfo);
            return OpenDatabaseResult.ODR_OK;
        }

        public bool CloseDatabase(string name)
        {
            return mDatabases.Remove(Find(name));
        }

        public bool SetChannelAssignment(string name, ChannelMapping mapping)
        {
            DatabaseInfo dbInfo = Find(name);
            if (dbInfo == null)
            {
                return false;
            }
            dbInfo.ChannelAssignment = mapping;
            return true;
        }

        /// <summary>
        /// Refuses a name that another database has; the host announces the change.
        /// </summary>
        public bool RenameDatabase(string oldName, string newName)
        {
            DatabaseInfo dbInfo = Find(oldName);
            if (dbInfo == null || Find(newName) != null)
            {
                return false;
            }
            dbInfo.Name = newName;
            mApplicationDatabase.RaiseDatabaseChanged();
            return true;
        }

        /// <summary>
        /// Moves the database to the given index of the list; the host announces the change.
        /// </summary>
        public bool MoveDatabase(string name, int index)
        {
            DatabaseInfo dbInfo = Find(name);
            if (dbInfo == null)
            {
                return false;
            }
            mDatabases.Remove(dbInfo);
            mDatabases.Insert(Math.Min(Math.Max(index, 0), mDatabases.Count), dbInfo);
            mApplicationDatabase.RaiseDatabaseChanged();
            return true;
        }

        /// <summary>
        /// The new database takes the old one's place in the list; the host announces the change.
        /// </summary>
        public bool ReplaceDatabase(string oldName, DatabaseInfo newDbInfo)
        {
            DatabaseInfo oldDbInfo = Find(oldName);
            if (oldDbInfo == null || !File.Exists(newDbInfo.FilePath))
            {
                return false;
            }
            if (!mDatabases.Contains(newDbInfo) && OpenDatabase(newDbInfo, false) != OpenDatabaseResult.ODR_OK)
            {
                return false;
            }
            mDatabases.Remove(newDbInfo);
            mDatabases[mDatabases.IndexOf(oldDbInfo)] = newDbInfo;
            mApplicationDatabase.RaiseDatabaseChanged();
            return true;
        }

        /// <summary>
        /// Reads each file again: a database whose file is gone is dropped.
        /// </summary>
        public void ReOpenDatabases()
        {
            mDatabases.RemoveAll(db => !File.Exists(db.FilePath));
        }

        /// <summary>
        /// The bus that the database's file names.
        /// </summary>
        public BusType GetDatabaseProtocol(string name)
        {
            DatabaseInfo dbInfo = Find(name);
            return dbInfo == null ? BusType.bus_wildcard : DatabaseFile.GetProtocol(dbInfo.FilePath, dbInfo.OriginalName);
        }

        public void TriggerDBChangeNotification()
        {
            mApplicationDatabase.RaiseDatabaseChanged();
        }

        private DatabaseInfo Find(string name)
        {
            return mDatabases.Find(db => db.Name == name);
        }

        private string UniqueName(string baseName)
        {
            string name = baseName;
            for (int i = 2; Find(name) != null; i++)
            {
                name = baseName + i;
            }
            return name;
        }
    }
}
