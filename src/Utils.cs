using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

using Vector.COMdbLib;
using Vector.CANalyzer.Database;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// class containing static utils methods
    /// </summary>
    static class Utils
    {
        #region public properties

        /// <summary>
        /// Gets a integer-typed ID to be used for online help functionality.
        /// </summary>
        public static uint HelpID
        {
            get { return 4901u; }
        }

        #endregion

        #region static public methods

        /// <summary>
        /// Method to open a file and folder in Windows explorer
        /// </summary>
        /// <param name="fileName">path of the file to open in explorer</param>
        public static void OpenFileInWindowsExplorer( string fileName )
        {
            try
            {
                // The path is quoted so paths with spaces survive. "/select," opens the containing
                // folder with the file highlighted.
                Process.Start("explorer.exe", "/select,\"" + fileName + "\"");
            }
            catch (ObjectDisposedException )
            {
                // simply do nothing if process already died
            }
            catch( Win32Exception )
            {
                // simply do nothing if explorer cannot be created (out of resources already?)
            }
            catch (ArgumentException)
            {
                // simply do nothing if none of the given pathes can be opened
            }
            catch (InvalidOperationException)
            {
                // simply do nothing if the explorer cannot be started
            }
        }

        /// <summary>
        /// Returns a human readable (language specific) representation of the bus
        /// </summary>
        /// <param name="bt">bus type</param>
        /// <returns>Human readable representative (language specific) of the bus type</returns>
        public static string GetBusName(BusType bt)
        {
            // Bus types with no case here, and any future enum value, come back as "-".
            string busName = "-";
            switch (bt)
            {
                case BusType.bus_beanbus:
                    busName = "BEAN";
                    break;
                case BusType.bus_can:
                    busName = "CAN";
                    break;
                case BusType.bus_flexray:
                    busName = "FlexRay";
                    break;
                case BusType.bus_j1708:
                    busName = "J1708";
                    break;
                case BusType.bus_lin:
                    busName = "LIN";
                    break;
                case BusType.bus_most:
                    busName = "MOST";
                    break;
                case BusType.bus_ttp:
                    busName = "TTCAN";
                    break;
                case BusType.bus_van:
                    busName = "VAN";
                    break;
                case BusType.bus_ethernet:
                    busName = "Ethernet";
                    break;
                case BusType.bus_a429:
                    busName = "A429";
                    break;
                case BusType.bus_afdx:
                    busName = "AFDX";
                    break;
                case BusType.bus_wlan:
                    busName = "Wlan";
                    break;
                case BusType.bus_wildcard:
                    busName = TextResources.TEXT_BUSTYPE_WILDCARD;
                    break;
            }
            return busName;
        }

        /// <summary>
        /// Method to verify correctness of an alias name
        /// </summary>
        /// <param name="name">database name to be checked</param>
        /// <remarks>
        /// The name may not be longer than 32 chars and may only consists of a-z A-Z 0-9 and _.
        /// Whitespaces are not allowed.
        /// </remarks>
        /// <returns>correct true... incorrect: false</returns>
        public static bool IsValidAliasName(string name)
        {
            // Rejects empty names and names over 32 characters. The regex then rejects any
            // character outside letters, digits and underscore. A null name throws here instead of
            // returning false.
            if (name.Length == 0 || name.Length > 32)
            {
                return false;
            }
            return !System.Text.RegularExpressions.Regex.IsMatch(name, "[^a-zA-Z0-9_]+");
        }

        /// <summary>
        /// Determines the type of a database file
        /// </summary>
        /// <param name="fileName">file to check</param>
        /// <returns>determined file type</returns>
        public static DatabaseFileType GetDatabaseFileType(string fileName)
        {
            // The extension check ignores case, so "A.DBC" is treated as DBC. Anything that is not
            // one of these five extensions is Unknown and is never supported by
            // SupportsDatabaseFile.
            if (fileName.ToLower().EndsWith(DBConst.FILE_EXTENSION_DBC)) return DatabaseFileType.DBC;
            if (fileName.ToLower().EndsWith(DBConst.FILE_EXTENSION_XML)) return DatabaseFileType.XML;
            if (fileName.ToLower().EndsWith(DBConst.FILE_EXTENSION_ARXML)) return DatabaseFileType.ARXML;
            if (fileName.ToLower().EndsWith(DBConst.FILE_EXTENSION_LDF)) return DatabaseFileType.LDF;
            if (fileName.ToLower().EndsWith(".ncf")) return DatabaseFileType.NCF;

            return DatabaseFileType.Unknown;
        }

        /// <summary>
        /// Determines if the Assign DB panel supports a certain file type
        /// for specific bus network.
        /// </summary>
        /// <param name="fileName">file to be checked</param>
        /// <param name="bt">bus network to be checked</param>
        /// <returns>true, if supported.</returns>
        public static bool SupportsDatabaseFile(string fileName, BusType bt)
        {
            bool retVal = false;
            DatabaseFileType type = GetDatabaseFileType(fileName);
            // This table decides which file extensions each bus accepts. For example, LDF only for
            // LIN and ARXML only for CAN, FlexRay and Ethernet. Bus types with no case here accept
            // nothing.
            switch(bt)
            {
                case BusType.bus_beanbus:
                case BusType.bus_a429:
                case BusType.bus_afdx:
                    retVal = type == DatabaseFileType.DBC;
                    break;
                case BusType.bus_can:
                case BusType.bus_flexray:
                case BusType.bus_ethernet:
                    retVal =    type == DatabaseFileType.DBC 
                             || type == DatabaseFileType.XML
                             || type == DatabaseFileType.ARXML;
                    break;
                case BusType.bus_wlan:
                    retVal =    type == DatabaseFileType.DBC
                            || type == DatabaseFileType.XML;
                    break;

                case BusType.bus_j1708:
                    retVal = type == DatabaseFileType.DBC;
                    break;
                case BusType.bus_lin:
                    retVal = type == DatabaseFileType.DBC 
                             || type == DatabaseFileType.LDF;
                    break;
                case BusType.bus_most:
                    retVal = type == DatabaseFileType.DBC || type == DatabaseFileType.XML;
                    break;
                case BusType.bus_ttp:
                    retVal = type == DatabaseFileType.DBC;
                    break;
                case BusType.bus_van:
                    retVal = type == DatabaseFileType.DBC;
                    break;
                case BusType.bus_wildcard:
                    retVal = type == DatabaseFileType.DBC;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Method to retrieve the bus types that are supported by the assign DB component
        /// </summary>
        /// <param name="host">host object through which this component runs</param>
        /// <returns>list of supported bus types</returns>
        public static List<BusType> GetSupportedBusTypes(IAssignDBHost host)
        {
            List<BusType> lst = new List<BusType>();
            // Walks every BusType enum value, so the result order follows the enum, filtered by
            // what the host reports as available.
            foreach( BusType bt in Enum.GetValues(typeof(BusType)))
            {
                if (host.IsBusTypeAvailable(bt))
                {
                    lst.Add(bt);
                }
            }
            return lst;
        }

        /// <summary>
        /// Finds a database by the file path.
        /// Note: This is only unique if the database type is FIBEX or DBC!
        /// For CANdb or LDF this will find a first match of all the linked channel databases!
        /// </summary>
        /// <param name="mgr">db manager object</param>
        /// <param name="filePath">file path of the database</param>
        /// <returns></returns>
        public static DatabaseInfo FindDatabase(Vector.CANalyzer.Database.IDatabaseManager mgr, string filePath)
        {
            // Returns the first path match, compared exactly and case-sensitively. For files
            // holding several linked networks this may not be the wanted entry.
            foreach (DatabaseInfo dbInfo in mgr.GetDatabases())
            {
                if (dbInfo.FilePath == filePath)
                {
                    return dbInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a LDF/DBC database by the file path and the name of its channel definition within the file.
        /// </summary>
        /// <param name="mgr">db manager object</param>
        /// <param name="filePath">file path of the database</param>
        /// <returns></returns>
        public static DatabaseInfo FindDatabase(Vector.CANalyzer.Database.IDatabaseManager mgr, string origName, string filePath)
        {
            // Matches on both the original network name and the path, so entries from the same
            // file can be told apart.
            foreach (DatabaseInfo dbInfo in mgr.GetDatabases())
            {
                if ((dbInfo.FilePath == filePath)
                    && (dbInfo.OriginalName == origName))
                {
                    return dbInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the count of assigned LIN channel databases for a specific channel
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public static int GetCountOfAssignedLINDatabases(IChannelItem channel)
        {
            // Counts only databases whose own network type is LIN. Callers use a nonzero count to
            // enforce one LIN database per channel.
            int count = 0;
            foreach (IDatabaseItem db in channel.GetDatabases())
            {
                if (db.Database.NetworkType == BusType.bus_lin)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Checks whether a given CANdb file is in its internal structure a LIN network database
        /// </summary>
        /// <param name="fileName">file name to check</param>
        /// <returns></returns>
        public static bool IsLINDBCNetwork(string fileName)
        {
            bool retVal = false;
            // Opens the file with a separate COMdbLib manager only to inspect it. The database is
            // closed again only when the open succeeded.
            IDBManager dbMgr = COMdbLibModule.CreateDBManager();
            Vector.COMdbLib.IDatabase db = null;
            if (OpenDatabaseResult.ODR_OK == dbMgr.OpenDatabase(fileName, out db))
            {
                if (db.DBNetwork != null)
                {
                    ILINBus lin = db.DBNetwork as ILINBus;
                    retVal = lin != null;
                }
                dbMgr.CloseDatabase(db);
            }
            return retVal;
        }

        /// <summary>
        /// Replaces a database with a new one
        /// </summary>
        /// <param name="component">the component object</param>
        /// <param name="oldDb">the old database</param>
        /// <param name="filePath">file path of the new database</param>
        /// <param name="networkName">name of the new database</param>
        /// <returns></returns>
        public static bool ReplaceDatabase(AssignDatabaseComponent component, IDatabaseItem oldDb, string filePath, string networkName)
        {
            // The file type is checked against the old database's bus before anything is changed,
            // so a mismatch leaves all assignments untouched.
            if (!Utils.SupportsDatabaseFile(filePath, oldDb.Database.NetworkType))
            {
                MessageBox.Show(TextResources.MSG_REPLACE_DB_MISMATCHED_FILETYPE, TextResources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error );
                return false;
            }

            // A network name means an entry inside a multi-network file, so the lookup needs both
            // name and path. Without one, a path match is enough.
            DatabaseInfo dbInfo = string.IsNullOrEmpty(networkName) ?  Utils.FindDatabase(component.DatabaseManager, filePath) : Utils.FindDatabase(component.DatabaseManager, networkName, filePath);
            if (dbInfo != null)
            {
                // The new file is already open on this channel, so replacing would assign it
                // twice.
                if (dbInfo.ChannelAssignment.MatchesChannelNumber((ushort)oldDb.Channel.ChannelNumber))
                {
                    // 'new' database is already assigned
                    // let's not replace anything
                    MessageBox.Show(component.Control, TextResources.MSG_DB_ALREADY_OPENED, TextResources.MSG_OPEN_DB_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                else
                {
                    // When the old database is linked to several channels, only this channel is
                    // removed from it. When it serves this channel alone, it is closed outright.
                    if (!oldDb.Database.ChannelAssignment.IsSingleChannel())
                    {
                        DatabaseInfo oldLinkedDbInfo = string.IsNullOrEmpty(networkName) ? Utils.FindDatabase(component.DatabaseManager, oldDb.Database.FileName) : Utils.FindDatabase(component.DatabaseManager, oldDb.Database.OriginalName, oldDb.Database.FileName);
                        if (oldLinkedDbInfo != null)
                        {
                            // remove channel from the existing database assignment that is going to be replaced
                            oldLinkedDbInfo.ChannelAssignment.RemoveChannel((ushort)(oldDb.Channel.ChannelNumber));
                            // and set the new assignment
                            component.DatabaseManager.SetChannelAssignment(oldLinkedDbInfo.Name, oldLinkedDbInfo.ChannelAssignment);
                        }
                    }
                    else
                    {
                        // ... someone else already uses it
                        // close and remove the old one
                        component.DatabaseManager.CloseDatabase(oldDb.Database.Name);
                    }

                    // The already-open database is extended by this channel instead of being
                    // opened a second time.
                    dbInfo.ChannelAssignment.AddChannel((ushort)(oldDb.Channel.ChannelNumber));
                    component.DatabaseManager.SetChannelAssignment(dbInfo.Name, dbInfo.ChannelAssignment);

                    component.TriggerDBChangedNotification();
                    component.SetModified();
                }
                return true;
            }

            // this database is not known -> create it...
            DatabaseFileType fileType = Utils.GetDatabaseFileType(filePath);
            // The file is not open yet, so a new entry is built whose only channel is the old
            // database's channel.
            dbInfo = new DatabaseInfo();
            dbInfo.FilePath = filePath;
            dbInfo.FileType = fileType;
            dbInfo.Name = networkName;
            dbInfo.OriginalName = networkName;
            dbInfo.BusType = oldDb.Database.NetworkType;
            dbInfo.ChannelAssignment = new ChannelMapping();
            dbInfo.ChannelAssignment.AddChannel((ushort)(oldDb.Channel.ChannelNumber));
            // Nothing from the old assignment has been touched yet, so a failed open leaves the
            // old database in place.
            OpenDatabaseResult result = component.DatabaseManager.OpenDatabase(dbInfo, false);
            if (result != OpenDatabaseResult.ODR_OK)
            {
                return false;
            }

            // check if database is really of right type
            BusType busType = component.DatabaseManager.GetDatabaseProtocol(dbInfo.Name);
            // The protocol reported after opening is trusted over the assumed bus type. On a
            // mismatch the newly opened database is closed again, so no stray entry remains.
            dbInfo.BusType = busType;
            if (busType != oldDb.Database.NetworkType)
            {
                MessageBox.Show(TextResources.MSG_ERROR_REPLACE_DB_TYPE_MISMATCHED, TextResources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                component.DatabaseManager.CloseDatabase(dbInfo.Name);
                return false;
            }

            // With several channels, only this channel is detached from the old database, and the
            // new database keeps its own assignment. With one channel, the old entry is swapped in
            // place.
            if (!oldDb.Database.ChannelAssignment.IsSingleChannel())
            {
                DatabaseInfo oldLinkedDbInfo = Utils.FindDatabase(component.DatabaseManager, oldDb.Database.OriginalName, oldDb.Database.FileName);
                if (oldLinkedDbInfo != null)
                {
                    // remove channel from the existing database assignment that is going to be replaced
                    oldLinkedDbInfo.ChannelAssignment.RemoveChannel((ushort)(oldDb.Channel.ChannelNumber));
                    // and set the new assignment
                    component.DatabaseManager.SetChannelAssignment(oldLinkedDbInfo.Name, oldLinkedDbInfo.ChannelAssignment);
                    component.TriggerDBChangedNotification();
                }
            }
            else
            {
                // ... replace it !
                component.DatabaseManager.ReplaceDatabase(oldDb.Database.Name, dbInfo);
            }
            component.SetModified();          
            return true;
        }

        /// <summary>
        /// Reports whether any database of bus type bt that is assigned to this channel number was
        /// registered as an ARXML file.
        /// </summary>
        public static bool ContainsAutosarDatabase(AssignDatabaseComponent component, int channel, BusType bt)
        {
            bool haveAutosar = false;
            foreach (DatabaseInfo dbInfo in component.GetDatabases(bt))
            {
                if (dbInfo.ChannelAssignment.MatchesChannelNumber((ushort)channel))
                {
                    if (dbInfo.FileType == DatabaseFileType.ARXML)
                    {
                        haveAutosar = true;
                        break;
                    }
                }
            }
            return haveAutosar;
        }

        /// <summary>
        /// Unlike the overload above, this checks the file name extension of the channel's items,
        /// not the stored file type.
        /// </summary>
        public static bool ContainsAutosarDatabase(AssignDatabaseComponent component, IChannelItem channelItem)
        {
            bool haveAutosar = false;
            foreach (IDatabaseItem dbItem in channelItem.GetDatabases())
            {
                if (GetDatabaseFileType(dbItem.Database.FileName) == DatabaseFileType.ARXML)
                {
                    haveAutosar = true;
                    break;
                }
            }
            return haveAutosar;
        }
        #endregion
    }
}
