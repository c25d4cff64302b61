/*
 * Holds the string constants the component shares. The file extensions of the database formats it
 * recognises come first. After them come image file names for tree icons of databases, networks
 * and channels, grouped by bus type.
 */
namespace Vector.CANalyzer.AssignDB
{
    public static class DBConst
    {
        /// <summary>
        /// Each extension includes the leading dot, the same form that Path.GetExtension returns.
        /// </summary>
        public const string FILE_EXTENSION_LDF = ".ldf";
        public const string FILE_EXTENSION_DBC = ".dbc";
        public const string FILE_EXTENSION_XML = ".xml";
        public const string FILE_EXTENSION_ARXML = ".arxml";
        /// <summary>
        /// Database images come in pairs for each bus and file format: a plain name and a name with
        /// a Linked suffix.
        /// </summary>
        public const string FR_DB_XML_PNG = "databaseFRXML.png";
        public const string FR_DB_XML_LINKED_PNG = "databaseFRXMLLinked.png";
        public const string CAN_DB_DBC_PNG = "databaseCANDBC.png";
        public const string CAN_DB_DBC_LINKED_PNG = "databaseCANDBCLinked.png";
        public const string CAN_DB_XML_PNG = "databaseCANXML.png";
        public const string CAN_DB_XML_LINKED_PNG = "databaseCANXMLLinked.png";
        public const string MOST_DB_DBC_PNG = "databaseMOSTDBC.png";
        public const string MOST_DB_DBC_LINKED_PNG = "databaseMOSTDBCLinked.png";
        public const string MOST_DB_XML_PNG = "databaseMOSTXML.png";
        public const string MOST_DB_XML_LINKED_PNG = "databaseMOSTXMLLinked.png";
        public const string LIN_DB_DBC_PNG = "databaseLINDBC.png";
        public const string LIN_DB_DBC_LINKED_PNG = "databaseLINDBCLinked.png";
        /// <summary>
        /// LIN is the only bus with an LDF image pair, matching the LDF extension above.
        /// </summary>
        public const string LIN_DB_LDF_PNG = "databaseLINLDF.png";
        public const string LIN_DB_LDF_LINKED_PNG = "databaseLINLDFLinked.png";
        public const string ETHERNET_DB_DBC_PNG = "databaseEthernetDBC.png";
        public const string ETHERNET_DB_DBC_LINKED_PNG = "databaseEthernetDBCLinked.png";
        public const string ETHERNET_DB_XML_PNG = "databaseEthernetXML.png";
        public const string ETHERNET_DB_XML_LINKED_PNG = "databaseEthernetXMLLinked.png";
        public const string WLAN_DB_DBC_PNG = "databaseWlanDBC.png";
        public const string WLAN_DB_DBC_LINKED_PNG = "databaseWlanDBCLinked.png";
        public const string WLAN_DB_XML_PNG = "databaseWlanXML.png";
        public const string WLAN_DB_XML_LINKED_PNG = "databaseWlanXMLLinked.png";
        /// <summary>
        /// Network images, one per bus type, plus a default.
        /// </summary>
        public const string FR_NETWORK_PNG = "networkFR.png";
        /// <summary>
        /// The CAN network and channel images carry no bus prefix, unlike every other bus.
        /// </summary>
        public const string CAN_NETWORK_PNG = "Network.png";
        public const string MOST_NETWORK_PNG = "networkMOST.png";
        public const string LIN_NETWORK_PNG = "networkLIN.png";
        public const string ETHERNET_NETWORK_PNG = "networkEthernet.png";
        public const string WLAN_NETWORK_PNG = "networkWlan.png";
        public const string DEFAULT_NETWORK_PNG = "networkDefault.png";
        public const string J1708_NETWORK_PNG = "networkJ1708.png";
        public const string AFDX_NETWORK_PNG = "networkAFDX.png";
        public const string A429_NETWORK_PNG = "networkA429.png";

        /// <summary>
        /// Channel images follow the same per-bus pattern as the network images.
        /// </summary>
        public const string FR_CHANNEL_PNG = "channelFR.png";
        public const string CAN_CHANNEL_PNG = "Channel.png";
        public const string MOST_CHANNEL_PNG = "channelMOST.png";
        public const string LIN_CHANNEL_PNG = "channelLIN.png";
        public const string ETHERNET_CHANNEL_PNG = "channelEthernet.png";
        public const string WLAN_CHANNEL_PNG = "channelWlan.png";
        public const string DEFAULT_CHANNEL_PNG = "channelDefault.png";
        /// <summary>
        /// The disabled image is not tied to any bus type.
        /// </summary>
        public const string DISABLED_CHANNEL_PNG = "ChannelDisabled.png";
        public const string J1708_CHANNEL_PNG = "channelJ1708.png";
        public const string AFDX_CHANNEL_PNG = "channelAFDX.png";
        public const string A429_CHANNEL_PNG = "channelA429.png";
    }
}
