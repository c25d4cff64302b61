/*
 * Relays host notifications and measurement phase calls to its own subscribers, and exposes the
 * host's database managers and per-bus channel helpers. The constructor subscribes to
 * configuration-opened and options-changed events, builds the model, caches the host and two
 * database managers, and only then calls InitFinished on the model. The database-changed
 * subscription is made in the configuration-opened handler, not in the constructor.
 * MeasurementInit and MeasurementEnd set and clear MeasurementRunning around their events. Dispose
 * detaches the three host handlers and disposes the window control if it was ever created.
 */
using System;
using System.Collections.Generic;
using Vector.COMdbLib;
using Vector.CANalyzer;
using Vector.CANalyzer.Database;
using Vector.CANalyzer.DatabaseUtils;

namespace Vector.CANalyzer.AssignDB
{
    internal class AssignDatabaseComponent : IDisposable
    {
        /// <summary>
        /// Same shape as System.EventHandler, but a nested type, so subscribers to these events
        /// must use AssignDatabaseComponent.EventHandler.
        /// </summary>
        public delegate void EventHandler(object sender, EventArgs e);
        public event EventHandler OnMeasurementInit;
        public event EventHandler OnMeasurementStart;
        public event EventHandler OnMeasurementStop;
        public event EventHandler OnMeasurementEnd;
        public event EventHandler OnConfiguredChannelsChanged;
        public event EventHandler OnDatabaseChanged;
        public event EventHandler OnConfigurationOpened;
        public event EventHandler OnOptionsChanged;

        private AssignDatabaseProvider mProvider;
        private bool mDisposed;
        private MainControl mWindowControl;
        private AssignDatabaseModel mDBModel;

        private IAssignDBHost mHost;
        /// <summary>
        /// Set once in the constructor from DBManagerType.None; UpdateDatabaseContainer and
        /// TriggerDBChangedNotification treat None as this manager.
        /// </summary>
        private IDatabaseManager mDBManager;
        /// <summary>
        /// Set once in the constructor from DBManagerType.DBManager_MostFCat; it is the only
        /// manager whose databases are reopened in UpdateDatabaseContainer.
        /// </summary>
        private IDatabaseManager mDBManagerMostFCat;

        //Flag which controls measurement availability
        private bool mMeasurementRunning;

        /// <summary>
        /// Created lazily on first read and given this component; Dispose disposes it only if it
        /// was created.
        /// </summary>
        internal MainControl Control
        {
            get
            {
                if (mWindowControl == null)
                {
                    mWindowControl = new MainControl(this);
                }
                return mWindowControl;
            }
        }

        public IApplication Application
        {
            get { return mProvider.Application; }
        }

        public AssignDatabaseModel Model
        {
            get { return mDBModel; }
            private set { mDBModel = value; }
        }

        public IAssignDBHost Host
        {
            get { return mHost; }
            private set { mHost = value; }
        }

        public IDatabaseManager DatabaseManager
        {
            get { return mDBManager; }
            private set { mDBManager = value; }
        }

        public IDatabaseManager DatabaseManagerMostFCat
        {
            get { return mDBManagerMostFCat; }
            private set { mDBManagerMostFCat = value; }
        }

        public bool MeasurementRunning
        {
            get { return this.mMeasurementRunning; }
            private set { this.mMeasurementRunning = value; }
        }

        /// <summary>
        /// Model is constructed before Host and the managers are assigned, and InitFinished runs
        /// last, after both managers are set.
        /// </summary>
        public AssignDatabaseComponent(AssignDatabaseProvider provider)
        {
            mProvider = provider;
            Application.Configuration.ConfigurationOpened += Configuration_ConfigurationOpened;                        
            Application.Options.OptionsChanged += Options_OptionsChanged;

            this.Model = new AssignDatabaseModel(this, provider.MappingConfiguration);

            this.Host = provider.Application.AssignDBHost;
            this.DatabaseManager = provider.Application.AssignDBHost.GetDBManager(DBManagerType.None);
            this.DatabaseManagerMostFCat = provider.Application.AssignDBHost.GetDBManager(DBManagerType.DBManager_MostFCat);

            this.mDBModel.InitFinished();
        }

        /// <summary>
        /// Returns the lowest channel, counting from 1, that has no network assigned for the bus
        /// type, or 0 when every configured channel has one. Example: with 3 configured channels,
        /// where channel 1 has a network and channel 2 has none, the result is 2. Unlike
        /// GetConfiguredChannels, this does not check IsBusTypeAvailable first.
        /// </summary>
        public int GetNextAvailableChannel(BusType bt)
        {            
            int ports = Application.AssignDBHost.GetConfiguredChannels(bt);          
            // The using block disposes the DBLibManager on every path, including the early return
            // from inside the loop.
            using (DBLibManager dbMngr = new DBLibManager(Application.Database))
            {                
                // Comparing the uint i with the int ports is done in long, so a count of 0 or less
                // skips the loop and the method returns 0.
                for (uint i = 1; i <= ports; ++i)
                {  
                    List<IDBNetwork> nw = new List<IDBNetwork>(dbMngr.GetAllNetworks(new ApplicationChannel(i, bt)));

                    if (nw.Count == 0)
                    {
                        return (int) i;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Takes no arguments, so it raises OnDatabaseChanged with this component as sender and new
        /// empty EventArgs.
        /// </summary>
        private void Database_DatabaseChanged()
        {
            if (OnDatabaseChanged != null)
            {
                OnDatabaseChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Passes on the host's original sender and arguments, unlike the measurement events, which
        /// use this component as sender.
        /// </summary>
        private void Options_OptionsChanged(Object sender, EventArgs e)
        {
            if (OnOptionsChanged != null)
            {
                OnOptionsChanged(sender, e);
            }
        }

        private void Configuration_ConfigurationOpened(Object sender, EventArgs e)
        {
            if (OnConfigurationOpened != null)
            {
                OnConfigurationOpened(sender, e);
            }

            // Removing before adding means repeated configuration openings leave one subscription
            // from this component, not several.
            Application.Database.DatabaseChanged -= Database_DatabaseChanged;
            Application.Database.DatabaseChanged += Database_DatabaseChanged;
        }

        public void MeasurementInit()
        {
            // The flag is set before subscribers run, so OnMeasurementInit handlers already see
            // MeasurementRunning as true.
            this.MeasurementRunning = true;
            if (OnMeasurementInit != null)
            {
                OnMeasurementInit(this, new EventArgs());
            }
        }

        /// <summary>
        /// MeasurementStart and MeasurementStop only raise their events and leave
        /// MeasurementRunning unchanged.
        /// </summary>
        public void MeasurementStart()
        {
            if (OnMeasurementStart != null)
            {
                OnMeasurementStart(this, new EventArgs());
            }
        }

        public void MeasurementStop()
        {
            if (OnMeasurementStop != null)
            {
                OnMeasurementStop(this, new EventArgs());
            }
        }

        public void MeasurementEnd()
        {
            // Cleared before the event is raised, so OnMeasurementEnd handlers see
            // MeasurementRunning as false.
            this.MeasurementRunning = false;
            if (OnMeasurementEnd != null)
            {
                OnMeasurementEnd(this, new EventArgs());
            }
        }

        public void SetModified()
        {
            Application.Configuration.SetModified();
        }

        /// <summary>
        /// Reports 0 for a bus type the host does not make available, rather than asking the host
        /// for its channel count.
        /// </summary>
        public int GetConfiguredChannels(BusType bt)
        {
            if (!Application.AssignDBHost.IsBusTypeAvailable(bt))
            {
                return 0;
            }

            return Application.AssignDBHost.GetConfiguredChannels(bt);
        }

        /// <summary>
        /// Returns false when the bus type is unavailable or already at its maximum. Otherwise it
        /// raises the host's count by one. Example: with max 4 and 3 configured, the count becomes
        /// 4 and it returns true; the next call sees 4 == 4 and returns false.
        /// </summary>
        private bool IncrementChannels(BusType bt)
        {
            if (Application.AssignDBHost.IsBusTypeAvailable(bt))
            {
                int max = Application.AssignDBHost.GetMaxChannels(bt);
                int channels = Application.AssignDBHost.GetConfiguredChannels(bt);
                if (channels == max)
                {
                    return false;
                }
                Application.AssignDBHost.SetConfiguredChannels(bt, channels + 1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// On success it marks the configuration modified, re-reads channels from the host, and
        /// then raises OnConfiguredChannelsChanged, so handlers see the new count. On failure
        /// channels is left untouched and no event fires.
        /// </summary>
        public bool IncrementConfiguredChannels(BusType bt, ref int channels)
        {
            if (IncrementChannels(bt))
            {
                SetModified();
                channels = Application.AssignDBHost.GetConfiguredChannels(bt);
                if (OnConfiguredChannelsChanged != null)
                {
                    OnConfiguredChannelsChanged(this, new EventArgs());
                }
                return true;
            }
            return false;
        }

        public bool IncrementConfiguredChannels(BusType bt)
        {
            if (IncrementChannels(bt))
            {
                SetModified();                
                if (OnConfiguredChannelsChanged != null)
                {
                    OnConfiguredChannelsChanged(this, new EventArgs());
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the default manager first, then the MostFCat manager; only the latter reopens its
        /// databases before notifying.
        /// </summary>
        public void UpdateDatabaseContainer()
        {
            UpdateDatabaseContainer(DBManagerType.None);
            UpdateDatabaseContainer(DBManagerType.DBManager_MostFCat);
        }

        /// <summary>
        /// Notifies the MostFCat manager before the default manager, the reverse of the order in
        /// UpdateDatabaseContainer().
        /// </summary>
        public void TriggerDBChangedNotification()
        {
            DatabaseManagerMostFCat.TriggerDBChangeNotification();
            DatabaseManager.TriggerDBChangeNotification();
        }

        /// <summary>
        /// Any type other than None or DBManager_MostFCat does nothing.
        /// </summary>
        public void TriggerDBChangedNotification(DBManagerType type)
        {
            if (type == DBManagerType.None)
            {
                DatabaseManager.TriggerDBChangeNotification();
            }
            else if (type == DBManagerType.DBManager_MostFCat)
            {
                DatabaseManagerMostFCat.TriggerDBChangeNotification();
            }
        }

        public void UpdateDatabaseContainer(DBManagerType type)
        {
            if (type == DBManagerType.None)
            {
                DatabaseManager.TriggerDBChangeNotification();
            }
            else if (type == DBManagerType.DBManager_MostFCat)
            {
                DatabaseManagerMostFCat.ReOpenDatabases();
                DatabaseManagerMostFCat.TriggerDBChangeNotification();
            }
        }

        /// <summary>
        /// Fetches both managers from the host on each call instead of using the cached fields, and
        /// lists default-manager entries before MostFCat ones. Only exact bus type matches are
        /// kept, so wildcard databases appear only when bt is bus_wildcard.
        /// </summary>
        internal List<DatabaseInfo> GetDatabases(BusType bt)
        {
            List<DatabaseInfo> dbInfos = new List<DatabaseInfo>();
            foreach (DatabaseInfo dbInfo in Application.AssignDBHost.GetDBManager(DBManagerType.None).GetDatabases())
            {
                if (dbInfo.BusType == bt)
                {
                    dbInfos.Add(dbInfo);
                }
            }
            foreach (DatabaseInfo dbInfo in Application.AssignDBHost.GetDBManager(DBManagerType.DBManager_MostFCat).GetDatabases())
            {
                if (dbInfo.BusType == bt)
                {
                    dbInfos.Add(dbInfo);
                }
            }
            return dbInfos;
        }

        /// <summary>
        /// Databases with BusType.bus_wildcard, taken only from the default manager.
        /// </summary>
        internal List<DatabaseInfo> GetWildcardDatabases()
        {
            List<DatabaseInfo> infos = new List<DatabaseInfo>();
            foreach (DatabaseInfo dbInfo in Application.AssignDBHost.GetDBManager(DBManagerType.None).GetDatabases())
            {
                if (dbInfo.BusType == BusType.bus_wildcard)
                {
                    infos.Add(dbInfo);
                }
            }

            return infos;
        }
        
        /// <summary>
        /// Returns every database from both managers without filtering, default manager first.
        /// </summary>
        internal List<DatabaseInfo> GetDatabases()
        {
            List<DatabaseInfo> dbs = new List<DatabaseInfo>();
            dbs.AddRange(Application.AssignDBHost.GetDBManager(DBManagerType.None).GetDatabases());
            dbs.AddRange(Application.AssignDBHost.GetDBManager(DBManagerType.DBManager_MostFCat).GetDatabases());
            return dbs;
        }

        /// <summary>
        /// Performs the managed cleanup through Dispose(true) and tells the garbage collector not
        /// to finalize this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The mDisposed guard makes later calls do nothing, and host handlers and the control are
        /// released only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!mDisposed)
            {
                if (disposing)
                {
                    Application.Database.DatabaseChanged -= Database_DatabaseChanged;
                    Application.Configuration.ConfigurationOpened -= Configuration_ConfigurationOpened;
                    Application.Options.OptionsChanged -= Options_OptionsChanged;
                    if (mWindowControl != null)
                    {
                        mWindowControl.Dispose();
                    }
                }
                mDisposed = true;
            }
        }

        internal void ShowHelp()
        {
            Application.ShowHelp(0);
        }
    }
}
