/*
 * Represents a LIN-bus database assigned to one channel as a tree item. The constructor remembers
 * the channel number and classifies the file as DBC or LDF by extension. That classification,
 * together with whether the database's channel assignment is single or shared, picks the icon.
 * Changes to the assignment go to the component's DatabaseManager: the assignment object is edited
 * in place and pushed with SetChannelAssignment. A change notification follows, and the
 * configuration is marked modified on success. Before any move or add, the count of LIN databases
 * on the target channel enforces at most one per channel, with a warning box otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Vector.CANalyzer.Database;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Represents a view item for LIN database assigned to a certain channel.
    /// A View Item associates a database and a channel.
    /// </summary>
    class LINDatabase : IDatabaseItem, IPresentableObject
    {
        #region private member variables
        private IChannelItem mChannel;
        private IDatabase mParentDB;
        /// <summary>
        /// Stays None when the file name ends in neither the DBC nor the LDF extension; the icon
        /// key is then an empty string.
        /// </summary>
        private DataBaseFileType mDataBaseType;
        private AssignDatabaseComponent mComponent;
	    /// <summary>
	    /// Channel number captured once at construction; ChannelNumber returns this copy, not a
	    /// fresh read from mChannel.
	    /// </summary>
	    private int mParentChannel;
	    #endregion

        public int ChannelNumber { get { return mParentChannel; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">the database item</param>
        /// <param name="channel">the channel item</param>
        /// <param name="component">the component class</param>
        public LINDatabase(IDatabase parent, IChannelItem channel, AssignDatabaseComponent component)
        {
            mParentDB = parent;
            mComponent = component;
            // channel must not be null, since its number is read here.
            mParentChannel = channel.ChannelNumber;
            mChannel = channel;
            // Reset to None before classification so an unmatched extension leaves a defined
            // value.
            mDataBaseType = DataBaseFileType.None;
            CheckDataBaseType();
        }

        #region IDatabaseItem Members

        public IDatabase Database
        {
            get { return mParentDB; }
        }

        public IChannelItem Channel
        {
            get { return mChannel; }
        }

        /// <summary>
        /// Moves only to a channel without a LIN database and leaves the mapping itself to the
        /// model. For example, if target channel 3 already holds one LIN database, the count is 1
        /// and the user sees the conflict warning formatted with "3".
        /// </summary>
        public bool Move2Channel(IChannelItem channel)
        {
            if (Utils.GetCountOfAssignedLINDatabases(channel) == 0)
            {
                return mComponent.Model.MapDatabase2Channel(this, channel);
            }
            string warning = string.Format(TextResources.MSG_ERROR_ASSIGN_LDF_DATABASE_CONFLICT, channel.ChannelNumber.ToString());
            MessageBox.Show(mComponent.Control, warning, TextResources.MSG_OPEN_DB_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>
        /// Adds the target channel to this database's existing assignment so one database serves
        /// several channels. The notification fires whatever the manager returns, but the modified
        /// flag is set only on success.
        /// </summary>
        public bool Add2Channel(IChannelItem channel)
        {
            if (Utils.GetCountOfAssignedLINDatabases(channel)==0)
            {
                // The shared assignment object is changed before the manager call, so it keeps the
                // added channel even if SetChannelAssignment returns false.
                this.Database.ChannelAssignment.AddChannel((ushort)channel.ChannelNumber);
                bool result = mComponent.DatabaseManager.SetChannelAssignment(this.Database.Name, this.Database.ChannelAssignment);
                mComponent.TriggerDBChangedNotification(DBManagerType.None);
                if (result)
                {
                    mComponent.SetModified();
                }
                return result;
            }
            string warning = string.Format(TextResources.MSG_ERROR_ASSIGN_LDF_DATABASE_CONFLICT, channel.ChannelNumber.ToString());
            MessageBox.Show(mComponent.Control, warning, TextResources.MSG_OPEN_DB_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        public bool ReplaceDatabase(string filePath)
        {
            // Only LDF files pass here, although Utils.SupportsDatabaseFile would also accept DBC
            // for LIN. The empty network name makes Utils.ReplaceDatabase look up an existing
            // database by file path alone.
            if( Utils.GetDatabaseFileType(filePath) != Vector.COMdbLib.DatabaseFileType.LDF)
            {
                MessageBox.Show(TextResources.MSG_REPLACE_DB_MISMATCHED_FILETYPE, TextResources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return Utils.ReplaceDatabase(mComponent, this, filePath, string.Empty);
        }

        /// <summary>
        /// fireNotification lets callers close several databases and send a single notification
        /// afterwards.
        /// </summary>
        public bool CloseDatabase(bool fireNotification)
        {
            bool result = mComponent.DatabaseManager.CloseDatabase(this.Database.Name);
            if (fireNotification)
            {
                mComponent.TriggerDBChangedNotification(DBManagerType.None);
            }

            if (result)
            {
                mComponent.SetModified();
            }
            return result;
        }

        /// <summary>
        /// When the assignment covers one channel, removing that mapping closes the whole database.
        /// Otherwise only channel ch is removed and the reduced assignment is pushed. For example,
        /// with channels 1 and 2 assigned, removing 2 leaves the database open on channel 1.
        /// </summary>
        public bool RemoveChannelMapping(IChannelItem ch, bool fireNotification)
        {
            if (this.Database.ChannelAssignment.IsSingleChannel())
            {
                // we have only one channel ... CloseDatabase later...
                return this.CloseDatabase( fireNotification );
            }
            else
            {
                this.Database.ChannelAssignment.RemoveChannel((ushort)ch.ChannelNumber);
                bool result = mComponent.DatabaseManager.SetChannelAssignment(this.Database.Name, this.Database.ChannelAssignment);
                if(fireNotification)
                {
                    mComponent.TriggerDBChangedNotification(DBManagerType.None);
                }
                if (result)
                {
                    mComponent.SetModified();
                }
                return result;
            }
        }
        #endregion

        #region IPresentableObject Members

        public PresentableObjectType ObjectType
        {
            get { return PresentableObjectType.DatabaseItem; }
        }

        /// <summary>
        /// Menu order: close on this channel, replace, separator, open in editor, show the file in
        /// Explorer.
        /// </summary>
        public bool GetCommands(List<IMenuCommand> commands)
        {
            commands.Add(new CmdDatabaseCloseChannelDatabase(this, mChannel, mComponent));
            commands.Add(new CmdReplaceDatabase(this, mComponent));
            commands.Add(MenuCommands.Separator);
            commands.Add(new CmdOpenDatabaseWithEditor(this, mComponent));
            commands.Add(new CmdBrowseDatabaseWithExplorer(this.Database.FileName));
            return true;
        }

        /// <summary>
        /// The default action opens the database in its editor, with this item as the event sender.
        /// </summary>
        public void ProcessDefaultCommand()
        {
            ICommand cmd = new CmdOpenDatabaseWithEditor(this, mComponent);
            cmd.Execute(this, new EventArgs());
        }

        /// <summary>
        /// Database items can be both copied and moved by dragging.
        /// </summary>
        public bool SupportsDrag(ref DragDropEffects effects)
        {
            effects = DragDropEffects.Copy | DragDropEffects.Move;
            return true;
        }


        /// <summary>
        /// Only wildcard databases may be dropped on a LIN database item, to take its place on the
        /// channel; anything else, including non-database items, is refused.
        /// </summary>
        public bool IsValidDropTarget(IPresentableObject draggedItem)
        {
            IDatabaseItem db = draggedItem as IDatabaseItem;
            if (db == null)
            {
                return false;
            }
            if (db.Database.NetworkType == BusType.bus_wildcard)
            {
                // LIN has usually only one network -> we could override one
                return true;
            }
            return false;
        }

        public bool IsValidFileDropTarget(string filePath)
        {
            return false;
        }

        public bool MoveItem(IPresentableObject draggedItem)
        {
            // Replacement on this item's channel goes through the model, and the configuration is
            // marked modified only when it succeeds.
            if (mComponent.Model.MapAndMoveDatabase2Channel(this, draggedItem as IDatabaseItem, this.Channel))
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

        public ITreeViewPresenter Presenter
        {
            get 
            {
                string imageKey = GetImageResourceKey();
                // The node shows the database name, and the tooltip labels it as an LDF database.
                return new TreeViewItemPresenter(this, this.Database.Name, imageKey, TextResources.TEXT_LDF_DB);
            }
        }
        #endregion

        #region IGridPropertyContainer Members

        /// <summary>
        /// Adds the alias, the bare file name taken via FileInfo.Name, and the full file path.
        /// </summary>
        public void GetDetailViewProperties(List<IGridProperty> propList)
        {
            propList.Add(new DatabaseAliasProperty(mComponent.Model, this, TextResources.TEXT_DB_ALIAS_NAME, false));
            FileInfo info = new FileInfo(this.Database.FileName);
            propList.Add(new DatabaseProperty(TextResources.TEXT_DB_FILE, info.Name));
            propList.Add(new DatabaseFilePathProperty(TextResources.TEXT_DB_FILE_PATH, this.Database.FileName));
        }
        #endregion

        #region private methods

        private void CheckDataBaseType()
        {
            // Lowercasing the path makes the extension test ignore the case of the actual file
            // name. The two checks are independent, and LDF is tested last.
            string DataBaseFilePath = mParentDB.FileName.ToLower();
            if (DataBaseFilePath.EndsWith(DBConst.FILE_EXTENSION_DBC))
            {
                mDataBaseType = DataBaseFileType.DBC;
            }
            if (DataBaseFilePath.EndsWith(DBConst.FILE_EXTENSION_LDF))
            {
                mDataBaseType = DataBaseFileType.LDF;
            }
        }

        /// <summary>
        /// Method returns the image file name depending on the database type (DBC or LDF)
        /// </summary>
        /// <returns></returns>
        private string GetImageResourceKey()
        {
            string imageKey = "";
            // A single-channel assignment gets the plain icon and a shared assignment gets the
            // linked icon, each in a DBC or LDF variant.
            if (this.Database.ChannelAssignment.IsSingleChannel())
            {
                if (mDataBaseType == DataBaseFileType.LDF)
                {
                    imageKey = DBConst.LIN_DB_LDF_PNG;
                }
                if (mDataBaseType == DataBaseFileType.DBC)
                {
                    imageKey = DBConst.LIN_DB_DBC_PNG;
                }
            }
            else
            {
                if (mDataBaseType == DataBaseFileType.LDF)
                {
                    imageKey = DBConst.LIN_DB_LDF_LINKED_PNG;
                }
                if (mDataBaseType == DataBaseFileType.DBC)
                {
                    imageKey = DBConst.LIN_DB_DBC_LINKED_PNG;
                }
            }
            return imageKey;
        }
        #endregion
    }
}
