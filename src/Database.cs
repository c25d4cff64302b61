using Vector.CANalyzer;
using Vector.CANalyzer.Database;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Wraps a database resource file. This resource is used by database items to define them as members
    /// of a linked set of database items.
    /// </summary>
    class Database : IDatabase
    {
        private DatabaseInfo            mDBInfo;
        private DBManagerType           mManagerType;
        AssignDatabaseComponent         mComponent;
        private List<IDatabaseItem>     mLinkedItems;

        public Database(DatabaseInfo dbInfo, DBManagerType manager, AssignDatabaseComponent component)
        {
            mLinkedItems = new List<IDatabaseItem>();
            mDBInfo = dbInfo;
            mManagerType = manager;
            mComponent = component;
        }

        #region IDatabase Members

        public string Name
        {
            get
            {
                return mDBInfo.Name;
            }
        }

        public string OriginalName
        {
            get
            {
                return mDBInfo.OriginalName;
            }
        }

        public string FileName
        {
            get 
            {
                return mDBInfo.FilePath;
            }
        }

        public BusType NetworkType
        {
            get 
            {
                return mDBInfo.BusType;
            }
        }

        public DBManagerType ManagerType
        {
            get 
            {
                return mManagerType;
            }
        }

        public ChannelMapping ChannelAssignment
        {
            get
            {
                return mDBInfo.ChannelAssignment;
            }
        }

        /// <summary>
        /// Returns false without changing anything if the alias is not valid.
        /// </summary>
        public bool Rename(string newName)
        {
            if (false == Utils.IsValidAliasName(newName)) { return false; }        

            // the Model contains the mapping configuration for AssignDatabase.
            // This information must be updated at first; a mapping it replaces is kept aside.
            DatabaseMapping replacedMapping = mComponent.Model.MappingConfiguration[newName];
            if (NetworkType == BusType.bus_wildcard)
            {
                mComponent.Model.MappingConfiguration.Rename(Name, newName);
            }

            // SetModified runs only if the manager accepted the new name.
            if (mComponent.Application.AssignDBHost.GetDBManager(ManagerType).RenameDatabase(Name, newName))
            {
                mComponent.SetModified();
                return true;
            }
            // A refused name gives the mappings back to their databases.
            if (NetworkType == BusType.bus_wildcard)
            {
                mComponent.Model.MappingConfiguration.Rename(newName, Name);
                if (replacedMapping != null) mComponent.Model.MappingConfiguration[newName] = replacedMapping;
            }
            return false;
        }


        /// <summary>
        /// The list is returned as is, so callers add to and remove from the shared set directly.
        /// </summary>
        public List<IDatabaseItem> LinkedDatabaseItems
        {
            get
            {
                return mLinkedItems;
            }
        }
        #endregion
    }
}
