/*
 * Opens MOST function catalog XML files in the component's separate FCat database manager, and
 * shows each assigned catalog as a tree node. MOSTDatabaseLoader.OpenFCat finds or opens the
 * catalog and assigns it to one given channel or, for channel 0, to every configured MOST channel.
 * Callers then raise the FCat change notification. MostFCatDatabase moves, adds and removes
 * channels by editing the parent database's ChannelAssignment in place, sending it to the FCat
 * manager, refreshing the component's database container and raising a notification. Replacement
 * keeps the current channel mask for the new file; the alias row is read-only and the node accepts
 * no drops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Vector.COMdbLib;
using Vector.CANalyzer.Database;

namespace Vector.CANalyzer.AssignDB
{
    internal class MOSTDatabaseLoader : IDBLoader
    {
        private AssignDatabaseComponent mComponent;

        public MOSTDatabaseLoader(AssignDatabaseComponent component)
        {
            mComponent = component;
        }

        /// <summary>
        /// Channel 0 means all configured MOST channels. A new catalog gets its first channel
        /// before it is opened, and an open failure shows an error and returns false. An existing
        /// catalog refuses a given channel it already has, and the final step adds the channels in
        /// both cases.
        /// </summary>
        private bool OpenFCat(string fileName, int channel)
        {
            DatabaseInfo dbInfo = Utils.FindDatabase(mComponent.DatabaseManagerMostFCat, fileName);
            if (dbInfo == null)
            {
                dbInfo = new DatabaseInfo();
                dbInfo.FilePath = fileName;
                dbInfo.FileType = DatabaseFileType.XML;
                dbInfo.Name = "";
                dbInfo.OriginalName = "";
                dbInfo.BusType = BusType.bus_most;
                dbInfo.ChannelAssignment = new ChannelMapping();
                if (channel == 0)
                {
                    // With channel 0 and no MOST channel configured, one channel is configured
                    // first so the catalog has a channel to go on; if that fails, nothing is
                    // opened.
                    if (mComponent.GetConfiguredChannels(BusType.bus_most) == 0)
                    {
                        // The value left in tmp after the call is not used.
                        int tmp = 0;
                        if (mComponent.IncrementConfiguredChannels(BusType.bus_most, ref tmp) == false)
                        {
                            return false;
                        }
                    }
                    // Example: with 3 configured MOST channels, the new catalog opens on channel 1
                    // and the loop below extends the mapping to 1, 2 and 3.
                    dbInfo.ChannelAssignment.AddChannel(1);
                }
                else
                {
                    dbInfo.ChannelAssignment.AddChannel((ushort)channel);
                }
                OpenDatabaseResult result = mComponent.DatabaseManagerMostFCat.OpenDatabase(dbInfo, false);
                if (result != OpenDatabaseResult.ODR_OK)
                {
                    MessageBox.Show(mComponent.Control, TextResources.MSG_ERROR_NO_FCAT_FILE, TextResources.MSG_OPEN_DB_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            else
            {
                // No duplicate check when channel is 0, so opening an existing catalog again adds
                // every configured channel to it.
                if ((channel != 0) && (dbInfo.ChannelAssignment.MatchesChannelNumber((ushort)channel)))
                {
                    MessageBox.Show(mComponent.Control, TextResources.MSG_DB_ALREADY_OPENED, TextResources.MSG_OPEN_DB_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            if (channel == 0)
            {
                for (int i = 1; i <= mComponent.GetConfiguredChannels(BusType.bus_most); i++)
                {
                    dbInfo.ChannelAssignment.AddChannel((ushort)i);
                }
            }
            else
            {
                dbInfo.ChannelAssignment.AddChannel((ushort)channel);
            }

            // The method's result is the manager's result for the final mapping.
            return mComponent.DatabaseManagerMostFCat.SetChannelAssignment(dbInfo.Name, dbInfo.ChannelAssignment);
        }

        /// <summary>
        /// bt is ignored; the FCat notification is raised only on success.
        /// </summary>
        public bool OpenDatabase(string fileName, BusType bt, int channel)
        {
            if (OpenFCat(fileName, channel))
            {
                mComponent.TriggerDBChangedNotification(DBManagerType.DBManager_MostFCat);
                return true;
            }
            return false;
        }

        public bool OpenDatabase(string fileName, BusType bt)
        {
            return OpenDatabase(fileName);
        }

        public bool OpenDatabase(string fileName)
        {
            // 0 requests assignment to all configured MOST channels.
            if (OpenFCat(fileName, 0))
            {
                mComponent.TriggerDBChangedNotification(DBManagerType.DBManager_MostFCat);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Tree node for one MOST function catalog on one channel, working on the FCat database
    /// manager.
    /// </summary>
    internal class MostFCatDatabase : IDatabaseItem, IPresentableObject
    {
        IChannelItem mChannel;
        /// <summary>
        /// Parent catalog; its ChannelAssignment object is edited directly by the channel methods.
        /// </summary>
        IDatabase mParentDB;
        /// <summary>
        /// Set by CheckDataBaseType; stays at its default when the file is neither .dbc nor .xml.
        /// </summary>
        DataBaseFileType mDataBaseType;
        AssignDatabaseComponent mComponent;
        int mParentChannel;
        public int ChannelNumber
        {
            get { return mParentChannel; }
        }

        public MostFCatDatabase(IDatabase parent, IChannelItem channel, AssignDatabaseComponent component)
        {
            mParentDB = parent;
            mComponent = component;
            mParentChannel = channel.ChannelNumber;
            mChannel = channel;
            CheckDataBaseType();
        }

        #region IDatabaseItem Members

        public IDatabase Database
        {
            get { return mParentDB; }
        }

        public IChannelItem Channel
        {
            get
            {
                return mChannel;
            }
        }

        /// <summary>
        /// Moving to the current channel returns true with no change. Otherwise the current channel
        /// is swapped for the target, e.g. mapping {1,2} for the item on 1 moved to 3 becomes
        /// {2,3}. The container refresh and notification always run, and SetModified runs only on
        /// success.
        /// </summary>
        public bool Move2Channel(IChannelItem channel)
        {
            IChannelItem CurChannel = this.Channel;
            if (CurChannel.ChannelNumber == channel.ChannelNumber)
            {
                return true;
            }
            ChannelMapping cm = this.Database.ChannelAssignment;
            cm.RemoveChannel((ushort)CurChannel.ChannelNumber);
            cm.AddChannel((ushort)channel.ChannelNumber);
            bool RetVal = mComponent.DatabaseManagerMostFCat.SetChannelAssignment(this.Database.Name, cm);
            mComponent.UpdateDatabaseContainer(DBManagerType.DBManager_MostFCat);

            mComponent.TriggerDBChangedNotification(DBManagerType.DBManager_MostFCat);
            if (RetVal)
            {
                mComponent.SetModified();
            }
            return RetVal;
        }

        /// <summary>
        /// Unlike the FlexRay item, there is no file type check; the channel is added in place,
        /// then the container is refreshed and the notification fires whatever the result.
        /// </summary>
        public bool Add2Channel(IChannelItem channel)
        {
            this.Database.ChannelAssignment.AddChannel((ushort)channel.ChannelNumber);
            bool retVal = mComponent.DatabaseManagerMostFCat.SetChannelAssignment(this.Database.Name, this.Database.ChannelAssignment);
            mComponent.UpdateDatabaseContainer(DBManagerType.DBManager_MostFCat);
            mComponent.TriggerDBChangedNotification(DBManagerType.DBManager_MostFCat);
            if (retVal)
            {
                mComponent.SetModified();
            }
            return retVal;
        }

        /// <summary>
        /// Accepts only an XML file that is not already open in the FCat manager. The new catalog
        /// takes over the current bitmask, so a catalog on channels 1 and 3 is replaced by one on 1
        /// and 3. This method raises no notification and does not call SetModified.
        /// </summary>
        public bool ReplaceDatabase(string filePath)
        {
            if (Utils.GetDatabaseFileType(filePath) != DatabaseFileType.XML)
            {
                MessageBox.Show(TextResources.MSG_REPLACE_DB_MISMATCHED_FILETYPE, TextResources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            DatabaseInfo dbInfo = Utils.FindDatabase(mComponent.DatabaseManagerMostFCat, filePath);
            if (dbInfo != null)
            {
                MessageBox.Show(mComponent.Control, TextResources.MSG_DB_ALREADY_OPENED, TextResources.MSG_OPEN_DB_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            dbInfo = new DatabaseInfo();
            dbInfo.FilePath = filePath;
            dbInfo.FileType = DatabaseFileType.XML;
            dbInfo.Name = "";
            dbInfo.OriginalName = "";
            dbInfo.BusType = BusType.bus_most;
            dbInfo.ChannelAssignment = new ChannelMapping();
            dbInfo.ChannelAssignment.SetBitMask(this.Database.ChannelAssignment.GetBitMask());
            return mComponent.DatabaseManagerMostFCat.ReplaceDatabase(Database.Name, dbInfo);
        }

        public bool CloseDatabase(bool fireNotification)
        {
            // Closes the whole catalog on every channel; unlike the FlexRay item, SetModified is
            // not called.
            bool bRetVal = mComponent.DatabaseManagerMostFCat.CloseDatabase(this.Database.Name);
            if (fireNotification)
            {
                mComponent.TriggerDBChangedNotification(DBManagerType.DBManager_MostFCat);
            }
            return bRetVal;
        }

        /// <summary>
        /// A single-channel mapping closes the catalog; otherwise only ch's channel is removed.
        /// </summary>
        public bool RemoveChannelMapping(IChannelItem ch, bool fireNotification)
        {
            if (this.Database.ChannelAssignment.IsSingleChannel())
            {
                return CloseDatabase(fireNotification);
            }
            this.Database.ChannelAssignment.RemoveChannel((ushort)ch.ChannelNumber);
            bool retVal = mComponent.DatabaseManagerMostFCat.SetChannelAssignment(this.Database.Name, this.Database.ChannelAssignment);
            // The container refresh and the notification both happen only when fireNotification is
            // true.
            if (fireNotification)
            {
                mComponent.UpdateDatabaseContainer(DBManagerType.DBManager_MostFCat);
                mComponent.TriggerDBChangedNotification(DBManagerType.DBManager_MostFCat);
            }
            return retVal;
        }
        #endregion

        #region IPresentableObject Members

        public PresentableObjectType ObjectType
        {
            get { return PresentableObjectType.DatabaseItem; }
        }

        public bool GetCommands(List<IMenuCommand> commands)
        {
            commands.Add(new CmdDatabaseCloseChannelDatabase(this, this.Channel, mComponent));
            commands.Add(new CmdReplaceDatabase(this, mComponent));
            commands.Add(MenuCommands.Separator);
            commands.Add(new CmdOpenDatabaseWithEditor(this, mComponent));
            commands.Add(new CmdBrowseDatabaseWithExplorer(this.Database.FileName));
            return true;
        }

        public void ProcessDefaultCommand()
        {
            ICommand command = new CmdOpenDatabaseWithEditor(this, mComponent);
            command.Execute(this, new EventArgs());
        }

        /// <summary>
        /// Dragging is allowed, but every drop handler below refuses, so a catalog node neither
        /// accepts drops nor moves items itself.
        /// </summary>
        public bool SupportsDrag(ref DragDropEffects effects)
        {
            // support dragging to replace and to channel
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
                string imageResourceKey = GetImageResourceKey();
                return new TreeViewItemPresenter(this, Database.Name, imageResourceKey, TextResources.TEXT_MOST_FCAT);
            }
        }

        public void GetDetailViewProperties(List<IGridProperty> propList)
        {
            // Read-only alias (true), so editing in the grid never renames the catalog.
            propList.Add(new DatabaseAliasProperty(mComponent.Model, this, TextResources.TEXT_DB_ALIAS_NAME, true));

            // FileInfo is used only to get the file name without its directory.
            FileInfo fileInfo = new FileInfo(Database.FileName);
            propList.Add(new DatabaseProperty(TextResources.TEXT_DB_FILE, fileInfo.Name));
            propList.Add(new DatabaseFilePathProperty(TextResources.TEXT_DB_FILE_PATH, Database.FileName));
        }
        
        private void CheckDataBaseType()
        {
            // The checks run in order on the lower-cased path, and a later match overwrites an
            // earlier one.
            string fp = mParentDB.FileName.ToLower();
            if (fp.EndsWith(DBConst.FILE_EXTENSION_DBC))
            {
                mDataBaseType = DataBaseFileType.DBC;
            }
            if (fp.EndsWith(DBConst.FILE_EXTENSION_XML))
            {
                mDataBaseType = DataBaseFileType.XML;
            }
        }

        /// <summary>
        /// Chooses a plain icon for a single channel or a linked icon for several, for XML or DBC;
        /// any other type gives an empty key.
        /// </summary>
        private string GetImageResourceKey()
        {
            string retVal = "";
            if (this.Database.ChannelAssignment.IsSingleChannel())
            {
                if (mDataBaseType == DataBaseFileType.XML)
                {
                    retVal = DBConst.MOST_DB_XML_PNG;
                }
                if (mDataBaseType == DataBaseFileType.DBC)
                {
                    retVal = DBConst.MOST_DB_DBC_PNG;
                }
            }
            else
            {
                if (mDataBaseType == DataBaseFileType.XML)
                {
                    retVal = DBConst.MOST_DB_XML_LINKED_PNG;
                }
                if (mDataBaseType == DataBaseFileType.DBC)
                {
                    retVal = DBConst.MOST_DB_DBC_LINKED_PNG;
                }
            }
            return retVal;
        }

        #endregion
    }
}
