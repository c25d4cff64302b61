/*
 * Presents a WLAN database as one node on one channel of the database tree. Channel changes
 * rewrite the database's channel mapping and push it back to the database manager by name; closing
 * removes the whole database; successful changes mark the configuration modified. It accepts
 * dropped WLAN database items, and only XML files as replacements.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Vector.CANalyzer.Database;
using Vector.COMdbLib;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Represents a database item for WLAN database.
    /// </summary>
    class Car2xDatabase : IDatabaseItem, IPresentableObject
    {
        private IChannelItem mChannel;
        private IDatabase mParentDB;
        private AssignDatabaseComponent mComponent;
        /// <summary>
        /// Channel number copied from the channel when the item is built.
        /// </summary>
        private int mParentChannel;

        public Car2xDatabase(IDatabase parent, IChannelItem channel, AssignDatabaseComponent component)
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
        /// Retrieves the channel on which the database item is mapped.
        /// </summary>
        public int ChannelNumber
        {
            get
            {
                return mParentChannel;
            }
        }

        /// <summary>
        /// No channel check is made here; the model alone decides whether the remap succeeds.
        /// </summary>
        public bool Move2Channel(IChannelItem channel)
        {
            return mComponent.Model.MapDatabase2Channel(this, channel);
        }

        /// <summary>
        /// Adds the channel while keeping the existing ones. The notification fires even if the
        /// manager refuses the mapping, while SetModified runs only on success.
        /// </summary>
        public bool Add2Channel(IChannelItem channel)
        {
            Database.ChannelAssignment.AddChannel((ushort)channel.ChannelNumber);
            bool ret = mComponent.DatabaseManager.SetChannelAssignment(Database.Name, Database.ChannelAssignment);
            mComponent.TriggerDBChangedNotification(DBManagerType.None);
            if (ret)
            {
                mComponent.SetModified();
            }
            return ret;
        }

        /// <summary>
        /// Only the XML extension is accepted and no network is chosen, so an empty network name
        /// goes to Utils.ReplaceDatabase.
        /// </summary>
        public bool ReplaceDatabase(string filePath)
        {
            if (Utils.GetDatabaseFileType(filePath) != DatabaseFileType.XML)
            {
                MessageBox.Show(TextResources.MSG_REPLACE_DB_MISMATCHED_FILETYPE, TextResources.MSG_ERROR,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return Utils.ReplaceDatabase(mComponent, this, filePath, string.Empty);
        }

        /// <summary>
        /// Closes the whole database by name, not just this channel's mapping; SetModified follows
        /// only a successful close.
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

        public bool GetCommands(List<IMenuCommand> commands)
        {
            // Menu order is close on this channel, replace, separator, open with editor.
            commands.Add(new CmdDatabaseCloseChannelDatabase(this, Channel, mComponent));
            commands.Add(new CmdReplaceDatabase(this, mComponent));
            commands.Add(MenuCommands.Separator);
            commands.Add(new CmdOpenDatabaseWithEditor(this, mComponent));
            return true;
        }

        public void ProcessDefaultCommand()
        {
            ICommand defaultCommand = new CmdOpenDatabaseWithEditor(this, mComponent);
            defaultCommand.Execute(this, System.EventArgs.Empty);
        }

        public bool SupportsDrag(ref DragDropEffects effects)
        {
            effects = DragDropEffects.Copy | DragDropEffects.Move;
            return true;
        }

        public bool IsValidDropTarget(IPresentableObject draggedItem)
        {
            // Accepts only database items on a WLAN network; anything else, including null from
            // the cast, is refused.
            IDatabaseItem draggedDatabaseItem = draggedItem as IDatabaseItem;
            return (draggedDatabaseItem != null && draggedDatabaseItem.Database.NetworkType == BusType.bus_wlan);
        }

        public bool IsValidFileDropTarget(string filePath)
        {
            return false;
        }

        public bool MoveItem(IPresentableObject draggedItem)
        {
            // The configuration is marked modified here once the model reports a successful remap.
            if (mComponent.Model.MapAndMoveDatabase2Channel(this, draggedItem as IDatabaseItem, Channel))
            {
                mComponent.SetModified();
                return true;
            }
            return false;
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
        /// Built fresh on each read so the icon follows the current channel mapping.
        /// </summary>
        public ITreeViewPresenter Presenter
        {
            get
            {
                string displayName = Database.Name;
                string imageResourceKey = GetImageResourceKey();
                return new TreeViewItemPresenter(this, displayName, imageResourceKey, TextResources.TEXT_WLAN_DB_FILES);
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
        /// Linked icon when the database is on more than one channel, plain icon otherwise.
        /// </summary>
        private string GetImageResourceKey()
        {
            if (!Database.ChannelAssignment.IsSingleChannel())
            {
                return DBConst.WLAN_DB_XML_LINKED_PNG;
            }
            return DBConst.WLAN_DB_XML_PNG;
        }
        #endregion
    }
}
