/*
 * Opens a WLAN database from an XML file and assigns it to a channel. TryOpenCar2xDatabase reuses
 * a database already open for the file, or opens it and checks that the manager reports WLAN as
 * its protocol; OpenDatabaseByDatabaseInfo then adds the channel to its mapping. After a
 * successful assignment the host's database manager sends a change notification.
 */
using System.Windows.Forms;
using Vector.CANalyzer.BasicTypes;
using Vector.CANalyzer.Database;
using Vector.COMdbLib;

namespace Vector.CANalyzer.AssignDB
{
    class Car2xDatabaseLoader : IDBLoader
    {
        AssignDatabaseComponent mComponent;

        public Car2xDatabaseLoader(AssignDatabaseComponent component)
        {
            mComponent = component;
        }

        /// <summary>
        /// Assigns to exactly the channel given; bt is not used.
        /// </summary>
        public bool OpenDatabase(string fileName, BusType bt, int channel)
        {
            DatabaseInfo dbInfo;
            if (TryOpenCar2xDatabase(fileName, out dbInfo))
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
        /// bt is ignored because the bus is always WLAN; the call goes to the single-argument
        /// overload.
        /// </summary>
        public bool OpenDatabase(string fileName, BusType bt)
        {
            return OpenDatabase(fileName);
        }

        public bool OpenDatabase(string fileName)
        {
            DatabaseInfo dbInfo;
            if (TryOpenCar2xDatabase(fileName, out dbInfo))
            {
                // A result of 0 or less means no free WLAN channel, so a new channel is configured
                // and the number IncrementConfiguredChannels leaves in configuredChannels is the
                // one assigned.
                int nextEmptyChannel = mComponent.GetNextAvailableChannel(dbInfo.BusType);
                if (nextEmptyChannel > 0 && OpenDatabaseByDatabaseInfo(dbInfo, nextEmptyChannel))
                {
                    mComponent.Host.GetDBManager(DBManagerType.None).TriggerDBChangeNotification();
                    return true;
                }

                int configuredChannels = 1;
                if (mComponent.IncrementConfiguredChannels(BusType.bus_wlan, ref configuredChannels))
                {
                    if (OpenDatabaseByDatabaseInfo(dbInfo, configuredChannels))
                    {
                        mComponent.Host.GetDBManager(DBManagerType.None).TriggerDBChangeNotification();
                        return true;
                    }
                }
                else
                {
                    // When no channel can be added, the database is closed by name before the
                    // maximum-channel warning.
                    mComponent.Host.GetDBManager(DBManagerType.None).CloseDatabase(dbInfo.Name);
                    MessageBox.Show(mComponent.Control, TextResources.MSG_OPEN_DB_ERROR_MAX_CHANNELS, TextResources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return false;
        }

        /// <summary>
        /// Looks the file up by path only; a database found this way returns true with no bus
        /// check.
        /// </summary>
        private bool TryOpenCar2xDatabase(string filePath, out DatabaseInfo dbInfo)
        {
            dbInfo = Utils.FindDatabase(mComponent.DatabaseManager, filePath);
            if (dbInfo == null)
            {
                dbInfo = new DatabaseInfo();
                dbInfo.FilePath = filePath;
                dbInfo.FileType = DatabaseFileType.XML;
                dbInfo.Name = "";
                dbInfo.OriginalName = "";
                dbInfo.BusType = BusType.bus_wlan;
                dbInfo.ChannelAssignment = new ChannelMapping();
                OpenDatabaseResult ret = mComponent.DatabaseManager.OpenDatabase(dbInfo, false);
                if (ret == OpenDatabaseResult.ODR_OK)
                {
                    // The protocol is read from the opened file rather than from the WLAN bus type
                    // set above, so a file for another bus is reported with both bus names and
                    // closed again.
                    BusType busType = mComponent.DatabaseManager.GetDatabaseProtocol(dbInfo.Name);
                    if (busType != BusType.bus_wlan)
                    {
                        string mismatchedBusMsg = string.Format(TextResources.MSG_DBC_BUSTYPE_MISMATCHED,
                            Utils.GetBusName(busType), Utils.GetBusName(BusType.bus_wlan));
                        MessageBox.Show(mismatchedBusMsg, TextResources.MSG_OPEN_DB_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        mComponent.DatabaseManager.CloseDatabase(dbInfo.Name);
                        return false;
                    }
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refuses, with a warning, a channel the database is already on; otherwise adds the
        /// channel and pushes the whole mapping to the manager by name.
        /// </summary>
        private bool OpenDatabaseByDatabaseInfo(DatabaseInfo dbInfo, int channel)
        {
            if (dbInfo.ChannelAssignment.MatchesChannelNumber((ushort)channel))
            {
                MessageBox.Show(mComponent.Control, TextResources.MSG_DB_ALREADY_OPENED, TextResources.MSG_OPEN_DB_ERROR,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            dbInfo.ChannelAssignment.AddChannel((ushort)channel);
            return mComponent.DatabaseManager.SetChannelAssignment(dbInfo.Name, dbInfo.ChannelAssignment);
        }
    }
}
