/*
 * Opens a FIBEX XML database for one bus type by having the user pick a network in a browser
 * dialog, then assigns that database to a channel. TryOpenFibexDatabase either reuses an
 * already-open database that matches the chosen network and file, or opens a new one with an empty
 * channel mapping. OpenDatabaseByDatabaseInfo then adds a single channel to that mapping and
 * passes the whole mapping to the database manager. After a successful assignment the host's DB
 * manager fires a change notification. When no channel is given, the next free channel is used, or
 * the configured channel count is raised.
 */
using Vector.COMdbLib;
using Vector.CANalyzer.NetworkBrowser;
using System.Windows.Forms;
using Vector.CANalyzer.Database;

namespace Vector.CANalyzer.AssignDB
{
    internal class FibexDatabaseLoader : IDBLoader
    {
        private AssignDatabaseComponent mComponent;
        /// <summary>
        /// Bus type fixed at construction; it filters the browser dialog, is stored on new
        /// databases and is the bus whose channel count gets raised, while the bt parameter of the
        /// OpenDatabase overloads is ignored.
        /// </summary>
        private BusType mBusType;

        public FibexDatabaseLoader(AssignDatabaseComponent component, BusType busType)
        {
            mComponent = component;
            mBusType = busType;
        }

        /// <summary>
        /// Opens the file and assigns it to the given channel; the notification fires only when
        /// both steps succeed.
        /// </summary>
        public bool OpenDatabase(string fileName, BusType bt, int channel)
        {
            DatabaseInfo dbInfo;
            if (TryOpenFibexDatabase(fileName, out dbInfo))
            {
                if (OpenDatabaseByDatabaseInfo(dbInfo, channel))
                {
                    mComponent.Host.GetDBManager(DBManagerType.None).TriggerDBChangeNotification();
                    return true;
                }
            }

            return false;
        }

        public bool OpenDatabase(string fileName, BusType bt)
        {
            return OpenDatabase(fileName);
        }

        /// <summary>
        /// Tries the next available channel first; if there is none (result 0 or less) or that
        /// assignment fails, it asks the component to add a configured channel and uses the number
        /// left in configuredChannels after the call, e.g. a value of 3 assigns the database to
        /// channel 3.
        /// </summary>
        public bool OpenDatabase(string fileName)
        {
            DatabaseInfo dbInfo;
            if (TryOpenFibexDatabase(fileName, out dbInfo))
            {
                // Uses the database's own BusType, which for a database that was already open
                // comes from that database rather than from mBusType.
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
                if (mComponent.IncrementConfiguredChannels(mBusType, ref configuredChannels))
                {
                    if (OpenDatabaseByDatabaseInfo(dbInfo, configuredChannels))
                    {
                        mComponent.Host.GetDBManager(DBManagerType.None).TriggerDBChangeNotification();
                        return true;
                    }
                }
                else
                {
                    // Undoes the open done by TryOpenFibexDatabase so a database with no channel
                    // is not left behind; an open database that has channels stays.
                    if (dbInfo.ChannelAssignment.GetBitMask() == 0)
                        mComponent.Host.GetDBManager(DBManagerType.None).CloseDatabase(dbInfo.Name);
                    // Reached only when no further channel could be configured.
                    MessageBox.Show(mComponent.Control, TextResources.MSG_OPEN_DB_ERROR_MAX_CHANNELS, TextResources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            // Also reached when the user cancels the network selection or the open fails.
            return false;
        }

        /// <summary>
        /// Returns true with dbInfo set when a matching database is already open or a new open
        /// returns ODR_OK; returns false with dbInfo null on cancel, and false with a non-null but
        /// unopened dbInfo when the open fails.
        /// </summary>
        private bool TryOpenFibexDatabase(string filePath, out DatabaseInfo dbInfo)
        {
            dbInfo = null;

            NetworkBrowserClient networkBrowserClient = new NetworkBrowserClient(mComponent, filePath, mBusType);
            NetworkBrowserComponent networkBrowserComponent = new NetworkBrowserComponent(networkBrowserClient);

            // Shows the browser modally, owned by the component's control window, and lists only
            // networks of mBusType.
            if (networkBrowserComponent.SelectNetwork(mComponent.Control.Handle))
            {
                INetworkItem networkItem = networkBrowserComponent.GetSelectedNetwork();
                // The match uses both the network name and the file path, so choosing a different
                // network from the same file opens a separate database.
                dbInfo = Utils.FindDatabase(mComponent.DatabaseManager, networkItem.Name, filePath);
                if (dbInfo == null)
                {
                    dbInfo = new DatabaseInfo();
                    dbInfo.FilePath = filePath;
                    dbInfo.FileType = DatabaseFileType.XML;
                    dbInfo.Name = networkItem.Name;
                    dbInfo.OriginalName = networkItem.Name;
                    dbInfo.BusType = mBusType;
                    // Starts with no channels; the caller adds the channel afterwards.
                    dbInfo.ChannelAssignment = new ChannelMapping();
                    OpenDatabaseResult result = mComponent.DatabaseManager.OpenDatabase(dbInfo, false);
                    return (result == OpenDatabaseResult.ODR_OK);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Refuses a channel that is already in the mapping and shows a warning; otherwise it adds
        /// the channel to the mapping object in place and returns the manager's result for the
        /// updated mapping.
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
                dbInfo.ChannelAssignment.AddChannel((ushort)channel);
                return mComponent.DatabaseManager.SetChannelAssignment(dbInfo.Name, dbInfo.ChannelAssignment);
            }
        }

    }
}
