/*
 * Represents one physical channel of a bus as a tree node that databases can be dropped onto. The
 * constructor starts an empty list of database items, and GetDatabases hands out that same list,
 * so other code fills it and this class and Utils read it back. A drag-and-drop goes in two steps:
 * IsValidDropTarget or IsValidFileDropTarget decides whether the drop is allowed. Then MoveItem or
 * AddItem hands the database item its own Move2Channel or Add2Channel, while DropFile opens the
 * file through a loader from the component's model. Presenter builds a new node description each
 * time it is read, with the icon chosen by bus type.
 */
using System.Collections.Generic;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Represents a channel item in the tree view of the assign DB panel.
    /// A Channel item in physically referring to a physical channel, unlike the
    /// UnconfiguredChannel which is only a placeholder.
    /// </summary>
    class Channel : IChannelItem, IPresentableObject
    {
        /// <summary>
        /// Channel number shown in the node text and passed to the loader when a file is dropped.
        /// </summary>
        private int mNumber;
        private IBusItem mBus;
        /// <summary>
        /// Live list returned by GetDatabases; Utils.GetCountOfAssignedLINDatabases counts over it
        /// to enforce the LIN rule.
        /// </summary>
        private List<IDatabaseItem> mDatabases;
        private AssignDatabaseComponent mComponent;

        public Channel(int number, IBusItem b, AssignDatabaseComponent component)
        {
            mNumber = number;
            mBus = b;
            mComponent = component;
            mDatabases = new List<IDatabaseItem>();
        }

        #region IPresentableObject Members

        public PresentableObjectType ObjectType
        {
            get { return PresentableObjectType.ChannelItem; }
        }

        /// <summary>
        /// Adds the two channel-level menu commands and reports that commands were supplied.
        /// </summary>
        public bool GetCommands(List<IMenuCommand> commands)
        {
            commands.Add(new CmdOpenDatabase4Channel(this, mComponent));
            commands.Add(new CmdCloseAllChannelDatabases(this, mComponent));
            return true;
        }

        /// <summary>
        /// A channel node has no default action.
        /// </summary>
        public void ProcessDefaultCommand()
        {
        }

        /// <summary>
        /// Channels cannot be dragged themselves; effects is left untouched.
        /// </summary>
        public bool SupportsDrag(ref System.Windows.Forms.DragDropEffects effects)
        {
            return false;
        }

        /// <summary>
        /// Accepts only database items whose network type matches this bus or is the wildcard type.
        /// On a LIN bus it also refuses once the channel already holds a LIN database. For example,
        /// a LIN channel with one LIN database assigned yields a count of 1 and returns false. A
        /// wildcard database dropped on a CAN channel returns true.
        /// </summary>
        public bool IsValidDropTarget(IPresentableObject draggedItem)
        {
            if (draggedItem.ObjectType == PresentableObjectType.DatabaseItem)
            {
                IDatabaseItem db = draggedItem as IDatabaseItem;
                if (   this.Bus.NetworkType == db.Database.NetworkType
                    || db.Database.NetworkType == BusType.bus_wildcard)
                {
                    // Only databases whose own network type is LIN are counted, so wildcard
                    // databases already on this channel do not block another drop.
                    if (this.Bus.NetworkType == BusType.bus_lin 
                        && Utils.GetCountOfAssignedLINDatabases(this) > 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        public bool IsValidFileDropTarget(string filePath)
        {
            return Utils.SupportsDatabaseFile(filePath, this.Bus.NetworkType); 
        }

        /// <summary>
        /// Non-database items fail the cast and are rejected; otherwise the dragged item performs
        /// the move itself.
        /// </summary>
        public bool MoveItem(IPresentableObject draggedItem)
        {
            IDatabaseItem db = draggedItem as IDatabaseItem;
            if (db == null)
            {
                return false;
            }
            return db.Move2Channel(this);
        }

        public bool AddItem(IPresentableObject draggedItem)
        {
            IDatabaseItem db = draggedItem as IDatabaseItem;
            if (db == null)
            {
                return false;
            }
            return db.Add2Channel(this);
        }

        /// <summary>
        /// The loader may be null for an unusable file, and &amp;&amp; stops OpenDatabase from
        /// being called on it; the configuration is marked modified only when the open succeeds.
        /// </summary>
        public bool DropFile(string filePath)
        {
            IDBLoader dbLoader = mComponent.Model.CreateDatabaseLoader(filePath, Bus.NetworkType);
            if (dbLoader != null && dbLoader.OpenDatabase(filePath, this.Bus.NetworkType, this.ChannelNumber))
            {
                mComponent.SetModified();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Virtual so UnconfiguredChannel can replace the presentation with a greyed, disabled
        /// node.
        /// </summary>
        public virtual ITreeViewPresenter Presenter
        {
            get 
            {
                string imageKey = string.Empty;
                // Bus types without a dedicated icon, such as BEAN, TTCAN, VAN or the wildcard
                // type, fall through to the default icon.
                switch (Bus.NetworkType)
                {
                    case BusType.bus_can:
                        imageKey = DBConst.CAN_CHANNEL_PNG;
                        break;
                    case BusType.bus_lin:
                        imageKey = DBConst.LIN_CHANNEL_PNG;
                        break;
                    case BusType.bus_most:
                        imageKey = DBConst.MOST_CHANNEL_PNG;
                        break;
                    case BusType.bus_j1708:
                        imageKey = DBConst.J1708_CHANNEL_PNG;
                        break;
                    case BusType.bus_ethernet:
                        imageKey = DBConst.ETHERNET_CHANNEL_PNG;
                        break;
                    case BusType.bus_wlan:
                        imageKey = DBConst.WLAN_CHANNEL_PNG;
                        break;
                    case BusType.bus_a429:
                        imageKey = DBConst.A429_CHANNEL_PNG;
                        break;
                    case BusType.bus_afdx:
                        imageKey = DBConst.AFDX_CHANNEL_PNG;
                        break;
                    case BusType.bus_flexray:
                        imageKey = DBConst.FR_CHANNEL_PNG;
                        break;
                    default:
                        imageKey = DBConst.DEFAULT_CHANNEL_PNG;
                        break;
                }
                // For example, channel 2 gives the channel caption followed by " 2"; the tooltip
                // stays empty.
                string nodeText = string.Format("{0} {1}", TextResources.TEXT_CHANNEL, mNumber.ToString());
                return new TreeViewItemPresenter(this, nodeText, imageKey, ""); 
            }
        }

        #endregion

        #region IChannelItem Members

        public int ChannelNumber
        {
            get { return mNumber; }
        }

        public IBusItem Bus
        {
            get { return mBus; }
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy, so changes made by callers become
        /// this channel's assignment list.
        /// </summary>
        public List<IDatabaseItem> GetDatabases()
        {
            return mDatabases;
        }
        #endregion

        #region IGridPropertyContainer Members

        /// <summary>
        /// Channels contribute no rows to the detail view.
        /// </summary>
        public void GetDetailViewProperties(List<IGridProperty> propList)
        {
        }
        #endregion
    }
}
