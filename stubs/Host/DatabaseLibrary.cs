// Stand-in of the host's database library, file scanner, database utilities and network
// browser: what the panel calls of them, answered from the database files themselves. A DBC
// names its bus in its BA_ "BusType" line, an LDF is LIN, an XML file's networks are its
// AUTOSAR *-CLUSTER or FIBEX CLUSTER elements. Not the host itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Vector.CANalyzer;
using Vector.CANalyzer.BasicTypes;
using Vector.CANalyzer.Database;
using Vector.CANalyzer.DatabaseUtils;

namespace Vector.COMdbLib
{
    public enum DatabaseFileType
    {
        Unknown,
        DBC,
        LDF,
        XML,
        ARXML,
        NCF,
    }

    public enum OpenDatabaseResult
    {
        ODR_OK,
        ODR_FILE_NOT_FOUND,
    }

    public interface IDatabase
    {
        object DBNetwork { get; }
    }

    public interface ILINBus
    {
    }

    public interface IDBManager
    {
        OpenDatabaseResult OpenDatabase(string fileName, out IDatabase database);
        void CloseDatabase(IDatabase database);
    }

    public static class COMdbLibModule
    {
        public static IDBManager CreateDBManager()
        {
            return new DBManager();
        }

        private class DBManager : IDBManager
        {
            public OpenDatabaseResult OpenDatabase(string fileName, out IDatabase database)
            {
                database = null;
                if (!File.Exists(fileName))
                {
                    return OpenDatabaseResult.ODR_FILE_NOT_FOUND;
                }
                BusType bus = DatabaseFile.GetProtocol(fileName, null);
                database = new LibDatabase(bus == BusType.bus_lin ? new LINBus() : new object());
                return OpenDatabaseResult.ODR_OK;
            }

            public void CloseDatabase(IDatabase database)
            {
            }
        }

        private class LibDatabase : IDatabase
        {
            public LibDatabase(object network)
            {
                DBNetwork = network;
            }

            public object DBNetwork { get; private set; }
        }

        private class LINBus : ILINBus
        {
        }
    }
}

namespace Vector.CANalyzer.BasicTypes
{
    /// <summary>
    /// Reads what the stand-ins need from a database file.
    /// </summary>
    public static class DatabaseFile
    {
        private static readonly Regex DbcBusType = new Regex("^\\s*BA_\\s+\"BusType\"\\s+\"([^\"]*)\"\\s*;", RegexOptions.Multiline);

        /// <summary>
        /// The bus a name stands for; bus_wildcard for none.
        /// </summary>
        public static BusType ParseBus(string name)
        {
            switch (name.Trim().ToUpperInvariant())
            {
                case "CAN": case "CAN FD": case "CANFD": return BusType.bus_can;
                case "LIN": return BusType.bus_lin;
                case "FLEXRAY": return BusType.bus_flexray;
                case "MOST": return BusType.bus_most;
                case "ETHERNET": return BusType.bus_ethernet;
                case "WLAN": return BusType.bus_wlan;
                case "J1708": return BusType.bus_j1708;
                case "A429": return BusType.bus_a429;
                case "AFDX": return BusType.bus_afdx;
                default: return BusType.bus_wildcard;
            }
        }

        /// <summary>
        /// The root element's name of an XML file, or null when it is none.
        /// </summary>
        public static string GetXmlRoot(string filePath)
        {
            try
            {
                return XDocument.Load(filePath).Root.Name.LocalName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The networks of an XML file as (name, bus) pairs, in file order.
        /// </summary>
        public static List<KeyValuePair<string, BusType>> GetNetworks(string filePath)
        {
            List<KeyValuePair<string, BusType>> networks = new List<KeyValuePair<string, BusType>>();
            XDocument doc;
            try
            {
                doc = XDocument.Load(filePath);
            }
            catch (Exception)
            {
                return networks;
            }
            bool autosar = doc.Root.Name.LocalName == "AUTOSAR";
            foreach (XElement element in doc.Descendants())
            {
                string name = element.Name.LocalName;
                BusType bus;
                if (autosar && name.EndsWith("-CLUSTER"))
                {
                    bus = ParseBus(name.Substring(0, name.Length - "-CLUSTER".Length));
                }
                else if (!autosar && name == "CLUSTER")
                {
                    XElement protocol = element.Descendants().FirstOrDefault(e => e.Name.LocalName == "PROTOCOL");
                    bus = protocol == null ? BusType.bus_wildcard : ParseBus(protocol.Value);
                }
                else
                {
                    continue;
                }
                XElement shortName = element.Elements().FirstOrDefault(e => e.Name.LocalName == "SHORT-NAME");
                if (shortName != null && bus != BusType.bus_wildcard)
                {
                    networks.Add(new KeyValuePair<string, BusType>(shortName.Value.Trim(), bus));
                }
            }
            return networks;
        }

        /// <summary>
        /// The bus of a database file: a DBC's BusType line, LIN for an LDF, the bus of the named
        /// (else the first) network of an XML file; bus_wildcard where the file names none.
        /// </summary>
        public static BusType GetProtocol(string filePath, string networkName)
        {
            string extension = Path.GetExtension(filePath).ToLowerInvariant();
            if (extension == ".dbc")
            {
                Match match = DbcBusType.Match(File.ReadAllText(filePath));
                return match.Success ? ParseBus(match.Groups[1].Value) : BusType.bus_wildcard;
            }
            if (extension == ".ldf")
            {
                return BusType.bus_lin;
            }
            foreach (KeyValuePair<string, BusType> network in GetNetworks(filePath))
            {
                if (string.IsNullOrEmpty(networkName) || network.Key == networkName)
                {
                    return network.Value;
                }
            }
            return BusType.bus_wildcard;
        }
    }

    public enum XMLFileType
    {
        XMLFT_UNKNOWN,
        XMLFT_FIBEX3,
        XMLFT_AUTOSAR,
    }

    public class FileScanner
    {
        private string mFilePath;

        public FileScanner(string filePath)
        {
            mFilePath = filePath;
        }

        /// <summary>
        /// FIBEX 3 for a FIBEX root element, AUTOSAR for an AUTOSAR one, else unknown.
        /// </summary>
        public XMLFileType GetXMLFileType()
        {
            string root = DatabaseFile.GetXmlRoot(mFilePath);
            if (root == "FIBEX")
            {
                return XMLFileType.XMLFT_FIBEX3;
            }
            return root == "AUTOSAR" ? XMLFileType.XMLFT_AUTOSAR : XMLFileType.XMLFT_UNKNOWN;
        }
    }
}

namespace Vector.CANalyzer.DatabaseUtils
{
    public class ApplicationChannel
    {
        public ApplicationChannel(uint channel, BusType bt)
        {
            Channel = channel;
            BusType = bt;
        }

        public uint Channel { get; private set; }
        public BusType BusType { get; private set; }
    }

    public interface IDBNetwork
    {
    }

    /// <summary>
    /// Gives the networks of the open databases, from both database managers.
    /// </summary>
    public class DBLibManager : IDisposable
    {
        private ApplicationDatabase mDatabase;

        public DBLibManager(IApplicationDatabase database)
        {
            mDatabase = (ApplicationDatabase)database;
        }

        /// <summary>
        /// One network per open database of the channel's bus type assigned to its number.
        /// </summary>
        public IEnumerable<IDBNetwork> GetAllNetworks(ApplicationChannel channel)
        {
            List<IDBNetwork> networks = new List<IDBNetwork>();
            foreach (DatabaseManager manager in mDatabase.Managers)
            {
                foreach (DatabaseInfo dbInfo in manager.GetDatabases())
                {
                    if (dbInfo.BusType == channel.BusType && dbInfo.ChannelAssignment.MatchesChannelNumber((ushort)channel.Channel))
                    {
                        networks.Add(new DBNetwork());
                    }
                }
            }
            return networks;
        }

        public void Dispose()
        {
        }

        private class DBNetwork : IDBNetwork
        {
        }
    }
}

namespace Vector.CANalyzer.NetworkBrowser
{
    public interface INetworkBrowserClient
    {
        List<BusType> GetBusTypes();
        string GetFilePath();
        void ShowHelp();
    }

    public interface INetworkItem
    {
        string Name { get; }
        BusType Bus { get; }
    }

    /// <summary>
    /// Plain stand-in of the host's network selection dialog: it selects the file's first network
    /// whose bus is one the client accepts.
    /// </summary>
    public class NetworkBrowserComponent
    {
        private INetworkBrowserClient mClient;
        private INetworkItem mSelected;

        public NetworkBrowserComponent(INetworkBrowserClient client)
        {
            mClient = client;
        }

        public bool SelectNetwork(IntPtr owner)
        {
            foreach (KeyValuePair<string, BusType> network in DatabaseFile.GetNetworks(mClient.GetFilePath()))
            {
                if (mClient.GetBusTypes().Contains(network.Value))
                {
                    mSelected = new NetworkItem(network.Key, network.Value);
                    return true;
                }
            }
            return false;
        }

        public INetworkItem GetSelectedNetwork()
        {
            return mSelected;
        }

        private class NetworkItem : INetworkItem
        {
            public NetworkItem(string name, BusType bus)
            {
                Name = name;
                Bus = bus;
            }

            public string Name { get; private set; }
            public BusType Bus { get; private set; }
        }
    }
}
