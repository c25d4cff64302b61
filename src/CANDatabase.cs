/*
 * Represents one database as it appears under one channel of the database assignment tree, and
 * routes each user action on it to the shared AssignDatabaseComponent. Mapping changes edit the
 * database's ChannelAssignment and write it back through the component's DatabaseManager. A change
 * notification follows, and SetModified runs only when the manager call succeeded. Drag and drop
 * end in Model calls, and context menu entries are command objects built over this same item and
 * component. The file type is read once from the file name in the constructor and afterwards only
 * chooses the tree icon.
 */
using Vector.CANalyzer.Database;
using Vector.COMdbLib;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace Vector.CANalyzer.AssignDB
{
    class CANDatabase : IDatabaseItem
    {
        /// <summary>
        /// Channel under which this item is shown; CloseDatabase reads its bus type to pick the
        /// form of notification.
        /// </summary>
        private IChannelItem                  mChannel;
        private IDatabase                     mParentDB;
        /// <summary>
        /// Holds the channel number as it was at construction, so a later change of the channel's
        /// number is not reflected by ChannelNumber.
        /// </summary>
        private int                           mParentChannel;
        /// <summary>
        /// Set by CheckDataBaseType; it keeps the enum's default when the file name ends in neither
        /// known extension.
        /// </summary>
        private DataBaseFileType              mDataBaseType;
        private AssignDatabaseComponent       mComponent;

        #region IDatabaseItem Members

        public int ChannelNumber 
        {
            get { return mParentChannel; }
        }

        public CANDatabase(IDatabase parent, IChannelItem channel, AssignDatabaseComponent component)
        {
            mParentDB       = parent;
            mComponent      = component;
            mParentChannel  = channel.ChannelNumber;
            mChannel        = channel;
            // Must run after mParentDB is assigned, because it reads the file name from the parent
            // database.
            CheckDataBaseType();
        }

        public IDatabase Database
        {
            get 
            {
                return mParentDB;
            }
        }
       
        public IChannelItem Channel
        {
            get 
            {
                return mChannel;
            }
        }

        public bool Move2Channel(IChannelItem channel)
        {
            return mComponent.Model.MapDatabase2Channel(this, channel);
        }

        public bool Add2Channel(IChannelItem channel)
        {
            // The channel is added to the live assignment object first, and then the whole
            // assignment is written back under the database name; the notification below is sent
            // even when that write returns false.
            Database.ChannelAssignment.AddChannel((UInt16)channel.ChannelNumber);
            bool retVal = mComponent.DatabaseManager.SetChannelAssignment(Database.Name, Database.ChannelAssignment);
            // CCP buses get the notification without a manager type, while every other bus names
            // this database's manager type.
            if (channel.Bus.NetworkType == BusType.BUSTYPE_CCP)
            {
                mComponent.TriggerDBChangedNotification();
            }
            else
            {
                mComponent.TriggerDBChangedNotification(Database.ManagerType);
            }
            if (retVal)
            {
                mComponent.SetModified();
            }
            return retVal;
        }

        public bool ReplaceDatabase(string filePath)
        {
            // Only DBC files are accepted as replacements; any other type shows an error box and
            // returns false with the current database untouched.
            if (Utils.GetDatabaseFileType(filePath) != DatabaseFileType.DBC)
            {
                MessageBox.Show(
                     TextResources.MSG_REPLACE_DB_MISMATCHED_FILETYPE,
                     TextResources.MSG_ERROR,
                     MessageBoxButtons.OK,
                     MessageBoxIcon.Error);
                return false;
            }

            // The replacement itself is left to Utils.ReplaceDatabase, which gets this component
            // and this item.
            return Utils.ReplaceDatabase(mComponent, this, filePath, string.Empty);
        }

        public bool CloseDatabase(bool fireNotification)
        {
            // Closes the database by name in the manager, rather than removing one channel
            // mapping.
            bool retVal = mComponent.DatabaseManager.CloseDatabase(Database.Name);
            // A false fireNotification lets a caller that changes several databases send
            // notifications itself afterwards.
            if (fireNotification)
            {
                // Uses this item's own channel, whereas RemoveChannelMapping uses the channel
                // passed in.
                if (mChannel.Bus.NetworkType == BusType.BUSTYPE_CCP)
                {
                    mComponent.TriggerDBChangedNotification();
                }
                else
                {
                    mComponent.TriggerDBChangedNotification(Database.ManagerType);
                }
            }
            if (retVal)
            {
                mComponent.SetModified();
            }
            return retVal;
        }


        public bool RemoveChannelMapping(IChannelItem ch, bool fireNotification)
        {
            // Removing the last channel would leave the database with no mapping, so it is closed
            // instead, and fireNotification is passed through.
            if( Database.ChannelAssignment.IsSingleChannel() )
            {
                return CloseDatabase(fireNotification);
            }
            // The channel number is cast to UInt16, the type that the assignment object takes.
            Database.ChannelAssignment.RemoveChannel((UInt16)ch.ChannelNumber);
            Boolean retVal = mComponent.DatabaseManager.SetChannelAssignment(Database.Name,
                                                                      Database.ChannelAssignment);
            if (fireNotification)
            {
                if (ch.Bus.NetworkType == BusType.BUSTYPE_CCP)
                {
                    mComponent.TriggerDBChangedNotification();
                }
                else
                {
                    mComponent.TriggerDBChangedNotification(Database.ManagerType);
                }
            }
            if (retVal)
            {
                mComponent.SetModified();
            }
            return retVal; 
        }
        #endregion

        #region IPresentableObject Members

        public PresentableObjectType ObjectType
        {
            get { return PresentableObjectType.DatabaseItem; }
        }

        /// <summary>
        /// Builds the context menu in this order: close, replace, a separator, open in editor, then
        /// show the file's folder.
        /// </summary>
        public bool GetCommands(List<IMenuCommand> commands)
        {
            commands.Add(new CmdDatabaseCloseChannelDatabase(this, Channel, mComponent));
            commands.Add(new CmdReplaceDatabase(this, mComponent));
            commands.Add(MenuCommands.Separator);
            commands.Add(new CmdOpenDatabaseWithEditor(this, mComponent));
            commands.Add(new CmdBrowseDatabaseWithExplorer(Database.FileName));
            return true;
        }

        public void ProcessDefaultCommand()
        {
            // The default action (for example a double click) runs the same editor command as the
            // menu, so the command's measurement guard applies here too.
            ICommand cmd = new CmdOpenDatabaseWithEditor(this, mComponent);
            cmd.Execute(this, new EventArgs());
        }

        public bool SupportsDrag(ref DragDropEffects effects)
        {
            // Both copy and move are offered; a drop on the root ends in Add2Channel or
            // Move2Channel for these two effects.
            effects = DragDropEffects.Copy | DragDropEffects.Move;
            return true;
        }

        /// <summary>
        /// Accepts only another database item on the very same channel object, with the same
        /// network type, and not managed by the WldCan manager. For example, a CAN database dragged
        /// within its own CAN channel is accepted, while one from a different channel is refused.
        /// </summary>
        public bool IsValidDropTarget(IPresentableObject draggedItem)
        {
            IDatabaseItem sourceItem = draggedItem as IDatabaseItem;
            if (sourceItem == null) { return false; }

            if (sourceItem.Channel != Channel) { return false; }
            if (sourceItem.Database.NetworkType == Database.NetworkType )
            {
                if (sourceItem.Database.ManagerType == DBManagerType.DBManagerType_WldCan)
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        public bool IsValidFileDropTarget(string filePath)
        {
            return false;
        }
        #endregion

        #region ITreeViewItem Members

        public bool MoveItem(IPresentableObject draggedItem)
        {
            // The dragged object is cast with as, so a non-database drag reaches the model as
            // null.
            return mComponent.Model.MapAndMoveDatabase2Channel(this, draggedItem as IDatabaseItem, this.Channel);
        }

        public bool AddItem(IPresentableObject draggedItem)
        {
            return false;
        }

        public bool DropFile(string filePath)
        {
            return false;
        }

        public ITreeViewPresenter Presenter
        {
            get
            {
                // A new presenter is built on each read; its description and icon depend on
                // whether a channel is set.
                String description;
                String id = String.Empty;
                if (null != mChannel)
                {
                    description = TextResources.TEXT_DBC_DB;
                    id          = GetImageResourceKey();
                }
                else
                {
                    description = TextResources.TEXT_DBC_WILDCARD_DB;
                }
                return new TreeViewItemPresenter(this, Database.Name, id, description);
            }
        }

        #endregion

        public void GetDetailViewProperties(List<IGridProperty> propList)
        {
            propList.Add(new DatabaseAliasProperty(mComponent.Model, this, TextResources.TEXT_DB_ALIAS_NAME, false));
            FileInfo fInfo = new FileInfo(Database.FileName);
            propList.Add(new DatabaseProperty(TextResources.TEXT_DB_FILE, fInfo.Name));
            propList.Add(new DatabaseFilePathProperty(TextResources.TEXT_DB_FILE_PATH, Database.FileName));
        }
        /// <summary>
        /// Compares the lower-cased file name against the DBC extension and then the XML extension.
        /// When both tests fail, the field keeps its previous value.
        /// </summary>
        private void CheckDataBaseType()
        {
            string fName = mParentDB.FileName.ToLower();
            if(fName.EndsWith(DBConst.FILE_EXTENSION_DBC))
            {
                mDataBaseType = DataBaseFileType.DBC;
            }
            if (fName.EndsWith(DBConst.FILE_EXTENSION_XML))
            {
                mDataBaseType = DataBaseFileType.XML;
            }
        }

        /// <summary>
        /// Chooses the icon first by single versus multi-channel (linked) assignment, and then by
        /// file type; Ethernet DBC databases get the WLAN icons. For example, a DBC on bus_ethernet
        /// mapped to two channels gives WLAN_DB_DBC_LINKED_PNG. A type that is neither XML nor DBC
        /// returns the empty initial string.
        /// </summary>
        private string GetImageResourceKey()
        {
            String retVal = "";
            if (Database.ChannelAssignment.IsSingleChannel())
            {
                if (mDataBaseType == DataBaseFileType.XML)
                {
                    retVal = DBConst.CAN_DB_XML_PNG;
                }
                if (mDataBaseType == DataBaseFileType.DBC)
                {
                    if (mParentDB.NetworkType == BusType.bus_ethernet)
                    {
                        retVal = DBConst.WLAN_DB_DBC_PNG;
                    }
                    else
                    {
                        retVal = DBConst.CAN_DB_DBC_PNG;
                    }
                }
            }
            else
            {
                if (mDataBaseType == DataBaseFileType.XML)
                {
                    retVal = DBConst.CAN_DB_XML_LINKED_PNG;
                }
                if (mDataBaseType == DataBaseFileType.DBC)
                {
                    if (mParentDB.NetworkType == BusType.bus_ethernet)
                    {
                        retVal = DBConst.WLAN_DB_DBC_LINKED_PNG;
                    }
                    else
                    {
                        retVal = DBConst.CAN_DB_DBC_LINKED_PNG;
                    }
                }
            }
            return retVal;
        }
    }
}
