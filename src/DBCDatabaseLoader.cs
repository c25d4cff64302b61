/*
 * Opens DBC files through the component's database manager and gives each one a channel: either a
 * requested channel, the next free channel of its bus type, or a newly configured channel. Every
 * entry point first runs DoLINDbcCheck. It then asks Utils.FindDatabase whether the file is
 * already loaded. An already loaded wildcard is refused, and any other loaded database only
 * receives another channel. A new file is opened and its protocol is read with
 * GetDatabaseProtocol. If that protocol is bus_wildcard, the file is reopened as a wildcard and
 * recorded as a DatabaseMapping in the model's MappingConfiguration instead of in a channel
 * assignment.
 */
using System.Windows.Forms;

using Vector.CANalyzer.Database;
using Vector.COMdbLib;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Loads DBC files and assigns them to channels, treating a file whose protocol reports
    /// bus_wildcard as a wildcard database kept in the model's mapping configuration instead of a
    /// channel assignment.
    /// </summary>
    class DBCDatabaseLoader: IDBLoader
    {
        /// <summary>
        /// Shared component that supplies the database manager, the model, the owning control for
        /// dialogs and the application options; every method reaches those through it.
        /// </summary>
        private AssignDatabaseComponent mComponent;

        /// <summary>
        /// Only stores the component; no database is touched until one of the OpenDatabase
        /// overloads is called.
        /// </summary>
        public DBCDatabaseLoader(AssignDatabaseComponent component)
	    {
            mComponent = component;
	    }

        /// <summary>
        /// Loads a database at a specific channel.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="bt"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        public bool OpenDatabase(string fileName, BusType bt, int channel)
        {
            // An explicit channel number takes the separate path in OpenDBCDatabase, which checks
            // for conflicts on that exact channel.
            return OpenDBCDatabase(fileName, bt, channel);
        }

        /// <summary>
        /// Loads a database
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="bt"></param>
        /// <returns></returns>
        public bool OpenDatabase(string fileName, BusType bt)
        {
            // DoLINDbcCheck has already shown its own error when a LIN DBC is not permitted, so a
            // false result is returned without a second dialog.
            bool result = this.DoLINDbcCheck(fileName);
            if (!result)
            {
                return result;
            }

            // A non-null result means the manager already holds this file, and dbInfo then carries
            // that database's name, bus type and current channel assignment.
            DatabaseInfo dbInfo = Utils.FindDatabase(mComponent.DatabaseManager, fileName);

            // Check if it is already loaded as wildcard database
            if (dbInfo != null && dbInfo.BusType == BusType.bus_wildcard)
            {
                // A wildcard is tracked through the model mapping rather than a channel
                // assignment, so opening the same file again is refused with a warning.
                MessageBox.Show(mComponent.Control,
                                TextResources.MSG_DB_ALREADY_OPENED,
                                TextResources.MSG_OPEN_DB_ERROR,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                return false;
            }

            // Check if it is already loaded
            if (dbInfo != null)
            {
                // An already loaded non-wildcard database is not reopened; it is only given one
                // more channel of its existing bus type.
                return this.AssignDB2NewChannel(dbInfo);
            }

            // Open dbc database
            dbInfo = new DatabaseInfo();
            // Name and OriginalName start empty; every later call (protocol query, close, channel
            // assignment) looks the database up by dbInfo.Name after OpenDatabase has returned.
            dbInfo.FilePath = fileName;
            dbInfo.FileType = DatabaseFileType.DBC;
            dbInfo.Name = "";
            dbInfo.OriginalName = "";
            dbInfo.BusType = bt;
            // The empty mapping is filled only by AssignDB2NewChannel after a successful open and
            // protocol check.
            dbInfo.ChannelAssignment = new ChannelMapping();

            // Load as ldf
            bool loadLinDB = bt == BusType.bus_lin;

            // The second argument selects LIN loading only when the caller asked for bus_lin.
            OpenDatabaseResult openResult = mComponent.DatabaseManager.OpenDatabase(dbInfo, loadLinDB);

            // If module database was successfully loaded, assign it to the next available channel
            if (openResult == OpenDatabaseResult.ODR_OK)
            {
                // Get new database SCHEMA or protocoll
                BusType newBusType = mComponent.DatabaseManager.GetDatabaseProtocol(dbInfo.Name);

                // No protocol means a wildcard: it is reopened in non-LIN mode with bus_wildcard and
                // then mapped through the model instead of a channel assignment.
                if (newBusType == BusType.bus_wildcard)
                {
                    // The first load used the caller's bus type, so the database is closed and
                    // reopened with BusType set to bus_wildcard and LIN loading off before it is
                    // mapped to a new channel of bus type bt.
                    mComponent.DatabaseManager.CloseDatabase(dbInfo.Name);
                    dbInfo.BusType = newBusType;
                    mComponent.DatabaseManager.OpenDatabase(dbInfo, false);
                    return this.AssignWildcardDB2NewChannel(dbInfo,bt);
                }
                else if (newBusType != bt)
                {
                    // A protocol other than the requested one, for example CAN when bt is bus_lin,
                    // is reported with both bus names and the database just opened is closed
                    // again, so nothing is left loaded.
                    string message = string.Format(TextResources.MSG_DBC_BUSTYPE_MISMATCHED, Utils.GetBusName(newBusType), Utils.GetBusName(bt));
                    MessageBox.Show(message, TextResources.MSG_OPEN_DB_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    mComponent.DatabaseManager.CloseDatabase(dbInfo.Name);
                    return false;
                }
                // Here the detected protocol equals bt, which is already stored in dbInfo.BusType
                // and is used to look for a free channel.
                return AssignDB2NewChannel(dbInfo);
            }
            else
            {
                // A failed open shows no dialog here and assigns nothing.
                return false;
            }
        }

        /// <summary>
        /// Assigns a loaded database to a new channel
        /// </summary>
        /// <param name="dbInfo"></param>
        /// <returns></returns>
        private bool AssignDB2NewChannel(DatabaseInfo dbInfo)
        {
            // Channels are tried in order: a free existing channel of the database's bus type,
            // then a newly configured channel, and otherwise a warning with false. Only a result
            // above zero counts as a usable channel.
            int nextAvailableChannel = mComponent.GetNextAvailableChannel(dbInfo.BusType);
            if (nextAvailableChannel > 0)
            {
                // AddChannel extends dbInfo.ChannelAssignment, and SetChannelAssignment sends the
                // whole mapping, so an already loaded database keeps its earlier channels and
                // gains this one.
                dbInfo.ChannelAssignment.AddChannel((ushort)nextAvailableChannel);
                bool assigned = mComponent.DatabaseManager.SetChannelAssignment(dbInfo.Name, dbInfo.ChannelAssignment);
                // The change notification is raised whether or not the manager accepted the
                // assignment; that outcome is reported only through the return value.
                mComponent.TriggerDBChangedNotification();
                return assigned;
            }

            // channel starts at 1 and is passed by ref, so IncrementConfiguredChannels can replace
            // it; whatever value it holds after a true result is the channel that gets assigned.
            int channel = 1;
            if (mComponent.IncrementConfiguredChannels(dbInfo.BusType, ref channel))
            {
                dbInfo.ChannelAssignment.AddChannel((ushort)channel);
                bool assigned = mComponent.DatabaseManager.SetChannelAssignment(dbInfo.Name, dbInfo.ChannelAssignment);
                mComponent.TriggerDBChangedNotification();
                return assigned;
            }

            // Reached only when no free channel of the bus type exists and no further channel
            // could be configured.
            MessageBox.Show(TextResources.MSG_OPEN_DB_ERROR_MAX_CHANNELS,
                TextResources.MSG_ERROR,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>
        /// Adds a wildcard to a new channel
        /// </summary>
        /// <param name="dbInfo"></param>
        /// <param name="bt"></param>
        /// <returns></returns>
        private bool AssignWildcardDB2NewChannel(DatabaseInfo dbInfo, BusType bt)
        {
            // A wildcard always gets a newly configured channel of bus type bt and never reuses a
            // free existing one; channel is passed by ref as in AssignDB2NewChannel.
            int channel = 1;
            if (mComponent.IncrementConfiguredChannels(bt, ref channel))
            {
                // The mapping is indexed by database name, and the code treats null as meaning no
                // entry yet; an existing entry is updated in place, so each name keeps a single
                // mapping.
                DatabaseMapping dbMapping = mComponent.Model.MappingConfiguration[dbInfo.Name];
                
                if (dbMapping == null)
                {
                    dbMapping = new DatabaseMapping(dbInfo.Name, bt, channel);
                    mComponent.Model.MappingConfiguration[dbMapping.Name] = dbMapping;
                }
                else
                {
                    dbMapping.Channel = channel;
                    dbMapping.NetworkType = bt;
                }
                // No SetChannelAssignment call is made, because wildcards live only in the model
                // mapping; once the channel is configured the result is true.
                mComponent.TriggerDBChangedNotification();
                return true;
            }

            // Same warning as AssignDB2NewChannel for the case where the channel count cannot be
            // increased.
            MessageBox.Show(TextResources.MSG_OPEN_DB_ERROR_MAX_CHANNELS,
                TextResources.MSG_ERROR,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return false;

        }

        /// <summary>
        /// Loads a database and determines its bus type
        /// </summary>
        /// <param name="fileName"></param>        
        /// <returns></returns>
        public bool OpenDatabase(string fileName)
        {
            // The bus type is not given by the caller and is instead derived from the file. The
            // checks before the open match the overload that takes a bus type.
            bool result = this.DoLINDbcCheck(fileName);
            if (!result)
            {
                return result;
            }

            DatabaseInfo dbInfo = Utils.FindDatabase(mComponent.DatabaseManager, fileName);

            // Check if it is already loaded as wildcard database
            if (dbInfo != null && dbInfo.BusType == BusType.bus_wildcard)
            {
                MessageBox.Show(mComponent.Control,
                                TextResources.MSG_DB_ALREADY_OPENED,
                                TextResources.MSG_OPEN_DB_ERROR,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                return false;
            }

            // Check if it is already loaded
            if (dbInfo != null)
            {
                return this.AssignDB2NewChannel(dbInfo);
            }

            // Open dbc database
            dbInfo = new DatabaseInfo();
            dbInfo.FilePath = fileName;
            dbInfo.FileType = DatabaseFileType.DBC;
            dbInfo.Name = "";
            dbInfo.OriginalName = "";
            // The first open, marked bus_wildcard with LIN loading chosen by
            // Utils.IsLINDBCNetwork, only serves to read the protocol; the database is closed
            // again in every branch below.
            dbInfo.BusType = BusType.bus_wildcard;
            dbInfo.ChannelAssignment = new ChannelMapping();

            // Load as ldf
            bool loadLinDB = Utils.IsLINDBCNetwork(fileName);

            OpenDatabaseResult openResult = mComponent.DatabaseManager.OpenDatabase(dbInfo, loadLinDB);

            // If module database was successfully loaded, assign it to the next available channel
            if (openResult == OpenDatabaseResult.ODR_OK)
            {
                // Get new database SCHEMA or protocoll
                BusType newBusType = mComponent.DatabaseManager.GetDatabaseProtocol(dbInfo.Name);

                // Each branch reopens the database with a different bus type, so the probe must be
                // closed first.
                mComponent.DatabaseManager.CloseDatabase(dbInfo.Name);

                if (newBusType == BusType.bus_wildcard)
                {
                    // The reopened wildcard is mapped to the network type of the first bus in
                    // ChannelsRoot, or to bus_can when no bus exists; for example, if the first
                    // configured bus is LIN, a new LIN channel is configured for it.
                    mComponent.DatabaseManager.OpenDatabase(dbInfo, false);
                   BusType firstBusType = BusType.bus_can;
                   if(mComponent.Model.ChannelsRoot.GetBuses().Count>0)
                   {
                       firstBusType = mComponent.Model.ChannelsRoot.GetBuses()[0].NetworkType;
                   }
                   return this.AssignWildcardDB2NewChannel(dbInfo, firstBusType);
                }

                // A non-wildcard database is reopened with its detected protocol and the same LIN
                // flag, and it is given a channel only if this second open returns ODR_OK;
                // otherwise the result is false with no dialog.
                dbInfo.BusType = newBusType;
                openResult = mComponent.DatabaseManager.OpenDatabase(dbInfo, loadLinDB);
                return openResult == OpenDatabaseResult.ODR_OK ? this.AssignDB2NewChannel(dbInfo) : false;               
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Opens a DBC database at a specific channel.
        /// </summary>
        /// <param name="fileName">The name of the db</param>
        /// <param name="bt">The bustype</param>
        /// <param name="channel">The channel number</param>
        /// <returns></returns>
        private bool OpenDBCDatabase(string fileName, BusType bt, int channel)
        {
            // Guards run in order: LIN DBC permission, database already on this channel, database
            // already a wildcard, and LIN channel conflict. Only after all of them does the method
            // open the file or extend the existing assignment.
            bool result = this.DoLINDbcCheck(fileName);
            if (!result)
            {
                return result;
            }

            DatabaseInfo dbInfo = Utils.FindDatabase(mComponent.DatabaseManager, fileName);
            // If the file is already loaded and its assignment already contains the requested
            // channel, the same database is not placed on that channel twice.
            if (dbInfo != null && dbInfo.ChannelAssignment.MatchesChannelNumber((ushort)channel))
            {
                MessageBox.Show(mComponent.Control,
                    TextResources.MSG_DB_ALREADY_OPENED,
                    TextResources.MSG_OPEN_DB_ERROR,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }
            
            if (dbInfo != null && dbInfo.BusType == BusType.bus_wildcard)
            {
                MessageBox.Show(mComponent.Control,
                    TextResources.MSG_DB_ALREADY_OPENED,
                    TextResources.MSG_OPEN_DB_ERROR,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }
            

            // If the database is already loaded for LIN, don't allow the insertion of additional LIN databases on the channel
            if (dbInfo != null && dbInfo.BusType == BusType.bus_lin)
            {
                // LIN channels are indexed from 1, so channel 2 reads GetChannels()[1]. A channel
                // number above the LIN channel count returns false without a message, and a
                // channel that already holds a LIN database is refused.
                IBusItem currentBusItem = mComponent.Model.ChannelsRoot.GetBus(BusType.bus_lin);
                if (currentBusItem.GetChannels().Count >= channel)
                {
                    IChannelItem currentChannel = currentBusItem.GetChannels()[channel - 1];
                    
                    if (Utils.GetCountOfAssignedLINDatabases(currentChannel) > 0)
                    {
                        MessageBox.Show(mComponent.Control,
                            TextResources.MSG_ERROR_OPEN_LIN_DATABASE_CONFLICT,
                            TextResources.MSG_OPEN_DB_ERROR,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // Only a file that is not yet loaded is opened here; an already loaded one skips
            // straight to adding the channel below.
            if (dbInfo == null)
            {
                // Open dbc database

                dbInfo = new DatabaseInfo();
                dbInfo.FilePath = fileName;
                dbInfo.FileType = DatabaseFileType.DBC;
                dbInfo.Name = "";
                dbInfo.OriginalName = "";
                dbInfo.BusType = bt;
                dbInfo.ChannelAssignment = new ChannelMapping();
                // The requested channel is placed in the mapping before the open, so the manager
                // receives it with the first load.
                dbInfo.ChannelAssignment.AddChannel((ushort)channel);

                // Load as ldf
                bool loadLinDB = bt == BusType.bus_lin;

                OpenDatabaseResult openResult = mComponent.DatabaseManager.OpenDatabase(dbInfo, loadLinDB);

                // If module database was successfully loaded, check its bus type
                if (openResult == OpenDatabaseResult.ODR_OK)
                {
                    // Get new database SCHEMA or protocoll
                    BusType newBusType = mComponent.DatabaseManager.GetDatabaseProtocol(dbInfo.Name);

                    // A wildcard at an explicit channel is mapped directly with bt and that
                    // channel, without configuring a new channel; execution then continues to the
                    // shared assignment steps at the end.
                    if (newBusType == BusType.bus_wildcard)
                    {
                        mComponent.DatabaseManager.CloseDatabase(dbInfo.Name);

                        dbInfo.BusType = newBusType;
                        mComponent.DatabaseManager.OpenDatabase(dbInfo, false);
                        DatabaseMapping dbMapping = mComponent.Model.MappingConfiguration[dbInfo.Name];
                        if(dbMapping == null)
                        {
                            dbMapping = new DatabaseMapping(dbInfo.Name, bt, channel);
                            mComponent.Model.MappingConfiguration[dbMapping.Name] = dbMapping;
                        }
                        else
                        {
                            dbMapping.Channel = channel;
                            dbMapping.NetworkType = bt;
                        }
                    }
                    else if (newBusType == BusType.bus_lin && bt == BusType.bus_lin)
                    {
                        // The LIN conflict check is repeated because dbInfo was null when the
                        // earlier check ran. On a conflict the freshly opened database is closed
                        // so that nothing remains loaded.
                        IBusItem currentBusItem = mComponent.Model.ChannelsRoot.GetBus(BusType.bus_lin);
                        if (currentBusItem.GetChannels().Count >= channel)
                        {
                            IChannelItem currentChannel = currentBusItem.GetChannels()[channel - 1];
                            if (Utils.GetCountOfAssignedLINDatabases(currentChannel) > 0)
                            {
                                mComponent.DatabaseManager.CloseDatabase(dbInfo.Name);
                                MessageBox.Show(mComponent.Control,
                                    TextResources.MSG_ERROR_OPEN_LIN_DATABASE_CONFLICT,
                                    TextResources.MSG_OPEN_DB_ERROR,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                                return false;
                            }
                        }
                        else
                        {
                            mComponent.DatabaseManager.CloseDatabase(dbInfo.Name);
                            return false;
                        }
                    }
                    else if (newBusType != bt)
                    {
                        // Same mismatch handling as in OpenDatabase(fileName, bt): both bus names
                        // are shown and the new database is closed.
                        string message = string.Format(TextResources.MSG_DBC_BUSTYPE_MISMATCHED, Utils.GetBusName(newBusType), Utils.GetBusName(bt));
                        MessageBox.Show(message, TextResources.MSG_OPEN_DB_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        mComponent.DatabaseManager.CloseDatabase(dbInfo.Name);
                        return false;
                    }

                }
                else
                {
                    // A generic error is shown only for non-LIN loads; a failed LIN load returns
                    // false here with no dialog.
                    if (!loadLinDB)
                    {
                        MessageBox.Show(mComponent.Control,
                            TextResources.MSG_OPEN_DB_ERROR,
                            TextResources.MSG_ERROR,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                    return false;
                }
            }

            // Reached both for a newly opened database and for one already loaded on other
            // channels; the channel joins the assignment and the whole mapping is sent to the
            // manager.
            dbInfo.ChannelAssignment.AddChannel((ushort)channel);

            bool assigned = mComponent.DatabaseManager.SetChannelAssignment(dbInfo.Name, dbInfo.ChannelAssignment);

            mComponent.TriggerDBChangedNotification();

            return assigned;
        }

        // Checks if a LIN DBC database may be used according to the settings
        private bool DoLINDbcCheck(string fileName)
        {
            // Only files that Utils.IsLINDBCNetwork flags are checked, and any other file passes.
            // The LIN_DBC_DB_allowed entry under LIN defaults to "0" when absent, and only the
            // exact string "1" allows the file.
            if (Utils.IsLINDBCNetwork(fileName))
            {
                IGlobalOptions options = mComponent.Application.Options;

                string entry = options.GetSettingFileEntry(IGlobalOptions.SettingFile.CANALYZER,
                                                            "LIN",
                                                           "LIN_DBC_DB_allowed",
                                                           "0");
                bool useLinDbcDatabase = (entry == "1");
                if (!useLinDbcDatabase)
                {
                    MessageBox.Show(TextResources.MSG_LIN_DBC_NOT_ALLOWED,
                                    TextResources.LIN_DBC_WARNING_TITLE,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }
    }
}
