/*
 * Opens LIN description (LDF) files and assigns each one to a LIN channel, allowing at most one
 * LDF per channel. A file that is already open is reused; otherwise a new LDF database with empty
 * names and an empty mapping is opened. The channel is then added to its mapping and sent to the
 * database manager, followed by a host change notification. The overload with an explicit channel
 * checks the channel before opening anything; the one without a channel picks the next free
 * channel or raises the channel count. Replacing a database is not supported.
 */
using Vector.COMdbLib;
using Vector.CANalyzer.NetworkBrowser;
using System.Windows.Forms;
using Vector.CANalyzer.Database;

namespace Vector.CANalyzer.AssignDB
{
    internal class LINDatabaseLoader : IDBLoader
    {
        private AssignDatabaseComponent mComponent;

        public LINDatabaseLoader(AssignDatabaseComponent component)
        {
            mComponent = component;
        }

        /// <summary>
        /// Channel numbers are 1-based against the model's LIN channel list, e.g. with 2 channels,
        /// channel 2 uses index 1, and channel 3 returns false without any message; bt is ignored.
        /// </summary>
        public bool OpenDatabase(string fileName, BusType bt, int channel)
        {
            //
            // check for existing database assignment
            //
            IBusItem bus = mComponent.Model.ChannelsRoot.GetBus(BusType.bus_lin);
            if (bus.GetChannels().Count >= channel)
            {
                IChannelItem targetChannel = bus.GetChannels()[channel - 1];
                // The conflict is detected before the file is opened, so nothing is opened in that
                // case.
                if (Utils.GetCountOfAssignedLINDatabases(targetChannel) > 0)
                {
                    MessageBox.Show(mComponent.Control, TextResources.MSG_ERROR_OPEN_LIN_DATABASE_CONFLICT, TextResources.MSG_OPEN_DB_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            else
            {
                return false;
            }

            DatabaseInfo dbInfo;
            if (TryOpenLDF(fileName, out dbInfo))
            {
                if (OpenDatabaseByDatabaseInfo(dbInfo, channel))
                {
                    mComponent.Host.GetDBManager(DBManagerType.None).TriggerDBChangeNotification();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks the file up by file name only; returns true when it is already open, or when the
        /// new open returns ODR_OK.
        /// </summary>
        private bool TryOpenLDF(string fileName, out DatabaseInfo dbInfo)
        {
            //
            // check for already open file
            //
            dbInfo = Utils.FindDatabase(mComponent.DatabaseManager, fileName);
            if (dbInfo == null)
            {
                dbInfo = new DatabaseInfo();
                dbInfo.FilePath = fileName;
                dbInfo.FileType = DatabaseFileType.LDF;
                dbInfo.Name = "";
                dbInfo.OriginalName = "";
                dbInfo.BusType = BusType.bus_lin;
                dbInfo.ChannelAssignment = new ChannelMapping();
                OpenDatabaseResult result = mComponent.DatabaseManager.OpenDatabase(dbInfo, true);
                return (result == OpenDatabaseResult.ODR_OK);
            }
            return true;
        }

        /// <summary>
        /// Refuses a channel that is already in this database's mapping, then refuses a channel
        /// that already holds any LDF database, which guards the path that picks the channel
        /// automatically.
        /// </summary>
        private bool OpenDatabaseByDatabaseInfo(DatabaseInfo dbInfo, int channel)
        {
            if (dbInfo.ChannelAssignment.MatchesChannelNumber((ushort)channel))
            {
                MessageBox.Show(mComponent.Control, TextResources.MSG_DB_ALREADY_OPENED, TextResources.MSG_OPEN_DB_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            else
            {
                //
                // check for existing database assignment at this channel
                //
                IBusItem bus = mComponent.Model.ChannelsRoot.GetBus(BusType.bus_lin);
                // When the channel is beyond the current list, for example one just added by
                // IncrementConfiguredChannels, the conflict check is skipped and the channel is
                // assigned.
                if (bus.GetChannels().Count >= channel)
                {
                    IChannelItem targetChannel = bus.GetChannels()[channel - 1];
                    foreach (IDatabaseItem d in targetChannel.GetDatabases())
                    {
                        if (Utils.GetDatabaseFileType(d.Database.FileName) == DatabaseFileType.LDF)
                        {
                            MessageBox.Show(mComponent.Control, TextResources.MSG_ERROR_OPEN_LIN_DATABASE_CONFLICT, TextResources.MSG_OPEN_DB_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                    }
                }
                dbInfo.ChannelAssignment.AddChannel((ushort)channel);
                return mComponent.DatabaseManager.SetChannelAssignment(dbInfo.Name, dbInfo.ChannelAssignment);
            }
        }

        public bool OpenDatabase(string fileName, BusType bt)
        {
            return OpenDatabase(fileName);
        }

        /// <summary>
        /// Same channel choice as the FIBEX loader, but always for the LIN bus; a conflict on the
        /// next free channel also makes it fall through to adding a new channel.
        /// </summary>
        public bool OpenDatabase(string fileName)
        {
            DatabaseInfo dbInfo;
            if (TryOpenLDF(fileName, out dbInfo))
            {
                int nextChannel = mComponent.GetNextAvailableChannel(dbInfo.BusType);
                if (nextChannel > 0)
                {
                    if (OpenDatabaseByDatabaseInfo(dbInfo, nextChannel))
                    {
                        mComponent.Host.GetDBManager(DBManagerType.None).TriggerDBChangeNotification();
                        return true;
                    }
                }
                int configuredChannels = 1;
                if (mComponent.IncrementConfiguredChannels(BusType.bus_lin, ref configuredChannels))
                {
                    if (OpenDatabaseByDatabaseInfo(dbInfo, configuredChannels))
                    {
                        mComponent.Host.GetDBManager(DBManagerType.None).TriggerDBChangeNotification();
                        return true;
                    }
                }
                else
                {
                    // The database is closed only when its mapping has no channels (bitmask 0), so
                    // a file already assigned elsewhere stays open.
                    if (dbInfo.ChannelAssignment.GetBitMask() == 0)
                        mComponent.Host.GetDBManager(DBManagerType.None).CloseDatabase(dbInfo.Name);
                    MessageBox.Show(mComponent.Control, TextResources.MSG_OPEN_DB_ERROR_MAX_CHANNELS, TextResources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return false;
        }

        /// <summary>
        /// Replacing is not supported for LIN and always returns false.
        /// </summary>
        public bool ReplaceDatabase(IDatabaseItem currentDatabase, string filePath)
        {
            return false;
        }
    }
}
