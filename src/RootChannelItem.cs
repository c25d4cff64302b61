/*
 * Top node of the channel tree: it holds the list of buses and handles drops onto the root. A
 * dropped database item gets a fresh channel on its own network type. The component adds that
 * channel and reports its number, and the item is then moved or copied onto it. A dropped file is
 * accepted when any bus type the host supports can read it, and it is opened through a loader
 * built from the file path alone. The bus list starts empty and is only filled through the list
 * that Buses and GetBuses return.
 */
using Vector.CANalyzer.NetworkBrowser;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Static root view item matching the root channel item in the channel configuration view.
    /// This root view item mainly defines the drag and drop behavior. The Channel configuration
    /// itself cannot be influenced by drag and drop gestures in the master view.
    /// </summary>
    class RootChannelItem : IRootChannelItem
    {
        #region private members

        /// <summary>
        /// Both Buses and GetBuses hand out this same list object, so changes made through either
        /// are visible here.
        /// </summary>
        private List<IBusItem> mBusSet;
        private AssignDatabaseComponent mComponent;

        #endregion

        #region public methods

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="comp">The parent component</param>
        public RootChannelItem(AssignDatabaseComponent comp)
        {
            mComponent = comp;
            mBusSet = new List<IBusItem>();
        }

        /// <summary>
        /// Get a list of all database items that are mapped to any channel 
        /// in any bus type. 
        /// </summary>
        /// <returns></returns>
        public List<IDatabaseItem> GetDatabases()
        {
            // Collects databases in bus order and then channel order, appending each channel's
            // list as it stands.
            List<IDatabaseItem> retVal = new List<IDatabaseItem>();
            foreach (IBusItem bus in mBusSet)
            {
                foreach( IChannelItem channel in bus.GetChannels() )
                {
                    retVal.AddRange(channel.GetDatabases());
                }
            }
            return retVal;
        }

        public bool BusTypeAvailable(BusType busType)
        {
            foreach (IBusItem bus in mBusSet)
            {
                // Returns at the first bus with a matching network type.
                if (bus.NetworkType == busType) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Empties each channel's database list, then each bus's channel and database lists, and
        /// then the bus list. The inner lists are cleared first, while they can still be reached
        /// through the buses.
        /// </summary>
        public void Clear()
        {
            foreach (IBusItem bus in mBusSet)
            {
                foreach (IChannelItem channel in bus.GetChannels())
                {
                    channel.GetDatabases().Clear();
                }
                bus.GetChannels().Clear();
                bus.GetDatabases().Clear();
            }
            mBusSet.Clear();
        }
        #endregion

        #region IRootChannelItem Members

        public string Name
        {
            get 
            {
                return TextResources.TEXT_CHANNELS;
            }
        }

        public List<IBusItem> Buses
        {
            get
            {
                return mBusSet;
            }
        }

        public List<IBusItem> GetBuses()
        {
            return mBusSet;
        }

        public IBusItem GetBus(BusType busType)
        {
            foreach (IBusItem bus in mBusSet)
            {
                // Returns the first bus of that type, or null when no bus of that type is in the
                // list.
                if (bus.NetworkType == busType) { return bus; }
            }
            return null;
        }

        #endregion

        #region IPresentableObject Members

        public PresentableObjectType ObjectType
        {
            get { return PresentableObjectType.RootItem; }
        }

        public bool GetCommands(List<IMenuCommand> commands)
        {
            // The root's context menu offers only the generic open command.
            commands.Add(new CmdOpenDatabase(mComponent));

            return true;
        }

        public void ProcessDefaultCommand()
        {
        }

        public bool SupportsDrag(ref DragDropEffects effects)
        {
            // The root cannot be dragged.
            return false;
        }

        public bool IsValidDropTarget(IPresentableObject draggedItem)
        {
            // only accept database items here.
            IDatabaseItem draggedDB = draggedItem as IDatabaseItem;
            if( draggedDB == null ) { return false; }
            return true;
        }

        public bool IsValidFileDropTarget(string filePath)
        {
            // A file is accepted as soon as one host-supported bus type supports it, and the
            // search stops there.
            List<BusType> busses = Utils.GetSupportedBusTypes(mComponent.Host);            
            foreach (BusType type in busses)
            {
                if (Utils.SupportsDatabaseFile(filePath, type))
	            {
                    return true;
	            }
            }
            return false;
        }

        public bool MoveItem(IPresentableObject draggedItem)
        {
            IDatabaseItem draggedDB = draggedItem as IDatabaseItem;
            if (draggedDB == null) { return false; }

            // The 1 is only an initial value; IncrementConfiguredChannels writes back the new
            // channel's number. Channel numbers count from 1, so a returned 3 selects
            // GetChannels()[2].
            int newChannelNr = 1;
            if (mComponent.IncrementConfiguredChannels(draggedDB.Database.NetworkType, ref newChannelNr))
            {
                IChannelItem channel = GetBus(draggedDB.Database.NetworkType).GetChannels()[newChannelNr - 1];
                // A move drops the database's earlier channel mapping in favour of the new
                // channel.
                return draggedDB.Move2Channel(channel);
            }

            return false;
        }

        public bool AddItem(IPresentableObject draggedItem)
        {
            IDatabaseItem draggedDB = draggedItem as IDatabaseItem;
            if (draggedDB == null) { return false; }

            int newChannelNr = 1;
            if (mComponent.IncrementConfiguredChannels(draggedDB.Database.NetworkType, ref newChannelNr))
            {
                IChannelItem channel = GetBus(draggedDB.Database.NetworkType).GetChannels()[newChannelNr - 1];
                // Unlike MoveItem, Add2Channel keeps the existing mappings and adds the new
                // channel to them.
                return draggedDB.Add2Channel(channel);
            }
            
            return false;
        }

        public bool DropFile(string filePath)
        {
            // The loader is chosen from the path alone, with no bus type or channel given.
            IDBLoader loader = mComponent.Model.CreateDatabaseLoader(filePath);
            if (loader != null && loader.OpenDatabase(filePath))
            {
                mComponent.SetModified();
                return true;
            }
            
            return false;
        }

        #endregion

        #region ITreeViewItem Members

        public ITreeViewPresenter Presenter
        {
            get
            {
                // A new presenter is built on each read, with fixed text and icon and an empty
                // description.
                return new TreeViewItemPresenter(this, TextResources.TEXT_CHANNELS, DBConst.CAN_CHANNEL_PNG, "");
            }
        }
        #endregion

        #region IDetailViewItem Members

        /// <summary>
        /// The root adds no properties to the detail view.
        /// </summary>
        public void GetDetailViewProperties(List<IGridProperty> propList)
        {
        }

        #endregion
    }
}
