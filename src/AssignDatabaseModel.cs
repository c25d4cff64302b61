/*
 * Builds and keeps the tree of buses, channels and database entries that the assignment view
 * shows, and carries out rename, channel-mapping and loader requests made from that tree. The
 * constructor subscribes to four component events. Each handler rebuilds the tree through
 * UpdateData, raises OnDataChanged, then finds the previous selection again among the new objects
 * and raises OnSelectionChanged. A rebuild first adds one bus per supported network type. It then
 * creates one database object per name in two dictionaries, and finally wraps each database in a
 * bus-specific presenter for every channel it is assigned to. The mapping configuration is shared
 * state: rebuilds read it and add default entries for wildcard databases that have none.
 */
using System;
using System.Collections.Generic;
using Vector.CANalyzer;
using Vector.CANalyzer.Serialization;
using Vector.CANalyzer.BasicTypes;
using Vector.CANalyzer.Database;
using Vector.CANalyzer.DatabaseUtils;
using Vector.CANalyzer.NetworkBrowser;

namespace Vector.CANalyzer.AssignDB
{
    class AssignDatabaseModel
    {
        public delegate void EventHandler(Object sender, EventArgs e);
        public delegate void ItemChangedEventHandler(Object sender, PresentableItemEventArgs e);
        /// <summary>
        /// Raised after every rebuild and from InitFinished; listeners should re-read ChannelsRoot,
        /// because each rebuild adds new bus objects and new database presenters.
        /// </summary>
        public event EventHandler OnDataChanged;
        /// <summary>
        /// Raised by SetSelectedItem on every call, including when the item is null or unchanged.
        /// </summary>
        public event ItemChangedEventHandler OnSelectionChanged;

        IApplication     mApplication;
        AssignDatabaseComponent       mComponent;
        /// <summary>
        /// Holds an object from the current tree; after a rebuild it points to a discarded object
        /// until UpdateSelectedItem swaps in the matching new one.
        /// </summary>
        IPresentableObject mSelectedItem;

        // the root item
        RootChannelItem mChannels;
        /// <summary>
        /// Maps database names to a network type and channel; wildcard databases are placed by it,
        /// and ReadDatabasesFromApplication writes entries back for wildcard databases that had
        /// none.
        /// </summary>
        DBMappingConfiguration mDBMappings;

        /// <summary>
        /// Database objects keyed by name for every entry except MOST XML files; a later entry with
        /// the same name replaces the earlier one.
        /// </summary>
        Dictionary<string, IDatabase> mCOMdbDatabases = new Dictionary<string, IDatabase>();
        /// <summary>
        /// Database objects for MOST XML files only, created with the DBManager_MostFCat manager
        /// type, so their presenters link to objects kept apart from all other entries.
        /// </summary>
        Dictionary<string, IDatabase> mMOSTDatabases = new Dictionary<string, IDatabase>();

        public AssignDatabaseModel(AssignDatabaseComponent comp, DBMappingConfiguration mappingConfig)
        {
            mDBMappings = mappingConfig;

            mApplication = comp.Application;
            mComponent = comp;

            mChannels = new RootChannelItem(comp);

            if (OnDataChanged != null) OnDataChanged(this, new EventArgs());

            // These four subscriptions are the only triggers for a rebuild; InitFinished raises
            // OnDataChanged without one.
            mComponent.OnConfigurationOpened +=new AssignDatabaseComponent.EventHandler(mComponent_OnConfigurationOpened);
            mComponent.OnDatabaseChanged += new AssignDatabaseComponent.EventHandler(mComponent_OnDatabaseChanged);
            mComponent.OnConfiguredChannelsChanged += new AssignDatabaseComponent.EventHandler(mComponent_OnConfiguredChannelsChanged);
            mComponent.OnOptionsChanged += new AssignDatabaseComponent.EventHandler(mComponent_OnOptionsChanged);
        }

        /// <summary>
        /// A database change calls Synchronize on the mapping configuration before rebuilding, as
        /// an opened configuration does, whereas option and channel-count changes rebuild without
        /// it.
        /// </summary>
        void mComponent_OnDatabaseChanged(Object sender, System.EventArgs e)
        {
            mDBMappings.Synchronize();

            // Order matters: the tree is rebuilt before OnDataChanged, and the selection is
            // matched again last so the selection event refers to an object in the new tree.
            UpdateData();
            if (OnDataChanged != null) OnDataChanged(this, new EventArgs());
            UpdateSelectedItem();
        }

        void mComponent_OnOptionsChanged(Object sender, System.EventArgs e)
        {
            UpdateData();
            if (OnDataChanged != null) OnDataChanged(this, new EventArgs());
            UpdateSelectedItem();
        }

        void mComponent_OnConfigurationOpened(Object sender, System.EventArgs e)
        {
            mDBMappings.Synchronize();

            UpdateData();
            if (OnDataChanged != null) OnDataChanged(this, new EventArgs());
            UpdateSelectedItem();
        }

        void mComponent_OnConfiguredChannelsChanged(Object sender, System.EventArgs e)
        {
            UpdateData();
            if (OnDataChanged != null) OnDataChanged(this, new EventArgs());
            UpdateSelectedItem();
        }

        /// <summary>
        /// Empties the tree and both dictionaries, then refills them; buses must be read first
        /// because ReadDatabasesFromApplication returns early when there are none.
        /// </summary>
        void UpdateData()
        {
            mChannels.Clear();
            mMOSTDatabases.Clear();
            mCOMdbDatabases.Clear();

            ReadNetworkConfiguration();
            ReadDatabasesFromApplication();
        }
        /// <summary>
        /// Adds one Bus per network type the host reports as supported, in list order; each Bus
        /// creates its configured channels in its constructor, and the first bus becomes the
        /// fallback for wildcard databases placed below.
        /// </summary>
        void ReadNetworkConfiguration()
        {
            List<BusType> list = Utils.GetSupportedBusTypes(mComponent.Application.AssignDBHost);
            foreach (BusType type in list)
            {
                // create the bus item
                IBusItem bus = new Bus(type, mComponent);
                mChannels.Buses.Add(bus);
            }
        }

        /// <summary>
        /// Runs in three passes. Wildcard databases get a Database object and are placed through
        /// the mapping configuration. Each bus's databases then get a Database object, and each of
        /// those is finally wrapped in a presenter for every assigned channel. With no buses
        /// nothing is placed, since the fallbacks below index Buses[0].
        /// </summary>
        void ReadDatabasesFromApplication()
        {
            mMOSTDatabases.Clear();
            mCOMdbDatabases.Clear();
            if (mChannels.Buses.Count == 0) return;

            // Wildcard databases come from the component and are keyed by name in mCOMdbDatabases
            // with no manager type.
            List<DatabaseInfo> dbList = mComponent.GetWildcardDatabases();
            foreach (DatabaseInfo dbItem in dbList)
            {
                // create the database item
                mCOMdbDatabases[dbItem.Name] = new Database(dbItem, DBManagerType.None, mComponent);
            }

            // add the wildcard database as primary in front of all other databases
            foreach (DatabaseInfo dbItem in dbList)
            {
                // This lookup cannot miss, because the loop above added every name in dbList.
                IDatabase itemDB = mCOMdbDatabases[dbItem.Name];
                DatabaseMapping mapping = MappingConfiguration[dbItem.Name];
                // Without a stored mapping the database goes to channel 1 of the first bus, and
                // that placement is saved as a new mapping; if that bus allows no channels,
                // CreateChannels returns null and nothing is placed or saved.
                if (mapping == null)
                {
                    // there is no mapping configured 
                    // -> create a mapping ourselves: network type of the first BusItem > channel 1
                    IBusItem bus = mChannels.Buses[0];
                    IChannelItem chnl = bus.CreateChannels(1);
                    if (chnl != null)
                    {
                        IDatabaseItem dbPresenter = new DBCWildcardDB(itemDB, chnl, mComponent);
                        chnl.GetDatabases().Add(dbPresenter);

                        mapping = new DatabaseMapping(dbItem.Name, bus.NetworkType, chnl.ChannelNumber);
                        MappingConfiguration[dbItem.Name] = mapping;  
                        itemDB.LinkedDatabaseItems.Add(dbPresenter);
                    }
                }
                else
                {
                    // mapping available. create the bus item.
                    IBusItem bus = mChannels.GetBus(mapping.NetworkType);
                    // A mapping whose network type has no bus in the tree falls back to the first
                    // bus but keeps the mapped channel number; e.g. a mapping to channel 3 of an
                    // absent type lands on channel 3 of the first bus, or nowhere if that bus
                    // allows fewer than 3 channels.
                    if (bus == null)
                    {
                        bus = mChannels.Buses[0];
                    }
                    IChannelItem chnl = bus.CreateChannels(mapping.Channel);
                    if (chnl != null)
                    {
                        IDatabaseItem dbPresenter = new DBCWildcardDB(itemDB, chnl, mComponent);
                        chnl.GetDatabases().Add(dbPresenter);
                        itemDB.LinkedDatabaseItems.Add(dbPresenter);
                    }
                }
            }

            // retrieve all databases
            foreach (IBusItem bus in mChannels.Buses)
            {
                // retrieve all databases of the particular network type
                List<DatabaseInfo> list = mComponent.GetDatabases(bus.NetworkType);

                // add the items to our list of databases
                foreach (DatabaseInfo db in list)
                {
                    // MOST XML files are the only entries kept in mMOSTDatabases; the presenter
                    // choice below relies on this, taking MOST XML objects from that dictionary
                    // and all others from mCOMdbDatabases, so every lookup there finds a key added
                    // here.
                    if (db.BusType == BusType.bus_most && db.FileType == Vector.COMdbLib.DatabaseFileType.XML)
                    {
                        // create the database item
                        mMOSTDatabases[db.Name] = new Database(db, DBManagerType.DBManager_MostFCat, mComponent);
                    }
                    else
                    {
                        // create the database item
                        mCOMdbDatabases[db.Name] = new Database(db, DBManagerType.None, mComponent);
                    }
                }

                // 'Put' all databases in the correct channel
                foreach (DatabaseInfo db in list)
                {
                    // there might be databases configured for several channels
                    foreach (ushort channelNumber in db.ChannelAssignment.GetAllChannels())
                    {
                        // now create the new 'channel wrapper' and add the database to it
                        // channel type is defined by the database. Channel number by the mapping configuration
                        IDatabaseItem dbPresenter = null;
                        // Creates any missing channels up to this number; for a number of 0 or
                        // above the maximum this is null, and the database is not shown there.
                        IChannelItem chnl = bus.CreateChannels(channelNumber);
                        if (chnl == null) continue;

                        // The presenter type is chosen by the database's own bus type and file
                        // type, not by the bus being walked; combinations with no branch leave
                        // dbPresenter null, e.g. a FlexRay file that is neither XML, ARXML nor
                        // DBC, or an Ethernet file that is not XML, DBC or ARXML.
                        if (db.BusType == BusType.bus_flexray)
                        {
                            if (db.FileType == Vector.COMdbLib.DatabaseFileType.XML || db.FileType == Vector.COMdbLib.DatabaseFileType.ARXML)
                            {
                                // Each presenter is also added to the Database object's
                                // LinkedDatabaseItems, so one Database object collects one
                                // presenter per channel it appears on; e.g. a file assigned to
                                // channels 1 and 2 ends up with two presenters linked to the same
                                // object.
                                dbPresenter = new FlexRayFibexDatabase(mCOMdbDatabases[db.Name], chnl, mComponent);
                                mCOMdbDatabases[db.Name].LinkedDatabaseItems.Add(dbPresenter);
                            }
                            else if (db.FileType == Vector.COMdbLib.DatabaseFileType.DBC)
                            {
                                dbPresenter = new CANDatabase(mCOMdbDatabases[db.Name], chnl, mComponent);
                                mCOMdbDatabases[db.Name].LinkedDatabaseItems.Add(dbPresenter);
                            }
                        }
                        else if (db.BusType == BusType.bus_lin)
                        {
                            if (db.FileType == Vector.COMdbLib.DatabaseFileType.LDF)
                            {
                                dbPresenter = new LINDatabase(mCOMdbDatabases[db.Name], chnl, mComponent);
                                mCOMdbDatabases[db.Name].LinkedDatabaseItems.Add(dbPresenter);
                            }
                            else if (db.FileType == Vector.COMdbLib.DatabaseFileType.DBC)
                            {
                                dbPresenter = new CANDatabase(mCOMdbDatabases[db.Name], chnl, mComponent);
                                mCOMdbDatabases[db.Name].LinkedDatabaseItems.Add(dbPresenter);
                            }
                        }
                        else if (db.BusType == BusType.bus_most)
                        {
                            if (db.FileType == Vector.COMdbLib.DatabaseFileType.XML)
                            {
                                dbPresenter = new MostFCatDatabase(mMOSTDatabases[db.Name], chnl, mComponent);
                                mMOSTDatabases[db.Name].LinkedDatabaseItems.Add(dbPresenter);
                            }
                            else if (db.FileType == Vector.COMdbLib.DatabaseFileType.DBC)
                            {
                                dbPresenter = new CANDatabase(mCOMdbDatabases[db.Name], chnl, mComponent);
                                mCOMdbDatabases[db.Name].LinkedDatabaseItems.Add(dbPresenter);
                            }
                        }
                        else if (db.BusType == BusType.bus_can)
                        {
                            if (db.FileType == Vector.COMdbLib.DatabaseFileType.XML || db.FileType == Vector.COMdbLib.DatabaseFileType.ARXML)
                            {
                                dbPresenter = new CANAutosarDatabase(mCOMdbDatabases[db.Name], chnl, mComponent);
                                mCOMdbDatabases[db.Name].LinkedDatabaseItems.Add(dbPresenter);
                            }
                            else
                            {
                                // CAN files other than XML and ARXML, whatever their type, get a
                                // CANDatabase presenter.
                                dbPresenter = new CANDatabase(mCOMdbDatabases[db.Name], chnl, mComponent);
                                mCOMdbDatabases[db.Name].LinkedDatabaseItems.Add(dbPresenter);
                            }
                        }
                        else if (db.BusType == BusType.bus_ethernet)
                        {
                            if (db.FileType == Vector.COMdbLib.DatabaseFileType.XML || db.FileType == Vector.COMdbLib.DatabaseFileType.DBC || db.FileType == Vector.COMdbLib.DatabaseFileType.ARXML)
                            {
                                dbPresenter = new EthernetDatabase(mCOMdbDatabases[db.Name], chnl, mComponent);
                                mCOMdbDatabases[db.Name].LinkedDatabaseItems.Add(dbPresenter);
                            }
                        }
                        else if (db.BusType == BusType.bus_wlan)
                        {
                            // Car2x file types other than XML and DBC match no case and get no
                            // presenter.
                            switch (db.FileType)
                            {
                                case Vector.COMdbLib.DatabaseFileType.XML:
                                    dbPresenter = new Car2xDatabase(mCOMdbDatabases[db.Name], chnl, mComponent);
                                    mCOMdbDatabases[db.Name].LinkedDatabaseItems.Add(dbPresenter);
                                    break;

                                case Vector.COMdbLib.DatabaseFileType.DBC:
                                    dbPresenter = new CANDatabase(mCOMdbDatabases[db.Name], chnl, mComponent);
                                    mCOMdbDatabases[db.Name].LinkedDatabaseItems.Add(dbPresenter);
                                    break;
                            }
                        }
                        else
                        {
                            // Any bus type not handled above gets a CANDatabase presenter whatever
                            // its file type.
                            dbPresenter = new CANDatabase(mCOMdbDatabases[db.Name], chnl, mComponent);
                            mCOMdbDatabases[db.Name].LinkedDatabaseItems.Add(dbPresenter);
                        }

                        // Presenters are added to the channel only after the type is chosen; a
                        // null presenter leaves the channel unchanged.
                        if (dbPresenter != null)
                        {
                            // add the database after we typed it...
                            chnl.GetDatabases().Add(dbPresenter);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The rebuild replaces the tree objects, so the previous selection is matched to its
        /// counterpart in the new tree by value. If no match is found the selection becomes null,
        /// and SetSelectedItem is called in every case.
        /// </summary>
        void UpdateSelectedItem()
        {
            IPresentableObject newSelectedItem = null;

            if (SelectedItem != null)
            {
                // A database entry matches when file name, original name and channel number all
                // agree, and the first match wins; e.g. a file selected on channel 2 whose
                // assignment moved to channel 3 no longer matches, so the selection is cleared.
                if (mSelectedItem.ObjectType == PresentableObjectType.DatabaseItem)
                {
                    IDatabaseItem selDBItem = mSelectedItem as IDatabaseItem;

                    // lookup for the same name and channel
                    foreach (IDatabaseItem item in mChannels.GetDatabases())
                    {
                        if (item.Database.FileName == selDBItem.Database.FileName &&
                           item.Database.OriginalName == selDBItem.Database.OriginalName &&
                           item.Channel.ChannelNumber == selDBItem.Channel.ChannelNumber)
                        {
                            // ok..nothing has changed
                            newSelectedItem = item;
                            break;
                        }
                    }
                }
                else if (mSelectedItem.ObjectType == PresentableObjectType.BusItem)
                {
                    IBusItem selBusItem = mSelectedItem as IBusItem;
                    // A bus is matched by network type alone; GetBus can return null, as the null
                    // check in ReadDatabasesFromApplication shows, and then the selection is
                    // cleared.
                    IBusItem bus = mChannels.GetBus(selBusItem.NetworkType);
                    newSelectedItem = bus;
                }
                else if (mSelectedItem.ObjectType == PresentableObjectType.ChannelItem)
                {
                    // A channel is matched by its bus's network type and its channel number; the
                    // loop does not stop at a hit, so the last channel with that number wins.
                    IChannelItem channel = mSelectedItem as IChannelItem;
                    IBusItem bus = mChannels.GetBus(channel.Bus.NetworkType);
                    if (bus != null)
                    {
                        foreach (IChannelItem item in bus.GetChannels())
                        {
                            if (item.ChannelNumber == channel.ChannelNumber)
                            {
                                newSelectedItem = item;
                            }
                        }
                    }
                }
            }
            SetSelectedItem(newSelectedItem);
        }


        /// <summary>
        /// Get databases of a specific network type
        /// </summary>
        /// <param name="bt">The network type to get the databases for</param>
        /// <returns></returns>
        List<DatabaseInfo> GetDatabases(BusType bt)
        {
            // Concatenates databases of the given bus type from two managers, first the one with
            // no manager type, then the DBManager_MostFCat manager, without removing duplicates.
            List<DatabaseInfo> res = new List<DatabaseInfo>();
            IDatabaseManager source = mApplication.AssignDBHost.GetDBManager(DBManagerType.None);
            List<DatabaseInfo> dbs = source.GetDatabases();
            foreach (DatabaseInfo db in dbs)
            {
                if (db.BusType == bt)
                    res.Add(db);
            }
            // some network types (e.g. MostFCat) can only be configured within CustomDBManager
            source = mApplication.AssignDBHost.GetDBManager(DBManagerType.DBManager_MostFCat);
            dbs = source.GetDatabases();
            foreach (DatabaseInfo db in dbs)
            {
                if (db.BusType == bt)
                {
                    res.Add(db);
                }
            }
            return res;
        }

        /// <summary>
        /// Returns true without contacting any manager when the name is unchanged; otherwise the
        /// name must pass the alias check, and the rename goes to the manager matching the
        /// database's manager type. Only a successful rename marks the configuration modified.
        /// </summary>
        public bool RenameDatabase(IDatabaseItem db, string newName)
        {
            if (db.Database.Name == newName) return true; // nothing has changed

            // simple check if the alias name fits to the convention
            if (!Utils.IsValidAliasName(newName))
                return false;

            if (mApplication.AssignDBHost.GetDBManager(db.Database.ManagerType).RenameDatabase(db.Database.Name, newName))
            {
                mComponent.SetModified();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves one database instance between channels by editing the database's channel
        /// assignment: only the current channel number is removed and the new one added, so other
        /// assigned channels stay. E.g. an assignment of {1, 3} moved from channel 1 to 2 becomes
        /// {3, 2}. Equal channel numbers return true with no change and no notification.
        /// </summary>
        public bool MapDatabase2Channel(IDatabaseItem db, IChannelItem newChannel)
        {
            IChannelItem currentChannel = db.Channel;

            if (currentChannel.ChannelNumber == newChannel.ChannelNumber)
            {
                return true;
            }
            else
            {
                ChannelMapping mapping = db.Database.ChannelAssignment;

                // Channel numbers are narrowed to ushort, the type the channel assignment works
                // with.
                mapping.RemoveChannel((ushort)currentChannel.ChannelNumber);
                mapping.AddChannel((ushort)newChannel.ChannelNumber);

                bool ret = mComponent.DatabaseManager.SetChannelAssignment(db.Database.Name, mapping);

                // send changed notification
                mComponent.TriggerDBChangedNotification(db.Database.ManagerType);

                // The change notification above is sent whether or not the assignment was stored,
                // but only a stored assignment marks the configuration modified.
                if (ret) mComponent.SetModified();
                return ret;
            }

        }
        /// <summary>
        /// Remaps db to newChannel, then moves it in the database manager's list to the index
        /// currDb's name has there. E.g. with [A, B, C] and currDb B the moved database goes to
        /// index 1. If the name is not found the index ends at the list count. Returns false when
        /// either step fails, and a remap already stored is not undone.
        /// </summary>
        public bool MapAndMoveDatabase2Channel(IDatabaseItem currDb, IDatabaseItem db, IChannelItem newChannel)
        {
            string selectedDB = currDb.Database.Name;
            string movedDB = db.Database.Name;

            if (this.MapDatabase2Channel(db, newChannel))
            {
                int i = 0;
                foreach (DatabaseInfo di in mComponent.DatabaseManager.GetDatabases())
                {
                    if (selectedDB == di.Name)
                        break;
                    i++;
                }
                if (mComponent.DatabaseManager.MoveDatabase(movedDB, i))
                {
                    mComponent.SetModified();
                    return true;
                }
            }
            return false;
        }


        internal void InitFinished()
        {
            // Raises OnDataChanged without a rebuild, so listeners attached after construction can
            // draw the current tree.
            if (OnDataChanged != null) OnDataChanged(this, new EventArgs());
        }

        public IPresentableObject SelectedItem
        {
            get { return mSelectedItem; }
            // Only SetSelectedItem writes this, so every change of selection raises
            // OnSelectionChanged.
            private set { mSelectedItem = value; }
        }


        public void SetSelectedItem(IPresentableObject item)
        {
            SelectedItem = item;
            if (OnSelectionChanged != null) OnSelectionChanged(this, new PresentableItemEventArgs(item));
        }


        public IRootChannelItem ChannelsRoot
        {
            get { return mChannels; }
        }

        public DBMappingConfiguration MappingConfiguration
        {
            // The same configuration object the rebuild writes new wildcard mappings into.
            get { return mDBMappings; }
        }


        /// <summary>
        /// Returns a loader for a file dropped on a bus, chosen first by bus type and then by file
        /// type. It returns null when the type has no bus in the tree, when the bus type has no
        /// case below, or when the file type has no branch, e.g. an LDF file on CAN.
        /// </summary>
        public IDBLoader CreateDatabaseLoader(string filePath, BusType busType)
        {
            if (mChannels.BusTypeAvailable(busType) == false)
            {
                // the bus type of the file does not match any network type supported in the config
                return null;
            }

            IDBLoader dbLdr = null;
            switch (busType)
            {
                // These bus types take a DBC loader regardless of the file's type.
                case BusType.BusType_J1939:         // J1939
                case BusType.BusType_KLine:         // KLine
                case BusType.BusType_N2K:         // N2K
                case BusType.bus_j1708:         //J1708
                case BusType.bus_afdx:         // AFDX
                case BusType.bus_a429:         // A429
                    dbLdr = new DBCDatabaseLoader(mComponent);
                    break;

                case BusType.bus_can:           // CAN
                    if (Utils.GetDatabaseFileType(filePath) == Vector.COMdbLib.DatabaseFileType.DBC)
                    {
                        dbLdr = new DBCDatabaseLoader(mComponent);
                    }
                    else if (Utils.GetDatabaseFileType(filePath) == Vector.COMdbLib.DatabaseFileType.XML ||
                             Utils.GetDatabaseFileType(filePath) == Vector.COMdbLib.DatabaseFileType.ARXML)
                    {
                        dbLdr = new AutosarDatabaseLoader(mComponent);
                    }
                    break;
                case BusType.bus_flexray:           // FlexRay
                    if (Utils.GetDatabaseFileType(filePath) == Vector.COMdbLib.DatabaseFileType.DBC)
                    {
                        dbLdr = new DBCDatabaseLoader(mComponent);
                    }
                    else if (Utils.GetDatabaseFileType(filePath) == Vector.COMdbLib.DatabaseFileType.XML ||
                             Utils.GetDatabaseFileType(filePath) == Vector.COMdbLib.DatabaseFileType.ARXML)
                    {
                        // for these file types we need more information: check if it is a FIBEX or an AUTOSAR file
                        FileScanner scanner = new FileScanner(filePath);
                        if (XMLFileType.XMLFT_FIBEX3 == scanner.GetXMLFileType())
                        {
                            dbLdr = new FibexDatabaseLoader(mComponent, BusType.bus_flexray);
                        }
                        else
                        {
                            dbLdr = new AutosarDatabaseLoader(mComponent);
                        }
                    }
                    break;
                case BusType.bus_lin:           //LIN
                    // On LIN and MOST every non-DBC file gets the bus-specific loader, with no
                    // further file-type check.
                    if (Vector.COMdbLib.DatabaseFileType.DBC == Utils.GetDatabaseFileType(filePath))
                    {
                        dbLdr = new DBCDatabaseLoader(mComponent);
                    }
                    else
                    {
                        dbLdr = new LINDatabaseLoader(mComponent);
                    }
                    break;
                case BusType.bus_most:          //MOST
                    if (Vector.COMdbLib.DatabaseFileType.DBC == Utils.GetDatabaseFileType(filePath))
                    {
                        dbLdr = new DBCDatabaseLoader(mComponent);
                    }
                    else
                    {
                        dbLdr = new MOSTDatabaseLoader(mComponent);
                    }
                    break;
                case BusType.bus_ethernet:          //Ethernet
                    if (Utils.GetDatabaseFileType(filePath) == Vector.COMdbLib.DatabaseFileType.DBC)
                    {
                        dbLdr = new DBCDatabaseLoader(mComponent);
                    }
                    else if (Vector.COMdbLib.DatabaseFileType.XML == Utils.GetDatabaseFileType(filePath) ||
                             Vector.COMdbLib.DatabaseFileType.ARXML == Utils.GetDatabaseFileType(filePath))
                    {
                        dbLdr = new FibexDatabaseLoader(mComponent, BusType.bus_ethernet);
                    }
                    break;
                case BusType.bus_wlan:          //Car2x
                    // Car2x accepts DBC and XML only; other file types leave the loader null.
                    switch (Utils.GetDatabaseFileType(filePath))
                    {
                        case Vector.COMdbLib.DatabaseFileType.DBC:
                            dbLdr = new DBCDatabaseLoader(mComponent);
                            break;
                        case Vector.COMdbLib.DatabaseFileType.XML:
                            dbLdr = new Car2xDatabaseLoader(mComponent);
                            break;

                    }
                    break;
            }
            return dbLdr;
        }

        /// <summary>
        /// Picks a loader from the file alone when no bus is given: DBC and LDF by type, and XML
        /// and ARXML by scanning content. FIBEX3 and AUTOSAR scan results both give an AUTOSAR
        /// loader and any other XML a MOST loader; other file types return null.
        /// </summary>
        public IDBLoader CreateDatabaseLoader(string filePath)
        {

            if (Utils.GetDatabaseFileType(filePath) == Vector.COMdbLib.DatabaseFileType.DBC)
            {
                return new DBCDatabaseLoader(mComponent);
            }
            else if (Utils.GetDatabaseFileType(filePath) == Vector.COMdbLib.DatabaseFileType.LDF)
            {
                return new LINDatabaseLoader(mComponent);
            }
            else if (Utils.GetDatabaseFileType(filePath) == Vector.COMdbLib.DatabaseFileType.XML ||
                     Vector.COMdbLib.DatabaseFileType.ARXML == Utils.GetDatabaseFileType(filePath))
            {
                // for these file types we need more information: check the content of the file
                FileScanner scanner = new FileScanner(filePath);
                if (XMLFileType.XMLFT_FIBEX3 == scanner.GetXMLFileType())
                {
                    return new AutosarDatabaseLoader(mComponent);
                }
                else if (XMLFileType.XMLFT_AUTOSAR == scanner.GetXMLFileType())
                {
                    return new AutosarDatabaseLoader(mComponent);
                }
                else
                {
                    return new MOSTDatabaseLoader(mComponent);
                }
            }
            return null;
        }

    }
}
