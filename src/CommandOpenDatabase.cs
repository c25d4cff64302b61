/*
 * Menu commands for the database assignment tree, each wrapping one user action against the shared
 * AssignDatabaseComponent. Every command except the folder browse reports itself disabled while a
 * measurement runs, and checks again at the start of Execute. The open commands follow one path: a
 * BrowseDatabaseFileDialog filtered by network type, then Model.CreateDatabaseLoader and
 * OpenDatabase for each chosen file, then SetModified for each file that opened. Close and replace
 * commands forward to IDatabaseItem methods, which make the manager calls and send notifications
 * themselves. Each command builds its menu entry through MenuItemBuilder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Vector.CANalyzer.Database;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Opens databases for a whole bus; the loader gets the bus's network type but no channel
    /// number.
    /// </summary>
    class CmdOpenDatabase4Bus : IMenuCommand
    {
        AssignDatabaseComponent mComponent;
        IBusItem mBus;

        public CmdOpenDatabase4Bus(AssignDatabaseComponent component, IBusItem bus)
        {
            mComponent = component;
            mBus = bus;
        }

        #region IMenuCommand Members

        public bool Enabled
        {
            // Disabled during a running measurement, so the configuration cannot change while it
            // runs.
            get { return !mComponent.MeasurementRunning; }
        }

        public string Name
        {
            get 
            {
                // CCP buses show a different menu label from the other bus types.
                if (BusType.BUSTYPE_CCP == mBus.NetworkType)
                {
                    return TextResources.CMD_MENU_OPEN_DB;
                }
                else
                {
                    return TextResources.CMD_MENU_OPEN_DB_AND_ADD_CHANNEL;                
                }
            }
        }

        #endregion

        #region ICommand Members

        public void Execute(object sender, EventArgs e)
        {
            // Repeats the Enabled test because Execute can be called directly, as
            // CANDatabase.ProcessDefaultCommand does with another command, without going through
            // the menu state.
            if (mComponent.MeasurementRunning)
            {
                return;
            }

            BrowseDatabaseFileDialog fileDialog = new BrowseDatabaseFileDialog(mBus.NetworkType);
            string[] DBfileNames = fileDialog.BrowseDatabaseFiles();
            // An empty selection skips the loop. For each file, a null loader or a false
            // OpenDatabase only skips that file, and the remaining files are still opened.
            if( DBfileNames.Length > 0 )
            {
                foreach (string DBfileName in DBfileNames)
                {
                    IDBLoader loader = mComponent.Model.CreateDatabaseLoader(DBfileName, mBus.NetworkType);
                    if (loader != null && loader.OpenDatabase(DBfileName, mBus.NetworkType))
                    {
                        // SetModified can run once per opened file; three files that all open give
                        // three calls.
                        mComponent.SetModified();
                    }
                }
            }
        }

        #endregion

        #region IMenuItemBuilder Members

        public IMenuItemBuilder CreateMenuItemBuilder()
        {
            return new MenuItemBuilder(this);
        }

        #endregion
    }

    /// <summary>
    /// Root-level open with no bus given, so both the dialog and the loader work without a bus
    /// type.
    /// </summary>
    class CmdOpenDatabase : IMenuCommand
    {
        AssignDatabaseComponent mComponent;

        public CmdOpenDatabase(AssignDatabaseComponent component)
        {
            mComponent = component;
        }

        #region IMenuCommand Members

        public bool Enabled
        {
            get { return !mComponent.MeasurementRunning; }
        }

        public string Name
        {
            get
            {
                return TextResources.CMD_MENU_OPEN_DB_AND_ADD_CHANNEL;
            }
        }

        #endregion

        #region ICommand Members

        public void Execute(object sender, EventArgs e)
        {
            if (mComponent.MeasurementRunning)
            {
                return;
            }

            // bus_wildcard lets the dialog offer every database file type, and the loader later
            // infers the bus from each file.
            BrowseDatabaseFileDialog fileDialog = new BrowseDatabaseFileDialog(
                BusType.bus_wildcard);
            string[] DBfileNames = fileDialog.BrowseDatabaseFiles();
            if (DBfileNames.Length > 0)
            {
                foreach (string DBfileName in DBfileNames)
                {
                    // These overloads take the file name only; unlike the bus and channel
                    // commands, no network type is passed.
                    IDBLoader loader = mComponent.Model.CreateDatabaseLoader(DBfileName);
                    if (loader != null && loader.OpenDatabase(DBfileName))
                    {
                        mComponent.SetModified();
                    }
                }
            }
        }

        #endregion

        #region IMenuItemBuilder Members

        public IMenuItemBuilder CreateMenuItemBuilder()
        {
            return new MenuItemBuilder(this);
        }

        #endregion
    }

    /// <summary>
    /// The only command with no measurement guard; it only shows the file's folder and does not
    /// touch the configuration.
    /// </summary>
    class CmdBrowseDatabaseWithExplorer : IMenuCommand
    {
        string mFilePath;

        public CmdBrowseDatabaseWithExplorer(string filePath)
        {
            mFilePath = filePath;
        }

        #region IMenuCommand Members

        public bool Enabled
        {
            // Always enabled, even during a measurement.
            get { return true; }
        }

        public string Name
        {
            get
            {
                return TextResources.CMD_OPEN_DATABASE_FOLDER;
            }
        }

        #endregion

        #region ICommand Members

        public void Execute(object sender, EventArgs e)
        {
            Utils.OpenFileInWindowsExplorer(mFilePath);
        }

        #endregion

        #region IMenuItemBuilder Members

        public IMenuItemBuilder CreateMenuItemBuilder()
        {
            return new MenuItemBuilder(this);
        }

        #endregion
    }

    /// <summary>
    /// Replaces the file behind one database item, keeping the item and its mappings in the tree.
    /// </summary>
    class CmdReplaceDatabase : IMenuCommand
    {
        IDatabaseItem mDB;
        AssignDatabaseComponent mComponent;

        public CmdReplaceDatabase(
            IDatabaseItem db,
            AssignDatabaseComponent component)
        {
            mDB = db;
            mComponent = component;
        }

        #region IMenuCommand Members

        public bool Enabled
        {
            get { return !mComponent.MeasurementRunning; }
        }

        public string Name
        {
            get
            {
                return TextResources.CMD_REPLACE_DB;
            }
        }

        #endregion

        #region ICommand Members

        public void Execute(object sender, EventArgs e)
        {
            if (mComponent.MeasurementRunning)
            {
                return;
            }

            // The dialog is filtered by the bus type of the item's channel, and
            // CANDatabase.ReplaceDatabase further rejects anything that is not DBC.
            BrowseDatabaseFileDialog fileDialog = new BrowseDatabaseFileDialog(
                mDB.Channel.Bus.NetworkType);
            // Picks a single file; a zero-length result skips the replacement entirely.
            string DBfileName = fileDialog.BrowseDatabaseFile();
            if (DBfileName.Length > 0)
            {
                mDB.ReplaceDatabase(DBfileName);
            }
        }

        #endregion

        #region IMenuItemBuilder Members

        public IMenuItemBuilder CreateMenuItemBuilder()
        {
            return new MenuItemBuilder(this);
        }

        #endregion
    }

    /// <summary>
    /// Opens one database on the wildcard bus, not tied to any bus or channel in the tree.
    /// </summary>
    class CmdOpenWildcardDB : IMenuCommand
    {
        IBusItem mBus;
        AssignDatabaseComponent mComponent;

        public CmdOpenWildcardDB(IBusItem b,
            AssignDatabaseComponent component)
        {
            mBus = b;
            mComponent = component;
        }

        #region IMenuCommand Members

        public bool Enabled
        {
            get { return !mComponent.MeasurementRunning; }
        }

        public string Name
        {
            get { return TextResources.CMD_MENU_OPEN_DBC_DB; }
        }

        #endregion

        #region ICommand Members

        public void Execute(object sender, EventArgs e)
        {
            if (mComponent.MeasurementRunning)
            {
                return;
            }

            BrowseDatabaseFileDialog fileDialog = new BrowseDatabaseFileDialog(
                BusType.bus_wildcard);
            string DBfileName = fileDialog.BrowseDatabaseFile();
            if (DBfileName.Length > 0)
            {
                // Opened with bus_wildcard and a channel of -1; the configuration is flagged as
                // modified when the file opened.
                IDBLoader loader = mComponent.Model.CreateDatabaseLoader(DBfileName, BusType.bus_wildcard);
                if (loader != null && loader.OpenDatabase(DBfileName, BusType.bus_wildcard, -1))
                {
                    mComponent.SetModified();
                }
            }
        }

        #endregion

        #region IMenuItemBuilder Members

        public IMenuItemBuilder CreateMenuItemBuilder()
        {
            return new MenuItemBuilder(this);
        }

        #endregion
    }

    /// <summary>
    /// Closes a wildcard database completely through CloseDatabase, with the notification switched
    /// on.
    /// </summary>
    class CmdDatabaseCloseWildcardDatabase : IMenuCommand
    {
        IDatabaseItem mDB;
        AssignDatabaseComponent mComponent;

        public CmdDatabaseCloseWildcardDatabase(
            IDatabaseItem db,
            AssignDatabaseComponent component)
        {
            mDB = db;
            mComponent = component;
        }

        #region IMenuCommand Members

        public bool Enabled
        {
            get { return !mComponent.MeasurementRunning; }
        }

        public string Name
        {
            get { return TextResources.CMD_MENU_CLOSE_DB; }
        }

        #endregion

        #region ICommand Members

        public void Execute(object sender, EventArgs e)
        {
            if (mComponent.MeasurementRunning)
            {
                return;
            }

            mDB.CloseDatabase(true);
        }

        #endregion

        #region IMenuItemBuilder Members

        public IMenuItemBuilder CreateMenuItemBuilder()
        {
            return new MenuItemBuilder(this);
        }

        #endregion
    }

    /// <summary>
    /// Adds one configured channel to this command's bus.
    /// </summary>
    class CmdIncrementChannels : IMenuCommand
    {
        IBusItem mBus;
        AssignDatabaseComponent mComponent;

        public CmdIncrementChannels(IBusItem b,
            AssignDatabaseComponent component)
        {
            mBus = b;
            mComponent = component;
        }

        #region IMenuCommand Members

        public bool Enabled
        {
            get { return !mComponent.MeasurementRunning;}
        }

        public string Name
        {
            get { 
                // Inserts the bus name, from Utils.GetBusName, into the resource text, so each bus
                // type gets its own label.
                return String.Format(TextResources.CMD_MENU_INCREASE_CHANNELS, 
                    Utils.GetBusName(mBus.NetworkType));
            }
        }

        #endregion

        #region ICommand Members

        public void Execute(object sender, EventArgs e)
        {
            if (mComponent.MeasurementRunning)
            {
                return;
            }

            // The bus item adds the channel itself; this command only applies the measurement
            // guard.
            mBus.IncrementConfiguredChannels();
        }

        #endregion

        #region IMenuItemBuilder Members

        public IMenuItemBuilder CreateMenuItemBuilder()
        {
            return new MenuItemBuilder(this);
        }

        #endregion
    }

    /// <summary>
    /// Hands one database to the host's external editor.
    /// </summary>
    class CmdOpenDatabaseWithEditor : IMenuCommand
    {
        IDatabaseItem mDb;
        AssignDatabaseComponent mComponent;

        public CmdOpenDatabaseWithEditor(
            IDatabaseItem db,
            AssignDatabaseComponent component)
        {
            mDb = db;
            mComponent = component;
        }

        #region IMenuCommand Members

        public bool Enabled
        {
            get { return !mComponent.MeasurementRunning; }
        }

        public string Name
        {
            get
            {
                return TextResources.CMD_MENU_EDIT_VIEW_DB;
            }
        }

        #endregion

        #region ICommand Members

        public void Execute(object sender, EventArgs e)
        {
            if (mComponent.MeasurementRunning)
            {
                return;
            }

            // Passes the current name, original name, file path and network type. A false result
            // from the host shows an error box, and nothing else changes.
            if (!mComponent.Host.OpenDatabaseEditor(
                mDb.Database.Name,
                mDb.Database.OriginalName,
                mDb.Database.FileName,
                mDb.Database.NetworkType))
            {
                MessageBox.Show(
                    TextResources.MSG_ERROR_OPEN_DB_WITH_EDITOR,
                    TextResources.MSG_ERROR,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        #endregion

        #region IMenuItemBuilder Members

        public IMenuItemBuilder CreateMenuItemBuilder()
        {
            return new MenuItemBuilder(this);
        }

        #endregion
    }

    /// <summary>
    /// Removes every database mapping from one channel, then refreshes once per manager type
    /// involved.
    /// </summary>
    class CmdCloseAllChannelDatabases : IMenuCommand
    {
        IChannelItem mChannel;
        AssignDatabaseComponent mComponent;

        public CmdCloseAllChannelDatabases(
            IChannelItem ch,
            AssignDatabaseComponent component)
        {
            mChannel = ch;
            mComponent = component;
        }

        #region IMenuCommand Members

        public bool Enabled
        {
            get { return !mComponent.MeasurementRunning; }
        }

        public string Name
        {
            get
            {
                return TextResources.CMD_MENU_CLOSE_DATABASES;
            }
        }

        #endregion

        #region ICommand Members

        public void Execute(object sender, EventArgs e)
        {
            if (mComponent.MeasurementRunning)
            {
                return;
            }

            // The dictionary serves as a set of manager types: storing 0 under a key records each
            // type once, however many databases share it. For example, three databases from two
            // managers lead to two refreshes below.
            Dictionary<DBManagerType, int> managers =
                new Dictionary<DBManagerType, int>();
            foreach (IDatabaseItem db in mChannel.GetDatabases())
            {
                managers[db.Database.ManagerType] = 0;
                // Notifications are suppressed here and sent in the loop below. A database mapped
                // only to this channel is closed entirely by RemoveChannelMapping.
                db.RemoveChannelMapping(mChannel, false);
            }
            foreach (DBManagerType type in managers.Keys)
            {
                // Each manager type refreshes its container and is then followed by a notification
                // without a manager type.
                mComponent.UpdateDatabaseContainer(type);
                mComponent.TriggerDBChangedNotification();
            }
        }

        #endregion

        #region IMenuItemBuilder Members

        public IMenuItemBuilder CreateMenuItemBuilder()
        {
            return new MenuItemBuilder(this);
        }

        #endregion
    }

    /// <summary>
    /// Opens databases directly onto one channel, passing both the bus type and the channel number
    /// to the loader.
    /// </summary>
    class CmdOpenDatabase4Channel : IMenuCommand
    {
        IChannelItem mChannel;
        AssignDatabaseComponent mComponent;

        public CmdOpenDatabase4Channel(IChannelItem ch, AssignDatabaseComponent component)
        {
            mChannel = ch;
            mComponent = component;
        }

        #region IMenuCommand Members

        public bool Enabled
        {
            get { return !mComponent.MeasurementRunning; }
        }

        public string Name
        {
            get { return TextResources.CMD_MENU_OPEN_DB; }
        }

        #endregion

        #region ICommand Members

        public void Execute(object sender, EventArgs e)
        {
            if (mComponent.MeasurementRunning)
            {
                return;
            }

            BrowseDatabaseFileDialog fileDialog = new BrowseDatabaseFileDialog(
                mChannel.Bus.NetworkType);
            string[] DBfileNames = fileDialog.BrowseDatabaseFiles();
            if (DBfileNames.Length > 0)
            {
                foreach (string DBfileName in DBfileNames)
                {
                    IDBLoader loader = mComponent.Model.CreateDatabaseLoader(DBfileName, mChannel.Bus.NetworkType);
                    // Passing the channel number maps each opened database to this channel; a file
                    // that fails is skipped and the others continue.
                    if (loader != null && 
                        loader.OpenDatabase(DBfileName, mChannel.Bus.NetworkType, mChannel.ChannelNumber))
                    {
                        mComponent.SetModified();
                    }
                }
            }
        }

        #endregion

        #region IMenuItemBuilder Members

        public IMenuItemBuilder CreateMenuItemBuilder()
        {
            return new MenuItemBuilder(this);
        }

        #endregion
    }

    /// <summary>
    /// Close entry in a database item's menu, acting on that item under one channel.
    /// </summary>
    class CmdDatabaseCloseChannelDatabase : IMenuCommand
    {
        IDatabaseItem mDB;
        IChannelItem mChannel;
        AssignDatabaseComponent mComponent;

        public CmdDatabaseCloseChannelDatabase(
            IDatabaseItem db,
            IChannelItem channel, 
            AssignDatabaseComponent component)
        {
            mDB = db;
            mChannel = channel;
            mComponent = component;
        }

        #region IMenuCommand Members

        public bool Enabled
        {
            get { return !mComponent.MeasurementRunning; }
        }

        public string Name
        {
            get { return TextResources.CMD_MENU_CLOSE_DB; }
        }

        #endregion

        #region ICommand Members

        public void Execute(object sender, EventArgs e)
        {
            if (mComponent.MeasurementRunning)
            {
                return;
            }

            // A database on a single channel is closed outright; otherwise only this channel's
            // mapping is removed, and the database stays on its other channels.
            if (mDB.Database.ChannelAssignment.IsSingleChannel())
            {
                mDB.CloseDatabase(true);
                return;
            }
            mDB.RemoveChannelMapping(mChannel, true);
        }

        #endregion

        #region IMenuItemBuilder Members

        public IMenuItemBuilder CreateMenuItemBuilder()
        {
            return new MenuItemBuilder(this);
        }

        #endregion
    }
}
