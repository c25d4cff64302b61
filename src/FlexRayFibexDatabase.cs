/*
 * Represents one FlexRay FIBEX or ARXML database shown under one channel in the assignment tree,
 * and carries out the channel actions requested on it. Channel changes either go through the
 * component's model or edit the parent database's ChannelAssignment in place and push it to the
 * database manager. On success they mark the configuration as modified. An ARXML database is
 * refused on a channel that already holds an AUTOSAR database. The presentation members supply the
 * context menu, the default command (open in editor), drag effects, the tree icon and the detail
 * grid rows.
 */
using System;
using System.Collections.Generic;
using Vector.COMdbLib;
using Vector.CANalyzer.Database;
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
    internal class FlexRayFibexDatabase : IDatabaseItem, IPresentableObject
    {
        IChannelItem mChannel;
        /// <summary>
        /// Parent database; edits to its ChannelAssignment change that mapping object directly
        /// before it is sent to the manager.
        /// </summary>
        IDatabase mParentDB;
        /// <summary>
        /// Set only for .xml or .arxml files; for any other file it keeps the enum's default value.
        /// </summary>
        DataBaseFileType mDataBaseType;
        AssignDatabaseComponent mComponent;
        /// <summary>
        /// Channel number copied once in the constructor.
        /// </summary>
        int mParentChannel;
        public int ChannelNumber
        {
            get { return mParentChannel; }
        }

        public FlexRayFibexDatabase(IDatabase parent, IChannelItem channel, AssignDatabaseComponent component)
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
            get { return mChannel; }
        }

        /// <summary>
        /// The ARXML check runs before the model is asked to move; this method does not call
        /// SetModified itself.
        /// </summary>
        public bool Move2Channel(IChannelItem channel)
        {
            // The type is judged from the parent database's file name.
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
        /// Adds the target channel to the parent's mapping and pushes it; the change notification
        /// fires whatever the result, and SetModified runs only on success.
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
            this.Database.ChannelAssignment.AddChannel((ushort)channel.ChannelNumber);
            bool retVal = mComponent.DatabaseManager.SetChannelAssignment(this.Database.Name, this.Database.ChannelAssignment);
            mComponent.TriggerDBChangedNotification(DBManagerType.None);
            if (retVal)
            {
                mComponent.SetModified();
            }
            return retVal;
        }

        /// <summary>
        /// Accepts only XML or ARXML files, then lets the user pick a FlexRay network in that file;
        /// the swap is done by Utils.ReplaceDatabase using the chosen network name, and a cancel
        /// returns false.
        /// </summary>
        public bool ReplaceDatabase(string filePath)
        {
            if ((Utils.GetDatabaseFileType(filePath) != DatabaseFileType.XML) && (Utils.GetDatabaseFileType(filePath) != DatabaseFileType.ARXML))
            {
                MessageBox.Show(TextResources.MSG_REPLACE_DB_MISMATCHED_FILETYPE, TextResources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            NetworkBrowserClient networkBrowserClient = new NetworkBrowserClient(mComponent, filePath, BusType.bus_flexray);
            NetworkBrowser.NetworkBrowserComponent networkBrowserComponent = new NetworkBrowser.NetworkBrowserComponent(networkBrowserClient);
            if (networkBrowserComponent.SelectNetwork(mComponent.Control.Handle))
            {
                NetworkBrowser.INetworkItem networkItem = networkBrowserComponent.GetSelectedNetwork();
                return Utils.ReplaceDatabase(mComponent, this, filePath, networkItem.Name);
            }
            return false;
        }

        /// <summary>
        /// Closes the whole parent database by name, on every channel, not just this one; with
        /// fireNotification false, raising the notification is left to the caller.
        /// </summary>
        public bool CloseDatabase(bool fireNotification)
        {
            bool bRetVal = mComponent.DatabaseManager.CloseDatabase(this.Database.Name);
            if (fireNotification)
            {
                mComponent.TriggerDBChangedNotification(DBManagerType.None);
            }
            if (bRetVal)
            {
                mComponent.SetModified();
            }
            return bRetVal;
        }

        /// <summary>
        /// Removing the last channel would leave a database with no channel, so a single-channel
        /// mapping closes the database instead.
        /// </summary>
        public bool RemoveChannelMapping(IChannelItem ch, bool fireNotification)
        {
            bool retVal = false;

            if (this.Database.ChannelAssignment.IsSingleChannel())
            {
                return CloseDatabase(fireNotification);
            }
            // Otherwise only ch's channel is removed, and the other channels stay assigned.
            this.Database.ChannelAssignment.RemoveChannel((ushort)ch.ChannelNumber);
            retVal = mComponent.DatabaseManager.SetChannelAssignment(this.Database.Name, this.Database.ChannelAssignment);

            if (fireNotification)
            {
                mComponent.TriggerDBChangedNotification(DBManagerType.None);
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
        /// Menu order: close on this channel, replace, separator, open in editor, browse in
        /// explorer.
        /// </summary>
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
        /// Allows this item to be dragged, but IsValidDropTarget returns false, so nothing can be
        /// dropped onto it.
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
            // draggedItem becomes null here when it is not an IDatabaseItem; this database's
            // current channel is passed as the target.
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
                // The presenter is rebuilt on each get, so the icon follows the current channel
                // mapping.
                string dbName = this.Database.Name;
                string imageResourceKey = GetImageResourceKey();
                return new TreeViewItemPresenter(this, dbName, imageResourceKey, TextResources.TEXT_FLEXRAY_FIBEX_DB);
            }
        }

        public void GetDetailViewProperties(List<IGridProperty> propList)
        {
            // The alias row is editable (readOnly false), so edits rename the database.
            propList.Add(new DatabaseAliasProperty(mComponent.Model, this, TextResources.TEXT_DB_ALIAS_NAME, false));
            // Shows OriginalName, which FibexDatabaseLoader fills with the chosen network name for
            // the databases it opens.
            propList.Add(new DatabaseProperty("Cluster", this.Database.OriginalName));
            propList.Add(new DatabaseFilePathProperty(TextResources.TEXT_DB_FILE_PATH, this.Database.FileName));
        }

        private void CheckDataBaseType()
        {
            // Lower-casing makes the match case-insensitive, so "Bus.ARXML" is also treated as
            // XML.
            string fp = mParentDB.FileName.ToLower();
            if (fp.EndsWith(DBConst.FILE_EXTENSION_XML) || fp.EndsWith(DBConst.FILE_EXTENSION_ARXML))
            {
                mDataBaseType = DataBaseFileType.XML;
            }
        }

        /// <summary>
        /// A single-channel mapping gives the plain icon and a multi-channel one gives the linked
        /// icon; a non-XML type gives an empty key.
        /// </summary>
        private string GetImageResourceKey()
        {
            string retVal = "";
            if (this.Database.ChannelAssignment.IsSingleChannel())
            {
                if (mDataBaseType == DataBaseFileType.XML)
                {
                    retVal = DBConst.FR_DB_XML_PNG;
                }
            }
            else
            {
                if (mDataBaseType == DataBaseFileType.XML)
                {
                    retVal = DBConst.FR_DB_XML_LINKED_PNG;
                }
            }
            return retVal;
        }

        #endregion
    }
}
