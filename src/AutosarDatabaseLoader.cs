/*
 * Opens an AUTOSAR-style network database and assigns it to a bus channel. Each OpenDatabase
 * overload first lets the user pick a network through TrySelectAndOpenAutosarNetwork, which reuses
 * a database already open for that network and file or opens a new one, then hands the resulting
 * DatabaseInfo to AssignDatabaseByDatabaseInfo. The overloads differ only in how the channel is
 * chosen: given by the caller, the next free channel, or a newly configured one. After a
 * successful assignment the host's database manager sends a change notification; when the channel
 * cannot be found or refuses the database, a database left with no channels is closed again.
 */
using System.Windows.Forms;
using Vector.CANalyzer.BasicTypes;
using Vector.CANalyzer.Database;
using Vector.CANalyzer.NetworkBrowser;
using Vector.COMdbLib;

namespace Vector.CANalyzer.AssignDB
{
    internal class AutosarDatabaseLoader : IDBLoader
    {
        /// <summary>
        /// Owning component; it supplies the database manager, the host, the owner window for
        /// dialogs and the channel bookkeeping used by every method here.
        /// </summary>
        AssignDatabaseComponent mComponent;

        public AutosarDatabaseLoader(AssignDatabaseComponent component)
        {
            mComponent = component;
        }

        /// <summary>
        /// Assigns the selected network to exactly the channel passed in; bt is used only to build
        /// the network browser client.
        /// </summary>
        public bool OpenDatabase(string filePath, BusType bt, int channel)
        {
            DatabaseInfo dbInfo;
            NetworkBrowserClient client = new NetworkBrowserClient(mComponent, filePath, bt);
            if (TrySelectAndOpenAutosarNetwork(filePath, client, out dbInfo))
            {
                if (AssignDatabaseByDatabaseInfo(dbInfo, channel))
                {
                    mComponent.Host.GetDBManager(DBManagerType.None).TriggerDBChangeNotification();
                    return true;
                }
                // A network opened by this call and refused on the channel is closed again.
                if (dbInfo.ChannelAssignment.GetBitMask() == 0)
                    mComponent.Host.GetDBManager(DBManagerType.None).CloseDatabase(dbInfo.Name);
            }
            return false;
        }

        /// <summary>
        /// Picks the channel itself: first the next free channel, then a newly configured one. Both
        /// lookups use dbInfo.BusType, the bus of the selected network, not bt.
        /// </summary>
        public bool OpenDatabase(string filePath, BusType bt)
        {
            DatabaseInfo dbInfo;
            NetworkBrowserClient client = new NetworkBrowserClient(mComponent, filePath, bt);
            if (TrySelectAndOpenAutosarNetwork(filePath, client, out dbInfo))
            {
                int nextEmptyChannel = mComponent.GetNextAvailableChannel(dbInfo.BusType);
                // A result of 0 or less means no free channel, and the && keeps
                // AssignDatabaseByDatabaseInfo from being called with it.
                if (nextEmptyChannel > 0 && AssignDatabaseByDatabaseInfo(dbInfo, nextEmptyChannel))
                {
                    mComponent.Host.GetDBManager(DBManagerType.None).TriggerDBChangeNotification();
                    return true;
                }

                // Seeded with 1 and passed by ref; the value IncrementConfiguredChannels leaves
                // here is used as the channel number to assign.
                int configuredChannels = 1;
                if (mComponent.IncrementConfiguredChannels(dbInfo.BusType, ref configuredChannels))
                {
                    if (AssignDatabaseByDatabaseInfo(dbInfo, configuredChannels))
                    {
                        mComponent.Host.GetDBManager(DBManagerType.None).TriggerDBChangeNotification();
                        return true;
                    }
                }
                else
                {
                    // The database may already have been opened by the network selection, so it is
                    // closed again when no channel can be added, unless it has channels already.
                    if (dbInfo.ChannelAssignment.GetBitMask() == 0)
                        mComponent.Host.GetDBManager(DBManagerType.None).CloseDatabase(dbInfo.Name);
                    MessageBox.Show(mComponent.Control, TextResources.MSG_OPEN_DB_ERROR_MAX_CHANNELS, TextResources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as the bus-type overload, but the network browser client is built without a
        /// bus type, so the bus comes only from the selected network.
        /// </summary>
        public bool OpenDatabase(string filePath)
        {
            DatabaseInfo dbInfo;
            NetworkBrowserClient client = new NetworkBrowserClient(mComponent, filePath);
            if (TrySelectAndOpenAutosarNetwork(filePath, client, out dbInfo))
            {
                int nextEmptyChannel = mComponent.GetNextAvailableChannel(dbInfo.BusType);
                if (nextEmptyChannel > 0 && AssignDatabaseByDatabaseInfo(dbInfo, nextEmptyChannel))
                {
                    mComponent.Host.GetDBManager(DBManagerType.None).TriggerDBChangeNotification();
                    return true;
                }

                int configuredChannels = 1;
                if (mComponent.IncrementConfiguredChannels(dbInfo.BusType, ref configuredChannels))
                {
                    if (AssignDatabaseByDatabaseInfo(dbInfo, configuredChannels))
                    {
                        mComponent.Host.GetDBManager(DBManagerType.None).TriggerDBChangeNotification();
                        return true;
                    }
                }
                else
                {
                    // A zero channel mask means no channel holds the database, so it is closed
                    // before the maximum-channel warning.
                    if (dbInfo.ChannelAssignment.GetBitMask() == 0)
                        mComponent.Host.GetDBManager(DBManagerType.None).CloseDatabase(dbInfo.Name);
                    MessageBox.Show(mComponent.Control, TextResources.MSG_OPEN_DB_ERROR_MAX_CHANNELS, TextResources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the user selects a network whose database is already open for this
        /// file with the same bus type, or is opened now with result ODR_OK. Callers read dbInfo
        /// only on true; it is null when no network is selected but may be filled on the other
        /// false paths.
        /// </summary>
        private bool TrySelectAndOpenAutosarNetwork(string filePath, NetworkBrowserClient client, out DatabaseInfo dbInfo)
        {
            dbInfo = null;
            if (Utils.GetDatabaseFileType(filePath) == DatabaseFileType.ARXML && Utils.GetDatabaseFileType(filePath) == DatabaseFileType.XML)
            {
                MessageBox.Show(TextResources.MSG_OPEN_DB_ERROR, TextResources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            NetworkBrowserComponent networkBrowser = new NetworkBrowserComponent(client);

            if (networkBrowser.SelectNetwork(mComponent.Control.Handle))
            {
                INetworkItem networkItem = networkBrowser.GetSelectedNetwork();
                // The lookup uses both the network name and the file, so choosing a different
                // network from an already open file leads to a new open.
                dbInfo = Utils.FindDatabase(mComponent.DatabaseManager, networkItem.Name, filePath);
                if (dbInfo == null)
                {
                    dbInfo = new DatabaseInfo();
                    dbInfo.FilePath = filePath;
                    dbInfo.FileType = Utils.GetDatabaseFileType(filePath);
                    dbInfo.Name = "";
                    dbInfo.OriginalName = networkItem.Name;
                    dbInfo.BusType = networkItem.Bus;
                    dbInfo.ChannelAssignment = new ChannelMapping();
                    OpenDatabaseResult ret = mComponent.DatabaseManager.OpenDatabase(dbInfo, false);
                    return (ret == OpenDatabaseResult.ODR_OK);
                }
                else if (dbInfo.BusType == networkItem.Bus)
                {
                    // An existing database is reused only if its bus type equals the selected
                    // network's bus; otherwise control falls through to false.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the channel to the database's mapping and pushes the whole mapping to the manager
        /// by name. A channel the database is already on, or one already holding an AUTOSAR
        /// database of the same bus type, is refused with a warning and the mapping is left
        /// unchanged.
        /// </summary>
        private bool AssignDatabaseByDatabaseInfo(DatabaseInfo dbInfo, int channel)
        {
            if (dbInfo.ChannelAssignment.MatchesChannelNumber((ushort)channel))
            {
                MessageBox.Show(mComponent.Control, TextResources.MSG_DB_ALREADY_OPENED, TextResources.MSG_OPEN_DB_ERROR,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (Utils.ContainsAutosarDatabase(mComponent, channel, dbInfo.BusType))
            {
                MessageBox.Show(mComponent.Control, TextResources.MSG_ASSIGN_AUTOSAR_DB_CONFLICT, TextResources.MSG_OPEN_DB_ERROR,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            dbInfo.ChannelAssignment.AddChannel((ushort)channel);
            return mComponent.DatabaseManager.SetChannelAssignment(dbInfo.Name, dbInfo.ChannelAssignment);
        }
    }
}
