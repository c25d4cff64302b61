/*
 * Gives the network browser dialog the file to browse, the bus types whose networks it may list,
 * and a help action that opens the component's help topic; all three are fixed when the client is
 * built.
 */
using System.Collections.Generic;
using Vector.CANalyzer.NetworkBrowser;
using Vector.CANalyzer;

namespace Vector.CANalyzer.AssignDB
{
    internal class NetworkBrowserClient : INetworkBrowserClient
    {
        private AssignDatabaseComponent mComponent;
        private string mFilePath;
        private List<BusType> mBusTypes;

        /// <summary>
        /// Lists networks of one bus type only, as the FIBEX loader and the FlexRay replace action
        /// require.
        /// </summary>
        public NetworkBrowserClient(AssignDatabaseComponent component, string filePath, BusType bt)
        {
            mComponent = component;
            mFilePath = filePath;
            mBusTypes = new List<BusType>();
            mBusTypes.Add(bt);
        }

        /// <summary>
        /// Without a bus type, CAN and FlexRay networks are both offered.
        /// </summary>
        public NetworkBrowserClient(AssignDatabaseComponent component, string filePath)
        {
            mComponent = component;
            mFilePath = filePath;
            mBusTypes = new List<BusType>();
            mBusTypes.Add(BusType.bus_can);
            mBusTypes.Add(BusType.bus_flexray);
        }

        public List<BusType> GetBusTypes()
        {
            // Returns the stored list itself, so changes made by a caller change this client's
            // list.
            return mBusTypes;
        }

        public string GetFilePath()
        {
            return mFilePath;
        }

        public void ShowHelp()
        {
            mComponent.Application.ShowHelp(Utils.HelpID);
        }
    }
}
