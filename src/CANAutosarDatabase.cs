/*
 * Presents a CAN database loaded from an XML or ARXML network description as one node on one
 * channel of the database tree. Channel changes rewrite the database's channel mapping and push it
 * back to the component's database manager by name, closing removes the whole database, and
 * successful changes mark the configuration modified. For ARXML files it refuses to join a channel
 * that already holds an AUTOSAR database. The presentation members supply its context menu,
 * default action, drag behaviour, icon and detail properties.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Vector.CANalyzer.BasicTypes;
using Vector.CANalyzer.Database;
using Vector.CANalyzer.NetworkBrowser;
using Vector.COMdbLib;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Represents a database item for an autosar network.
    /// </summary>
    class CANAutosarDatabase : IDatabaseItem, IPresentableObject
    {
        private IChannelItem mChannel;
        private IDatabase mParentDB;
        private AssignDatabaseComponent mComponent;
        /// <summary>
        /// Channel number copied from the channel when the item is built.
        /// </summary>
        private int mParentChannel;

        /// <summary>
        /// Retrieves the channel on which the database item is mapped.
        /// </summary>
        public int ChannelNumber
        {
            get
            {
                return mParentChannel;
            }
        }

        public CANAutosarDatabase(IDatabase parent, IChannelItem channel, AssignDatabaseComponent component)
        {
            mParentDB = parent;
            mComponent = component;

            mParentChannel = channel.ChannelNumber;
            mChannel = channel;
        }

        #region ITreeViewObject Members

        public IDatabase Database
        {
            get { return mParentDB; }
        }
        
        public IChannelItem Channel
        {
            get { return mChannel; }
        }

        /// <summary>
        /// For an ARXML file, a target channel already holding an AUTOSAR database is refused
        /// before the model remaps anything; other files go straight to the model.
        /// </summary>
        public bool Move2Channel(IChannelItem channel)
        {
            if (Utils.GetDatabaseFileType(mParentDB.FileName) == DatabaseFileType.ARXML)
            {
                if (Utils.ContainsAutosarDatabase(mComponent, channel))
                {
                    return false;
                }
            }
            return mComponent.Model.MapDatabase2Channel(this, channel);
        }

        /// <summary>
        /// Adds the target channel to the existing mapping, so the database stays on its current
        /// channels as well, subject to the same ARXML check as Move2Channel.
        /// </summary>
        public bool Add2Channel(IChannelItem channel)
        {
            if (Utils.GetDatabaseFileType(mParentDB.FileName) == DatabaseFileType.ARXML)
            {
                if (Utils.ContainsAutosarDatabase(mComponent, channel))
                {
                    return false;
                }
            }

            Database.ChannelAssignment.AddChannel((ushort)channel.ChannelNumber);
            bool ret = mComponent.DatabaseManager.SetChannelAssignment(Database.Name, Database.ChannelAssignment);
            // The change notification fires whether or not the manager accepted the mapping, but
            // the configuration is marked modified only on success.
            mComponent.TriggerDBChangedNotification(DBManagerType.None);
            if (ret)
            {
                mComponent.SetModified();
            }
            return ret;
        }

        /// <summary>
        /// Checks the replacement twice: by extension, which must be XML or ARXML, then by scanning
        /// the content, which must be FIBEX3 or AUTOSAR. Only then is the user asked for a network,
        /// whose name goes to Utils.ReplaceDatabase.
        /// </summary>
        public bool ReplaceDatabase(string filePath)
        {            
            if ((Utils.GetDatabaseFileType(filePath) != DatabaseFileType.XML)
                && (Utils.GetDatabaseFileType(filePath) != DatabaseFileType.ARXML))
            {
                MessageBox.Show(TextResources.MSG_REPLACE_DB_MISMATCHED_FILETYPE, TextResources.MSG_ERROR,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            FileScanner fileScanner = new FileScanner(filePath);
            if (fileScanner.GetXMLFileType() != XMLFileType.XMLFT_FIBEX3 &&
                fileScanner.GetXMLFileType() != XMLFileType.XMLFT_AUTOSAR)
            {
                MessageBox.Show(TextResources.MSG_REPLACE_DB_MISMATCHED_FILETYPE, TextResources.MSG_ERROR,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The browser client is built for bus_can, matching this CAN item.
            NetworkBrowserClient client = new NetworkBrowserClient(mComponent, filePath, BusType.bus_can);
            NetworkBrowserComponent networkBrowser = new NetworkBrowserComponent(client);
            if (networkBrowser.SelectNetwork(mComponent.Control.Handle))
            {
                INetworkItem networkItem = networkBrowser.GetSelectedNetwork();
                return Utils.ReplaceDatabase(mComponent, this, filePath, networkItem.Name);
            }
            // Reached when SelectNetwork returns false; the current database stays in place.
            return false;
        }

        /// <summary>
        /// Closes the whole database by name, not just this channel; passing false lets a caller
        /// closing several items send one notification itself.
        /// </summary>
        public bool CloseDatabase(bool fireNotification)
        {
            bool ret = mComponent.DatabaseManager.CloseDatabase(Database.Name);
            if (fireNotification)
            {
                mComponent.TriggerDBChangedNotification(DBManagerType.None);
            }
            if (ret)
            {
                mComponent.SetModified();
            }
            return ret;
        }

        public bool RemoveChannelMapping(IChannelItem ch, bool fireNotification)
        {
            // A database on a single channel is closed rather than left with an empty mapping.
            if (Database.ChannelAssignment.IsSingleChannel())
            {
                return CloseDatabase(fireNotification);
            }

            Database.ChannelAssignment.RemoveChannel((ushort)ch.ChannelNumber);
            bool ret = mComponent.DatabaseManager.SetChannelAssignment(Database.Name, Database.ChannelAssignment);
            if (fireNotification)
            {
                mComponent.TriggerDBChangedNotification(DBManagerType.None);
            }
            if (ret)
            {
                mComponent.SetModified();
            }
            return ret;
        }
        #endregion

        #region IPresentableObject Members

        public PresentableObjectType ObjectType
        {
            get { return PresentableObjectType.DatabaseItem; }
        }

        /// <summary>
        /// Menu order is close on this channel, replace, separator, open with editor, browse with
        /// explorer; the method always returns true.
        /// </summary>
        public bool GetCommands(List<IMenuCommand> commands)
        {
            commands.Add(new CmdDatabaseCloseChannelDatabase(this, mChannel, mComponent));
            commands.Add(new CmdReplaceDatabase(this, mComponent));
            commands.Add(MenuCommands.Separator);
            commands.Add(new CmdOpenDatabaseWithEditor(this, mComponent));
            commands.Add(new CmdBrowseDatabaseWithExplorer(Database.FileName));
            return true;
        }

        public void ProcessDefaultCommand()
        {
            // The default action is the same open-with-editor command the menu offers.
            ICommand defaultCommand = new CmdOpenDatabaseWithEditor(this, mComponent);
            defaultCommand.Execute(this, System.EventArgs.Empty);
        }

        public bool SupportsDrag(ref DragDropEffects effects)
        {
            // The item can be dragged for copying or moving but accepts no drops itself.
            effects = DragDropEffects.Copy | DragDropEffects.Move;
            return true;
        }

        public bool IsValidDropTarget(IPresentableObject draggedItem)
        {
            return false;
        }

        public bool IsValidFileDropTarget(string filePath)
        {
            return false;
        }

        public bool MoveItem(IPresentableObject draggedItem)
        {
            // The model maps the dragged database onto this item's channel; a dragged object that
            // is not a database item arrives as null from the cast.
            return mComponent.Model.MapAndMoveDatabase2Channel(this, draggedItem as IDatabaseItem, Channel);
        }

        public bool AddItem(IPresentableObject draggedItem)
        {
            return false;
        }

        public bool DropFile(string filePath)
        {
            return false;
        }

        /// <summary>
        /// A new presenter is built on every read, so name and icon follow the current mapping.
        /// </summary>
        public ITreeViewPresenter Presenter
        {
            get
            {
                string imageResourceKey = GetImageResourceKey();
                return new TreeViewItemPresenter(this, Database.Name, imageResourceKey, TextResources.TEXT_AUTOSAR_DB);
            }
        }

        public void GetDetailViewProperties(List<IGridProperty> propList)
        {
            propList.Add(new DatabaseAliasProperty(mComponent.Model, this, TextResources.TEXT_DB_ALIAS_NAME, false));
            FileInfo fileInfo = new FileInfo(Database.FileName);
            propList.Add(new DatabaseProperty(TextResources.TEXT_DB_FILE, fileInfo.Name));
            propList.Add(new DatabaseFilePathProperty(TextResources.TEXT_DB_FILE_PATH, Database.FileName));
        }
        #endregion

        #region Support
        /// <summary>
        /// A database on more than one channel gets the linked icon, one on a single channel the
        /// plain XML icon.
        /// </summary>
        private string GetImageResourceKey()
        {
            string key = "";
            if (Database.ChannelAssignment.IsSingleChannel())
            {
                key = DBConst.CAN_DB_XML_PNG;
            }
            else
            {
                key = DBConst.CAN_DB_XML_LINKED_PNG;
            }
            return key;
        }
         #endregion
    }
}
