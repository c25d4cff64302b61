/*
 * Shows an Ethernet database, loaded from an XML or DBC file, as a tree item that can be assigned
 * to several channels through its ChannelAssignment. The file kind is fixed at construction from
 * the file extension. It decides the default command, whether the editor command is offered, which
 * detail rows appear and which icon is used. An ARXML file is not moved or added to a channel that
 * already holds an AUTOSAR database. Removing the database from its only channel closes it, and
 * replacement picks a network from the new file with the network browser.
 */
using System;
using System.Windows.Forms;

using Vector.CANalyzer.Database;
using Vector.CANalyzer.NetworkBrowser;
using Vector.COMdbLib;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Wrapper class for Fibex DB's
    /// </summary>
    class EthernetDatabase: IDatabaseItem
    {
        private IChannelItem mChannel;
        private IDatabase mParentDB;
        /// <summary>
        /// Set once by CheckDataBaseType and never changed afterwards.
        /// </summary>
        private DataBaseFileType mDataBaseType;
        private AssignDatabaseComponent mComponent;
        /// <summary>
        /// Channel number captured at construction; ChannelNumber returns this value.
        /// </summary>
        private int mParentChannel;

        /// <summary>
        /// Parent channel number
        /// </summary>
        public int ChannelNumber
        {
            get { return mParentChannel; }
        }

        public EthernetDatabase(IDatabase parent, IChannelItem channel, AssignDatabaseComponent component)
        {
            mParentDB = parent;
            mComponent = component;
            mParentChannel = channel.ChannelNumber;
            mChannel = channel;

            // Must run after mParentDB is assigned, because it reads that database's FileName.
            CheckDataBaseType();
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

        public bool Move2Channel(IChannelItem channel)
        {
            // An ARXML database cannot join a channel that already holds an AUTOSAR database;
            // other file types go straight to the model.
            if ((Utils.GetDatabaseFileType(mParentDB.FileName) == DatabaseFileType.ARXML)
                && (Utils.ContainsAutosarDatabase(mComponent, channel)))
            {
                return false;
            }

            return mComponent.Model.MapDatabase2Channel(this, channel);
        }
        public bool Add2Channel(IChannelItem channel)
        {
            // Same ARXML guard as Move2Channel, applied before the channel is added.
            if ((Utils.GetDatabaseFileType(mParentDB.FileName) == DatabaseFileType.ARXML)
                && (Utils.ContainsAutosarDatabase(mComponent, channel)))
            {
                return false;
            }

            // The channel joins the existing assignment rather than replacing it. The notification
            // is raised regardless of the result, and the modified mark is set only on success.
            this.Database.ChannelAssignment.AddChannel((ushort)channel.ChannelNumber);
            bool success = mComponent.DatabaseManager.SetChannelAssignment(this.Database.Name,
                                                                             this.Database.ChannelAssignment);

            mComponent.TriggerDBChangedNotification();
            if (success)
            {
                mComponent.SetModified();
            }
            return success;
        }

        /// <summary>
        /// Replaces a database
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool ReplaceDatabase(string filePath)
        {
            DatabaseFileType newType = Utils.GetDatabaseFileType(filePath);

            // Only XML or ARXML files are accepted, so a DBC file cannot replace this item even if
            // the current file is DBC.
            if ((newType != DatabaseFileType.XML) && (newType != DatabaseFileType.ARXML))
            {
                MessageBox.Show(TextResources.MSG_REPLACE_DB_MISMATCHED_FILETYPE,
                                TextResources.MSG_ERROR,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return false;
            }

            // The network browser is built for bus_ethernet on the new file and shows a selection
            // dialog owned by the component's control. Cancelling returns false, and a chosen
            // network's name is passed to Utils.ReplaceDatabase.
            NetworkBrowserClient client = new NetworkBrowserClient(mComponent, filePath, BusType.bus_ethernet);
            NetworkBrowserComponent networkBrowser = new NetworkBrowserComponent(client);

            if (networkBrowser.SelectNetwork(mComponent.Control.Handle))
            {
                INetworkItem newNetwork = networkBrowser.GetSelectedNetwork();
                
                return Utils.ReplaceDatabase(mComponent, this, filePath, newNetwork.Name);
            }

            return false;
        }

        /// <summary>
        /// The notification follows the flag regardless of the result, while the modified mark is
        /// set only when the close succeeded.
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
        
        public bool RemoveChannelMapping(IChannelItem ch, bool fireNotification)
        {
            bool success = false;
            // When the database sits on a single channel, removing that channel closes it
            // entirely. Otherwise only ch's number is removed; for example, with channels 1 and 3
            // assigned, removing 3 leaves channel 1.
            if (this.Database.ChannelAssignment.IsSingleChannel())
            {
                return this.CloseDatabase(fireNotification);
            }

            this.Database.ChannelAssignment.RemoveChannel((ushort)ch.ChannelNumber);
            success = mComponent.DatabaseManager.SetChannelAssignment(this.Database.Name,
                                                            this.Database.ChannelAssignment);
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



        public PresentableObjectType ObjectType
        {
            get
            {
                return PresentableObjectType.DatabaseItem;
            }
        }

        public bool GetCommands(System.Collections.Generic.List<IMenuCommand> commands)
        {
            // The close command is given this item's channel, so it acts on that channel's
            // mapping. The editor command is added only for DBC files.
            commands.Add(new CmdDatabaseCloseChannelDatabase(this, this.Channel, mComponent));
            commands.Add(new CmdReplaceDatabase(this, mComponent));
            // std separator
            commands.Add(MenuCommands.Separator);

            if (mDataBaseType == DataBaseFileType.DBC)
            {
                commands.Add(new CmdOpenDatabaseWithEditor(this, mComponent));
            }

            commands.Add(new CmdBrowseDatabaseWithExplorer(this.Database.FileName));

            return true;
        }

        public void ProcessDefaultCommand()
        {
            // DBC files open in the editor, and every other kind opens in the file explorer.
            if (mDataBaseType == DataBaseFileType.DBC)
            {
                ICommand command = new CmdOpenDatabaseWithEditor(this, mComponent);
                command.Execute(this, new EventArgs());
            }
            else
            {
                ICommand command = new CmdBrowseDatabaseWithExplorer(this.Database.FileName);
                command.Execute(this, new EventArgs());
            }
        }

        public bool SupportsDrag(ref DragDropEffects effects)
        {
            // Copy pairs with Add2Channel and Move pairs with Move2Channel, so both drag effects
            // are offered.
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
            // Unlike the wildcard item, this marks the configuration modified when the model
            // reports a successful move.
            if (mComponent.Model.MapAndMoveDatabase2Channel(this, draggedItem as IDatabaseItem, this.Channel) == true)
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
                // The database name is the display text, the icon depends on the channel count,
                // and the Fibex label is passed as the fourth argument.
                string displayString = this.Database.Name;
                string imageKey = this.GetImageResourceKey();
                return new TreeViewItemPresenter(this, displayString, imageKey, TextResources.TEXT_ETHERNET_FIBEX_DB);
            }
        }

        /// <summary>
        /// Adds the properties into detail view.
        /// </summary>
        /// <param name="propList"></param>
        public void GetDetailViewProperties(System.Collections.Generic.List<IGridProperty> propList)
        {
            // An XML database shows its network (OriginalName) in place of the bare file name;
            // every other kind shows the file name.
            if (mDataBaseType == DataBaseFileType.XML)
            {
                propList.Add(new DatabaseAliasProperty(mComponent.Model, this, TextResources.TEXT_DB_ALIAS_NAME, false));
                propList.Add(new DatabaseProperty(TextResources.TEXT_NETWORK, this.Database.OriginalName));
                propList.Add(new DatabaseFilePathProperty(TextResources.TEXT_DB_FILE_PATH, this.Database.FileName));
            }
            else
            {
                propList.Add(new DatabaseAliasProperty(mComponent.Model, this, TextResources.TEXT_DB_ALIAS_NAME, false));
                System.IO.FileInfo fi = new System.IO.FileInfo(this.Database.FileName);
                propList.Add(new DatabaseProperty(TextResources.TEXT_DB_FILE, fi.Name));
                propList.Add(new DatabaseFilePathProperty(TextResources.TEXT_DB_FILE_PATH,
                                                          this.Database.FileName));
            }
        }

        /// <summary>
        /// Check which database type is loaded
        /// </summary>
        private void CheckDataBaseType()
        {
            // The path is lowercased before the suffix test. If it matches neither extension,
            // mDataBaseType keeps the field's default value.
            string s = mParentDB.FileName.ToLower();
            if (s.EndsWith(DBConst.FILE_EXTENSION_XML))
            {
                mDataBaseType = DataBaseFileType.XML;
                return;
            }
            else if (s.EndsWith(DBConst.FILE_EXTENSION_DBC))
            {
                mDataBaseType = DataBaseFileType.DBC;
            }
        }

        /// <summary>
        /// Return the image key for item local appearance in tree view
        /// </summary>
        /// <returns></returns>
        private string GetImageResourceKey()
        {
            // Uses the plain icon for a single-channel assignment and the linked icon for several
            // channels. An empty key is returned when the type is neither XML nor DBC.
            string imageKey = "";
            if (this.Database.ChannelAssignment.IsSingleChannel())
            {
                if (mDataBaseType == DataBaseFileType.XML)
                {
                    imageKey = DBConst.ETHERNET_DB_XML_PNG;
                }
                else if (mDataBaseType == DataBaseFileType.DBC)
                {
                    imageKey = DBConst.ETHERNET_DB_DBC_PNG;
                }
            }
            else
            {
                if (mDataBaseType == DataBaseFileType.XML)
                {
                    imageKey = DBConst.ETHERNET_DB_XML_LINKED_PNG;
                }
                else if (mDataBaseType == DataBaseFileType.DBC)
                {
                    imageKey = DBConst.ETHERNET_DB_DBC_LINKED_PNG;
                }
            }
            return imageKey;
        }
    }
}
