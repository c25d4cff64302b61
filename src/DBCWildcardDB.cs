/*
 * Shows a DBC opened as a wildcard database as a tree item. Its channel placement lives in the
 * model's MappingConfiguration entry, keyed by the database name, rather than in a channel
 * assignment. Moving updates or creates that entry. Replacing opens a new DBC file, checks its
 * protocol against the wildcard's network type, copies the old entry's channel and network type
 * under the new name, and asks the manager to swap the databases. Closing from the menu and
 * removing the channel mapping both close the whole database.
 */
using System;
using System.Windows.Forms;

using Vector.CANalyzer.Database;
using Vector.COMdbLib;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Wrapper class for DBC's
    /// </summary>
    class DBCWildcardDB: IDatabaseItem
    {
        /// <summary>
        /// Channel item this node is shown under; it is passed back to the model when another item
        /// is dropped on this one.
        /// </summary>
        private IChannelItem mChannel;
        private IDatabase mParentDB;
        private AssignDatabaseComponent mComponent;
        /// <summary>
        /// Channel number captured at construction, so ChannelNumber does not read mChannel again
        /// later.
        /// </summary>
        private int mParentChannel;

        /// <summary>
        /// Parent channel number
        /// </summary>
        public int ChannelNumber
        {
            get { return mParentChannel; }
        }

        /// <summary>
        /// channel must not be null, because its ChannelNumber is read immediately.
        /// </summary>
        public DBCWildcardDB(IDatabase parent, IChannelItem channel, AssignDatabaseComponent component)
        {
            mParentDB = parent;
            mComponent = component;
            mParentChannel = channel.ChannelNumber;
            mChannel = channel;
        }

        /// <summary>
        /// Database
        /// </summary>
        public IDatabase Database
        {
            get { return mParentDB; }
        }

        /// <summary>
        /// Assigned channel
        /// </summary>
        public IChannelItem Channel
        {
            get { return mChannel; }
        }

        /// <summary>
        /// Moves to a specific channel
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public bool Move2Channel(IChannelItem channel)
        {
            // The target channel's number and its bus's NetworkType overwrite the existing entry,
            // or a new entry is created under the database name. The configuration is then marked
            // modified and the method returns true.
            DatabaseMapping dbMapping = mComponent.Model.MappingConfiguration[this.Database.Name];
            if(dbMapping != null)
            {
                dbMapping.Channel = channel.ChannelNumber;
                dbMapping.NetworkType = channel.Bus.NetworkType;
            }
            else
            {
                dbMapping = new DatabaseMapping(this.Database.Name, channel.Bus.NetworkType, channel.ChannelNumber);
                mComponent.Model.MappingConfiguration[this.Database.Name] = dbMapping;
            }           
            mComponent.TriggerDBChangedNotification();
            mComponent.SetModified();
            return true;
        }

        /// <summary>
        /// A wildcard is mapped to a single channel through the model, so adding it to a further
        /// channel is always refused.
        /// </summary>
        public bool Add2Channel(IChannelItem channel)
        {
            return false;
        }

        /// <summary>
        /// Replaces a database
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool ReplaceDatabase(string filePath)
        {
            // Only a file that Utils.GetDatabaseFileType classifies as DBC can replace a wildcard.
            DatabaseFileType newType = Utils.GetDatabaseFileType(filePath);

            if (newType != DatabaseFileType.DBC)
            {
                MessageBox.Show(TextResources.MSG_REPLACE_DB_MISMATCHED_FILETYPE,
                    TextResources.MSG_ERROR,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return false;
            }

            // Any file the manager already holds is refused, including the wildcard's own file.
            if (Utils.FindDatabase(mComponent.DatabaseManager, filePath) != null)
            {
                MessageBox.Show(mComponent.Control,
                    TextResources.MSG_DB_ALREADY_OPENED,
                    TextResources.MSG_OPEN_DB_ERROR,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }

            // The wildcard's current mapping is read before anything is opened; its Channel
            // becomes the single channel of the new database's assignment.
            DatabaseMapping dbMapping = mComponent.Model.MappingConfiguration[this.Database.Name];

            // Open dbc database
            DatabaseInfo dbInfo = new DatabaseInfo();
            dbInfo.FilePath = filePath;
            dbInfo.FileType = DatabaseFileType.DBC;
            dbInfo.Name = "";
            dbInfo.OriginalName = "";
            dbInfo.BusType = this.Database.NetworkType;
            dbInfo.ChannelAssignment = new ChannelMapping();
            dbInfo.ChannelAssignment.AddChannel((ushort)dbMapping.Channel);

            // The new file is opened without LIN loading and with the wildcard's NetworkType, only
            // so that its protocol can be read.
            OpenDatabaseResult result = mComponent.DatabaseManager.OpenDatabase(dbInfo, false);

            if (result != OpenDatabaseResult.ODR_OK)
            {
                return false;
            }

            // Get new database SCHEMA or protocoll
            BusType newBusType = mComponent.DatabaseManager.GetDatabaseProtocol(dbInfo.Name);
            // The detected protocol is stored in dbInfo so that the later reopen uses it.
            dbInfo.BusType = newBusType;

            // Check if the bus type in configuration matches the bus type of the opened database
            if (newBusType != this.Database.NetworkType)
            {
                MessageBox.Show(TextResources.MSG_ERROR_REPLACE_DB_TYPE_MISMATCHED,
                                TextResources.MSG_ERROR,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                mComponent.DatabaseManager.CloseDatabase(dbInfo.Name);
                return false;
            }

            // The probe is closed and reopened with BusType set to the detected protocol.
            mComponent.DatabaseManager.CloseDatabase(dbInfo.Name);
            result = mComponent.DatabaseManager.OpenDatabase(dbInfo, false);

            // Map the database to the same channel where the wildcard was assigned before
            DatabaseMapping newDBMapping = mComponent.Model.MappingConfiguration[dbInfo.Name];
            if (newDBMapping == null)
            {
                newDBMapping = new DatabaseMapping(dbInfo.Name, dbMapping.NetworkType, dbMapping.Channel);
                mComponent.Model.MappingConfiguration[newDBMapping.Name] = newDBMapping;
            }
            else
            {
                newDBMapping.Channel = dbMapping.Channel;
                newDBMapping.NetworkType = dbMapping.NetworkType;
            }

            // Replace the wildcard database
            bool success = mComponent.DatabaseManager.ReplaceDatabase(this.Database.Name, dbInfo);

            if (success)
            {
                mComponent.SetModified();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The notification follows the flag regardless of the close result, while the modified
        /// mark is set only when the close succeeded.
        /// </summary>
        public bool CloseDatabase(bool fireNotification)
        {
            bool success = mComponent.DatabaseManager.CloseDatabase(this.Database.Name);

            if (fireNotification)
            {
                mComponent.TriggerDBChangedNotification();
            }
            if (success)
            {
                mComponent.SetModified();
            }
            return success;
        }

        /// <summary>
        /// ch is ignored; removing a wildcard's mapping closes the database entirely.
        /// </summary>
        public bool RemoveChannelMapping(IChannelItem ch, bool fireNotification)
        {
            return this.CloseDatabase(fireNotification);
        }
        
        public PresentableObjectType ObjectType
        {
            get
            {
                return PresentableObjectType.DatabaseItem;
            }
        }

        /// <summary>
        /// The menu offers close and replace, then a separator, then open-in-editor and
        /// browse-in-explorer for the file path; the method always returns true.
        /// </summary>
        public bool GetCommands(System.Collections.Generic.List<IMenuCommand> commands)
        {
            commands.Add(new CmdDatabaseCloseWildcardDatabase(this, mComponent));
            commands.Add(new CmdReplaceDatabase(this, mComponent));
            // std separator
            commands.Add(MenuCommands.Separator);

            commands.Add(new CmdOpenDatabaseWithEditor(this, mComponent));
            commands.Add(new CmdBrowseDatabaseWithExplorer(this.Database.FileName));

            return true;
        }

        /// <summary>
        /// Double-click opens the DBC file in the editor.
        /// </summary>
        public void ProcessDefaultCommand()
        {
            ICommand command = new CmdOpenDatabaseWithEditor(this, mComponent);
            command.Execute(this, new EventArgs());
        }

        /// <summary>
        /// Only Move is offered, with no Copy, in line with Add2Channel always refusing.
        /// </summary>
        public bool SupportsDrag(ref DragDropEffects effects)
        {
            effects = DragDropEffects.Move;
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

        /// <summary>
        /// The dragged item is cast with as, so a non-database item arrives as null; the model
        /// receives both items and this node's channel.
        /// </summary>
        public bool MoveItem(IPresentableObject draggedItem)
        {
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
                // A new presenter is built on every read, with the database name as the second
                // argument and the wildcard label as the fourth.
                string displayString = TextResources.TEXT_DBC_WILDCARD_DB;
                string imageKey = DBConst.CAN_DB_DBC_PNG;
                return new TreeViewItemPresenter(this, this.Database.Name, imageKey, displayString);
            }
        }

        /// <summary>
        /// Adds the properties into detail view.
        /// </summary>
        /// <param name="propList"></param>
        public void GetDetailViewProperties(System.Collections.Generic.List<IGridProperty> propList)
        {
            propList.Add(new DatabaseAliasProperty(mComponent.Model, this, TextResources.TEXT_DB_ALIAS_NAME, false));
            // FileInfo is used only to take the bare file name out of the stored path for the file
            // row.
            System.IO.FileInfo fi = new System.IO.FileInfo(this.Database.FileName);
            propList.Add(new DatabaseProperty(TextResources.TEXT_DB_FILE, fi.Name));
            propList.Add(new DatabaseFilePathProperty(TextResources.TEXT_DB_FILE_PATH,
                                                      this.Database.FileName));
        }
    }
}
