/*
 * Represents one network type in the tree. It holds that type's channel list, supplies its
 * context-menu command and icon, and turns files dropped on it into database loads. The
 * constructor reads the configured and maximum channel counts from the host and creates the
 * configured channels at once; later calls to CreateChannels extend the same list on demand.
 * Dragging and dropping tree items is refused, and only file drops are accepted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Vector.CANalyzer;

namespace Vector.CANalyzer.AssignDB
{
    class Bus : IBusItem
    {
        protected List<IMenuCommand> mCommandList;
        AssignDatabaseComponent mComponent;
        String mName;
        List<IChannelItem> mChannels;
        List<IDatabaseItem> mDatabases;
        BusType mBusType;

        /// <summary>
        /// Both counts are read once in the constructor; CreateChannels checks requests against the
        /// maximum and fills the configured part of the list with Channel objects.
        /// </summary>
        private int         mConfiguredChannels;
        private int         mMaxChannels;


        public AssignDatabaseComponent Component
        {
            get { return mComponent; }
            private set { mComponent = value; }
        }
        /// <summary>
        /// Initializes a new instance of the Bus class.
        /// </summary>
        public Bus(BusType type, AssignDatabaseComponent component)
        {
            Component = component;

            mChannels = new List<IChannelItem>();
            mDatabases = new List<IDatabaseItem>();

            this.Name = Utils.GetBusName(type);
            mBusType = type;

            mCommandList = new List<IMenuCommand>();
            mCommandList.Add(new CmdOpenDatabase4Bus(mComponent, this));

            mConfiguredChannels = mComponent.Application.AssignDBHost.GetConfiguredChannels(mBusType);
            mMaxChannels = mComponent.Application.AssignDBHost.GetMaxChannels(mBusType);
            // A bus with zero configured channels, or more configured than the maximum, starts
            // with an empty list, since CreateChannels returns before adding anything.
            CreateChannels(mConfiguredChannels);

        }

        public string Name
        {
            get { return mName; }
            private set { mName = value; }
        }
        public BusType NetworkType
        {
            get { return mBusType; }
        }


        public List<IChannelItem> GetChannels()
        {
            return mChannels;
        }

        public List<IDatabaseItem> GetDatabases()
        {
            return mDatabases;
        }

        public void IncrementConfiguredChannels()
        {
            mComponent.IncrementConfiguredChannels(this.NetworkType);
        }

        /// <summary>
        /// Returns the 1-based channel, growing the list as needed: configured channels become
        /// Channel objects and any beyond them UnconfiguredChannel objects. E.g. with 2 configured
        /// and a maximum of 4, a request for 4 yields [Channel 1, Channel 2, Unconfigured 3,
        /// Unconfigured 4] and returns the fourth. Later calls reuse existing entries because both
        /// loops start at the current count.
        /// </summary>
        public IChannelItem CreateChannels(int channel)
        {
            if (channel == 0) return null;
            if (channel > mMaxChannels) return null;

            // create configured channels
            for (int i = mChannels.Count; i < mConfiguredChannels; i++)
                mChannels.Add(new Channel(i + 1, this, mComponent));

            for (int i = mChannels.Count; i < channel; i++)
                mChannels.Add(new UnconfiguredChannel(i + 1, this, mComponent));

            return mChannels[channel - 1];
        }


        public PresentableObjectType ObjectType
        {
            get { return PresentableObjectType.BusItem; }
        }


        public bool GetCommands(List<IMenuCommand> commands)
        {
            commands.AddRange(mCommandList);
            return true;
        }

        public void ProcessDefaultCommand()
        {
        }


        public bool SupportsDrag(ref DragDropEffects effects)
        {
            return false;
        }

        public bool IsValidDropTarget(IPresentableObject draggedItem)
        {
            return false;
        }

        public bool IsValidFileDropTarget(string filePath)
        {
            return Utils.SupportsDatabaseFile(filePath, this.NetworkType);
        }

        public bool MoveItem(IPresentableObject draggedItem)
        {
            return false;
        }

        public bool AddItem(IPresentableObject draggedItem)
        {
            return false;
        }

        /// <summary>
        /// The model picks the loader for this bus's network type; a null loader or a failed open
        /// returns false, and only a successful open marks the configuration modified.
        /// </summary>
        public bool DropFile(string filePath)
        {
            IDBLoader dl = mComponent.Model.CreateDatabaseLoader(filePath, this.NetworkType);
            if (dl != null)
                if (dl.OpenDatabase(filePath, this.NetworkType))
                {
                    mComponent.SetModified();
                    return true;
                }
            return false;
        }

        public ITreeViewPresenter Presenter
        {
            get
            {
                String img = "";
                switch (mBusType)
                {
                    case BusType.bus_can: img = DBConst.CAN_NETWORK_PNG; break;
                    case BusType.bus_lin: img = DBConst.LIN_NETWORK_PNG; break;
                    case BusType.bus_most: img = DBConst.MOST_NETWORK_PNG; break;
                    case BusType.bus_j1708: img = DBConst.J1708_NETWORK_PNG; break;
                    case BusType.bus_ethernet: img = DBConst.ETHERNET_NETWORK_PNG; break;
                    case BusType.bus_wlan: img = DBConst.WLAN_NETWORK_PNG; break;
                    case BusType.bus_a429: img = DBConst.A429_NETWORK_PNG; break;
                    case BusType.bus_afdx: img = DBConst.AFDX_NETWORK_PNG; break;
                    case BusType.bus_flexray: img = DBConst.FR_NETWORK_PNG; break;
                    // Network types without an entry, such as J1939 or K-Line, get the default
                    // icon.
                    default: img = DBConst.DEFAULT_NETWORK_PNG; break;
                }
                return new TreeViewItemPresenter(this, this.Name, img, "");
            }
        }


        public void GetDetailViewProperties(List<IGridProperty> propList)
        {
        }
    }
}
