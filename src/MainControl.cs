/*
 * A Windows Forms user control that shows the database assignment model as a tree and lets the
 * user edit it by drag and drop, double click and context menus. The constructor builds the icon
 * list, hooks the model's OnDataChanged event and calls LoadData, which rebuilds the whole tree
 * from the model's ChannelsRoot: buses, then channels, then databases. Later model changes run the
 * same rebuild through Model_OnDataChangedEx, which keeps the scroll position. The drag, click and
 * selection handlers read each node's Tag as an IPresentableObject and leave the actual work to
 * that item. While the component reports a running measurement, all drag and drop is refused.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
	/// <summary>
	/// This is the main control class of the 
	/// Assign Databases extension.
	/// </summary>
	internal class MainControl : UserControl
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public MainControl(AssignDatabaseComponent component) : base()
		{
			// This must run first, because it creates mTreeView and mPropertiesControl, which the
			// rest of the constructor uses.
			InitializeComponent();

            // The icon list is created here rather than in the designer container, so Dispose has
            // to release it explicitly.
            this.mImageListTreeNodes = new ImageList();

            // A 32-bit depth keeps the alpha channel of the PNG resources, so icon edges blend
            // with the tree background.
            this.mImageListTreeNodes.TransparentColor = Color.Transparent;
            this.mImageListTreeNodes.ColorDepth = ColorDepth.Depth32Bit;

            // Each icon is stored under a string key taken from DBConst, which lets a node pick
            // its icon by key instead of by index. This group has one network icon per bus type,
            // plus a default.
            this.mImageListTreeNodes.Images.Add(DBConst.CAN_NETWORK_PNG, Resources.Network);
            this.mImageListTreeNodes.Images.Add(DBConst.LIN_NETWORK_PNG, Resources.networkLIN);
            this.mImageListTreeNodes.Images.Add(DBConst.MOST_NETWORK_PNG, Resources.networkMOST);
            this.mImageListTreeNodes.Images.Add(DBConst.J1708_NETWORK_PNG, Resources.networkJ1708);
            this.mImageListTreeNodes.Images.Add(DBConst.ETHERNET_NETWORK_PNG, Resources.networkEthernet);
            this.mImageListTreeNodes.Images.Add(DBConst.WLAN_NETWORK_PNG, Resources.networkWlan);
            this.mImageListTreeNodes.Images.Add(DBConst.FR_NETWORK_PNG, Resources.networkFR);
            this.mImageListTreeNodes.Images.Add(DBConst.DEFAULT_NETWORK_PNG, Resources.networkDefault);
            this.mImageListTreeNodes.Images.Add(DBConst.AFDX_NETWORK_PNG, Resources.networkAFDX);
            this.mImageListTreeNodes.Images.Add(DBConst.A429_NETWORK_PNG, Resources.networkA429);

            // Channel icons follow the same per-bus-type pattern, with an extra icon for a
            // disabled channel.
            this.mImageListTreeNodes.Images.Add(DBConst.CAN_CHANNEL_PNG, Resources.Channel);
            this.mImageListTreeNodes.Images.Add(DBConst.LIN_CHANNEL_PNG, Resources.channelLIN);
            this.mImageListTreeNodes.Images.Add(DBConst.MOST_CHANNEL_PNG, Resources.channelMOST);
            this.mImageListTreeNodes.Images.Add(DBConst.J1708_CHANNEL_PNG, Resources.channelJ1708);
            this.mImageListTreeNodes.Images.Add(DBConst.ETHERNET_CHANNEL_PNG, Resources.channelEthernet);
            this.mImageListTreeNodes.Images.Add(DBConst.WLAN_CHANNEL_PNG, Resources.channelWlan);
            this.mImageListTreeNodes.Images.Add(DBConst.FR_CHANNEL_PNG, Resources.channelFR);
            this.mImageListTreeNodes.Images.Add(DBConst.DEFAULT_CHANNEL_PNG, Resources.channelDefault);
            this.mImageListTreeNodes.Images.Add(DBConst.DISABLED_CHANNEL_PNG, Resources.ChannelDisabled);
            this.mImageListTreeNodes.Images.Add(DBConst.AFDX_CHANNEL_PNG, Resources.channelAFDX);
            this.mImageListTreeNodes.Images.Add(DBConst.A429_CHANNEL_PNG, Resources.channelA429);

            // Database icons come in pairs per bus type and file format: a plain icon and a linked
            // variant.
            this.mImageListTreeNodes.Images.Add(DBConst.FR_DB_XML_PNG, Resources.databaseFRXML);
            this.mImageListTreeNodes.Images.Add(DBConst.FR_DB_XML_LINKED_PNG, Resources.databaseFRXMLLinked);
            this.mImageListTreeNodes.Images.Add(DBConst.CAN_DB_DBC_PNG, Resources.databaseCANDBC);
            this.mImageListTreeNodes.Images.Add(DBConst.CAN_DB_DBC_LINKED_PNG, Resources.databaseCANDBCLinked);
            this.mImageListTreeNodes.Images.Add(DBConst.CAN_DB_XML_PNG, Resources.databaseCANXML);
            this.mImageListTreeNodes.Images.Add(DBConst.CAN_DB_XML_LINKED_PNG, Resources.databaseCANXMLLinked);
            this.mImageListTreeNodes.Images.Add(DBConst.LIN_DB_DBC_PNG, Resources.databaseLINDBC);
            this.mImageListTreeNodes.Images.Add(DBConst.LIN_DB_DBC_LINKED_PNG, Resources.databaseLINDBCLinked);
            this.mImageListTreeNodes.Images.Add(DBConst.LIN_DB_LDF_PNG, Resources.databaseLINLDF);
            this.mImageListTreeNodes.Images.Add(DBConst.LIN_DB_LDF_LINKED_PNG, Resources.databaseLINLDFLinked);
            this.mImageListTreeNodes.Images.Add(DBConst.MOST_DB_DBC_PNG, Resources.databaseMOSTDBC);
            this.mImageListTreeNodes.Images.Add(DBConst.MOST_DB_DBC_LINKED_PNG, Resources.databaseMOSTDBCLinked);
            this.mImageListTreeNodes.Images.Add(DBConst.MOST_DB_XML_PNG, Resources.databaseMOSTXML);
            this.mImageListTreeNodes.Images.Add(DBConst.MOST_DB_XML_LINKED_PNG, Resources.databaseMOSTXMLLinked);
            this.mImageListTreeNodes.Images.Add(DBConst.ETHERNET_DB_DBC_PNG, Resources.databaseEthernetDBC);
            this.mImageListTreeNodes.Images.Add(DBConst.ETHERNET_DB_DBC_LINKED_PNG, Resources.databaseEthernetDBCLinked);
            this.mImageListTreeNodes.Images.Add(DBConst.ETHERNET_DB_XML_PNG, Resources.databaseEthernetXML);
            this.mImageListTreeNodes.Images.Add(DBConst.ETHERNET_DB_XML_LINKED_PNG, Resources.databaseEthernetXMLLinked);
            this.mImageListTreeNodes.Images.Add(DBConst.WLAN_DB_DBC_PNG, Resources.databaseWlanDBC);
            this.mImageListTreeNodes.Images.Add(DBConst.WLAN_DB_DBC_LINKED_PNG, Resources.databaseWlanDBC_linked);
            this.mImageListTreeNodes.Images.Add(DBConst.WLAN_DB_XML_PNG, Resources.databaseWlanXML);
            this.mImageListTreeNodes.Images.Add(DBConst.WLAN_DB_XML_LINKED_PNG, Resources.databaseWlanXML_linked);

            // These two keys are literal strings rather than DBConst constants, so any code that
            // looks them up must use exactly these texts.
            this.mImageListTreeNodes.Images.Add("NCF.png", Resources.NCF);
            this.mImageListTreeNodes.Images.Add("NCFLinked.png", Resources.NCFLinked);

			Text = TextResources.DIALOG_TITLE;
            // The dictionaries must exist before LoadData runs, because LoadData clears and fills
            // mTreeNodeMap.
            mExpandNodeData = new System.Collections.Generic.Dictionary<string, bool>();
            mTreeNodeMap = new System.Collections.Generic.Dictionary<IPresentableObject,TreeNode>();
            mBusNodesMap = new System.Collections.Generic.Dictionary<IBusItem,TreeNode>();
            mComponent = component;
            Model = component.Model;
            // The handler is attached before the first load, so every later model change triggers
            // a full rebuild of the tree.
            Model.OnDataChanged += new AssignDatabaseModel.EventHandler(Model_OnDataChangedEx);
            // The image list is assigned before any node is drawn, so icon keys set while drawing
            // resolve against it.
            mTreeView.ImageList = mImageListTreeNodes;
            mPropertiesControl.Init(component);
            // BeginUpdate and EndUpdate suppress repainting while the whole tree is built.
            mTreeView.BeginUpdate();
            LoadData();
            mTreeView.EndUpdate();
		}
#region Control Data
		/// <summary>
		/// These are Win32 scroll bar selectors (nBar) and the thumb-position scroll code used when
		/// saving and restoring the tree's scroll position.
		/// </summary>
		private const int SB_HORZ = 0;
		private const int SB_VERT = 1;
		private const int SB_THUMBPOSITION = 4;
		private const int WM_HSCROLL = 0x114;
		private const int WM_VSCROLL = 0x115;

		/// <summary>
		/// This overload takes the window handle as an int, so callers cast TreeView.Handle.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public static extern int GetScrollPos(int hWnd, int nBar);

		/// <summary>
		/// In Win32, SetScrollPos moves only the scroll bar thumb and does not scroll the content.
		/// SetTreeViewScrollPos therefore also sends scroll messages.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);

        private AssignDatabaseModel mModel;
        /// <summary>
        /// Data model shown by this control
        /// </summary>
		internal AssignDatabaseModel Model
		{
			get
			{
				return mModel;
			}
			private set
			{
				mModel = value;
			}
		}
        private System.Collections.Generic.Dictionary<String, Boolean> mExpandNodeData;
        private AssignDatabaseComponent mComponent;
        /// <summary>
        /// Maps each model item to the tree node drawn for it. LoadData rebuilds it from scratch.
        /// </summary>
        private System.Collections.Generic.Dictionary<IPresentableObject, TreeNode> mTreeNodeMap;
        private System.Collections.Generic.Dictionary<IBusItem, TreeNode> mBusNodesMap;
        private ImageList mImageListTreeNodes;
#endregion

#region Scroll Position
        /// <summary>
        /// Returns the horizontal position in X and the vertical position in Y.
        /// Model_OnDataChangedEx reads it before the tree is rebuilt.
        /// </summary>
        Point GetTreeViewScrollPos(TreeView treeView)
        {
                return new Point(GetScrollPos((int)treeView.Handle, SB_HORZ), GetScrollPos((int)treeView.Handle, SB_VERT));
        }

        /// <summary>
        /// Moves the scroll bars, then scrolls the tree content to the same thumb positions.
        /// </summary>
        void SetTreeViewScrollPos(TreeView treeView, Point scrollPosition)
        {
            // The thumbs are set first. The messages below then make the tree scroll its content
            // to match.
            SetScrollPos(treeView.Handle, SB_HORZ, scrollPosition.X, true);
            SetScrollPos(treeView.Handle, SB_VERT, scrollPosition.Y, true);
            // By Win32 convention, wParam carries the scroll code in its low word and the position
            // in its high word. For example, Y = 12 gives 4 | (12 << 16) = 786436.
            Win32.SendMessage(treeView.Handle, WM_HSCROLL, (IntPtr)(SB_THUMBPOSITION | (scrollPosition.X << 16)), IntPtr.Zero);
            Win32.SendMessage(treeView.Handle, WM_VSCROLL, (IntPtr)(SB_THUMBPOSITION | (scrollPosition.Y << 16)), IntPtr.Zero);
        }
#endregion

#region Treeview functions
        /// <summary>
        /// How a node looks is left entirely to the item's presenter.
        /// </summary>
        void DrawTreeNode(TreeNode node, IPresentableObject item)
        {
            item.Presenter.DrawPropertyValue(node);           
        }
        /// <summary>
        /// Loading data into tree view
        /// </summary>
        private void LoadData()
        {
            // clear the list
            mTreeView.Nodes.Clear();
            // now the channel settings
            TreeNode channelsNode = new TreeNode();
            // The root node stands for Model.ChannelsRoot and holds every bus.
            DrawTreeNode(channelsNode, Model.ChannelsRoot);
            mTreeView.Nodes.Add(channelsNode);
            // The map lets a model item be found by its tree node; it is cleared on each reload,
            // so no entries for removed items remain.
            mTreeNodeMap.Clear();
            mTreeNodeMap[Model.ChannelsRoot] = channelsNode;
            // add buses
            System.Collections.Generic.List<IBusItem> allBuses = Model.ChannelsRoot.GetBuses();
            // One node is added per bus, in the order GetBuses returns them.
            foreach(IBusItem bus in allBuses)
            {
                TreeNode busNode = new TreeNode();
                DrawTreeNode(busNode, bus);
                channelsNode.Nodes.Add(busNode);
                mTreeNodeMap[bus] = busNode;
                // add channels or databases
                if(BusType.NW_SYSTEMVARIABLE == bus.NetworkType)
                {
                    // only database
                    System.Collections.Generic.List<IDatabaseItem> allDatabases = bus.GetDatabases();
                    // On a system-variable bus, databases hang directly under the bus, with no
                    // channel level in between.
                    foreach(IDatabaseItem database in allDatabases)
                    {
                        TreeNode databaseNode = new TreeNode();
                        DrawTreeNode(databaseNode, database);
                        busNode.Nodes.Add(databaseNode);
                        mTreeNodeMap[database] = databaseNode;
                        // forced expand
                        busNode.Expand();
                        databaseNode.Expand();
                    }
                }
                else
                {
                    // channels and databases
                    System.Collections.Generic.List<IChannelItem> allChannels = bus.GetChannels();
                    // On every other bus type the tree has three levels: bus, then channel, then
                    // that channel's databases.
                    foreach(IChannelItem channel in allChannels)
                    {
                        TreeNode channelNode = new TreeNode();
                        DrawTreeNode(channelNode, channel);
                        busNode.Nodes.Add(channelNode);
                        mTreeNodeMap[channel] = channelNode;
                        // forced expand
                        busNode.Expand();
                        channelNode.Expand();
                        
                        System.Collections.Generic.List<IDatabaseItem> allDatabases = channel.GetDatabases();
                        foreach(IDatabaseItem database in allDatabases)
                        {
                            TreeNode databaseNode = new TreeNode();
                            DrawTreeNode(databaseNode, database);
                            channelNode.Nodes.Add(databaseNode);
                            mTreeNodeMap[database] = databaseNode;
                            // forced expand
                            busNode.Expand();
                            channelNode.Expand();
                            // The per-node Expand calls are repeated for each database. The
                            // ExpandAll after the loops expands every node in any case.
                            databaseNode.Expand();
                        }
                    }
                }
            }
            // general expand
            mTreeView.ExpandAll();
        }
#endregion

#region Model Delegates
        /// <summary>
        /// Runs on each model data change. The scroll position is read before LoadData clears the
        /// nodes and is reapplied to the rebuilt tree, all inside BeginUpdate and EndUpdate, so the
        /// user keeps the same view.
        /// </summary>
        private void Model_OnDataChangedEx(object sender, EventArgs e)
        {
            Point scrollPosition = GetTreeViewScrollPos(mTreeView);
            mTreeView.BeginUpdate();
            LoadData();
            SetTreeViewScrollPos(mTreeView, scrollPosition);
            mTreeView.EndUpdate();
        }
#endregion

#region Tree view drag/drop functions
        /// <summary>
        /// The item decides whether it can be dragged: SupportsDrag fills allowedEffects through
        /// ref. The TreeNode itself is passed as the drag data, and DragOver and DragDrop read it
        /// back with GetData(typeof(TreeNode)).
        /// </summary>
        private void mTreeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if(mComponent.MeasurementRunning)
            {   // no drag and drop, while measurement is running
                return;
            }
            TreeNode draggedNode = e.Item as TreeNode;                                         
            IPresentableObject presObj = draggedNode.Tag as IPresentableObject;
            DragDropEffects allowedEffects = DragDropEffects.None;
            if(presObj.SupportsDrag(ref allowedEffects))
            {
                DoDragDrop(e.Item, allowedEffects);
            }
        }

        /// <summary>
        /// File or text data from outside is offered as Link. A drag from inside the tree starts
        /// with whatever effects the source allows.
        /// </summary>
        private void mTreeView_DragEnter(object sender, DragEventArgs e)
        {
            if(mComponent.MeasurementRunning)
            {   // no drag and drop, while measurement is running
                e.Effect = DragDropEffects.None;
                return;
            }
            if(ContainsFileInfo(e.Data))
            {
                e.Effect = DragDropEffects.Link;
            }
            else
            {
                e.Effect = e.AllowedEffect;
            }
        }

        /// <summary>
        /// Recomputes the allowed effect on every mouse move. Setting SelectedNode to the node
        /// under the cursor also raises AfterSelect, so the model's selected item follows the
        /// cursor during the drag.
        /// </summary>
        private void mTreeView_DragOver(object sender, DragEventArgs e)
        {
            if(mComponent.MeasurementRunning)
            {   // no drag and drop, while measurement is running
                e.Effect = DragDropEffects.None;
                return;
            }
            Point clientPoint = mTreeView.PointToClient(new Point(e.X,e.Y));
            mTreeView.SelectedNode = mTreeView.GetNodeAt(clientPoint);
            // Over empty space, dropped files are judged by ChannelsRoot.
            if(mTreeView.SelectedNode == null)
            {
                string[] allFiles = ExtractFileNames(e.Data);
                bool anyFileValid = false;
                // One valid file is enough. For example, with two files of which only the second
                // is valid, the effect is still Link.
                foreach(string file in allFiles)
                {
                    if(mModel.ChannelsRoot.IsValidFileDropTarget(file))
                    {
                        anyFileValid = true;
                    }
                }
                if(anyFileValid)
                {
                    e.Effect = DragDropEffects.Link;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
                return;
            }
            // The item under the cursor judges both file drops and node drops.
            IPresentableObject targetPresObj = mTreeView.SelectedNode.Tag as IPresentableObject;            
            // currently, drag is only allowed between nodes and
            // from explorer.
            if(ContainsFileInfo(e.Data))
            { 
                // if file is dragged, copy is always allowed
                string[] allFiles = ExtractFileNames(e.Data);
                // The same any-valid rule is applied here, but against the node under the cursor.
                // On success that node is expanded so its children become visible.
                bool anyFileValid = false;
                foreach(string file in allFiles)
                {
                    if(targetPresObj.IsValidFileDropTarget(file))
                    {
                        anyFileValid = true;
                    }
                } 
                if(anyFileValid)
                {
                    e.Effect = DragDropEffects.Link;
                    if(mTreeView.SelectedNode != null)
                    {
                        mTreeView.SelectedNode.Expand();
                    }
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            else
            {
                // drag and drop within the tree view
                TreeNode draggedTreeNode = e.Data.GetData(typeof(TreeNode)) as TreeNode;
                // A drag that carries no TreeNode, or a node whose Tag is not an
                // IPresentableObject, leaves draggedPresObj null and is refused.
                IPresentableObject draggedPresObj = (draggedTreeNode == null) ? null : draggedTreeNode.Tag as IPresentableObject;
                if(draggedPresObj == null)
                {
                   e.Effect = DragDropEffects.None;
                }
                else if(targetPresObj.IsValidDropTarget(draggedPresObj))
                {
                    // With the left button, holding Shift asks for Copy and no modifier asks for
                    // Move. Each is applied only if the source allows it; otherwise Effect is not
                    // assigned in this branch.
                    if(MouseButtons.Left ==  Control.MouseButtons)
                    {   // copy is by default pressing shift + left button
                        // move by pressing only left button
                        if((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
                        {
                            if((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
                            {
                                e.Effect = DragDropEffects.Copy;
                            }
                        }
                        else 
                        {                        
                            if((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                            {
                                e.Effect = DragDropEffects.Move;
                            }
                        }
                    }
                    else if(MouseButtons.Right ==  Control.MouseButtons)
                    {   // copy is the only operation for the right mouse button
                        // With the right button, Copy is the only effect, again only if the source
                        // allows it.
                        if((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
                        {
                            e.Effect = DragDropEffects.Copy;
                        }
                    }
                    else 
                    {
                        // Any other button state, such as both buttons pressed, refuses the drop.
                        e.Effect = DragDropEffects.None;
                    }                  
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }        
        }

        /// <summary>
        /// Performs the drop. The effect chosen last by DragOver arrives in e.Effect and selects
        /// between move and copy.
        /// </summary>
        private void mTreeView_DragDrop(object sender, DragEventArgs e)
        {
            if(mComponent.MeasurementRunning)
            {   // no drag and drop, while measurement is running
                return;
            }
            Point clientPoint = mTreeView.PointToClient(new Point(e.X,e.Y));
            TreeNode targetNode = mTreeView.GetNodeAt(clientPoint);
            if(ContainsFileInfo(e.Data))
            {
                string[] allFiles = ExtractFileNames(e.Data);
                // A file drop on empty space goes to ChannelsRoot, matching the check DragOver
                // made.
                if(targetNode == null)
                {   // no target node drop to full list
                    foreach(string file in allFiles)
                    {
                        mModel.ChannelsRoot.DropFile(file);
                    }
                    return;
                }
                IPresentableObject targetPresObj = targetNode.Tag as IPresentableObject; 
                // Each extracted name is handed to the target item's DropFile, in order.
                foreach(string file in allFiles)
                {
                    targetPresObj.DropFile(file);
                }                                
            }
            else
            {
                // The dragged node is read back from the data object, where ItemDrag placed it.
                TreeNode draggedNode = (TreeNode) e.Data.GetData(typeof(TreeNode));
                // move node and update Tree View
                if(!draggedNode.Equals(targetNode)) 
			    {
                    // Move calls the target item's MoveItem, and Copy calls AddItem. Any other
                    // effect changes nothing and only expands the target.
                    if(e.Effect == DragDropEffects.Move)            
                    {
                       targetNode.Expand();
	                   MoveNode(targetNode,draggedNode);
                    }
                    else if(e.Effect == DragDropEffects.Copy)            
                    {
                       targetNode.Expand();
	                   CopyNode(targetNode,draggedNode);
                    }
				    targetNode.Expand();
			    }	     
            }            
        }
        
        /// <summary>
        /// Walks up the parent chain of node2 and returns true when node1 is one of its ancestors.
        /// For example, with root &gt; bus &gt; channel, ContainsNode(root, channel) checks bus,
        /// then root, and returns true.
        /// </summary>
        private bool ContainsNode(TreeNode node1, TreeNode node2)
        {
            //check the parent node of the second node.
            if(node2.Parent == null) 
            {
                return false;
            }        
            if(node2.Parent.Equals(node1))
            {
                return true;
            }
            return ContainsNode(node1, node2.Parent);
        }

        /// <summary>
        /// The move itself is done by the target's MoveItem, and the result is always true.
        /// </summary>
        private bool MoveNode(TreeNode targetNode, TreeNode draggedNode)
        {
            IPresentableObject targetPresObj = targetNode.Tag as IPresentableObject;
            IPresentableObject draggedPresObj = draggedNode.Tag as IPresentableObject;
            targetPresObj.MoveItem(draggedPresObj);
            return true;
        }

        /// <summary>
        /// Returns whatever the target's AddItem reports.
        /// </summary>
        private bool CopyNode(TreeNode targetNode, TreeNode draggedNode)
        {
            IPresentableObject targetPresObj = targetNode.Tag as IPresentableObject;
            IPresentableObject draggedPresObj = draggedNode.Tag as IPresentableObject;
            return targetPresObj.AddItem(draggedPresObj);
        }       

        /// <summary>
        /// Plain text counts as file information too, so dragged text is treated as a single file
        /// name.
        /// </summary>
        private bool ContainsFileInfo(IDataObject data)
        {            
            return (data.GetDataPresent(DataFormats.FileDrop) ||
                    data.GetDataPresent(DataFormats.Text));
        }

        /// <summary>
        /// Text is checked before FileDrop. When both formats are present, only the one text string
        /// is returned. For example, a drag offering text "a" and files "b" and "c" yields ["a"].
        /// </summary>
        private string[] ExtractFileNames(IDataObject data)
        {
            System.Collections.Generic.List<string> allFiles = new System.Collections.Generic.List<string>();
            if(ContainsFileInfo(data))
            {
                if(data.GetDataPresent(DataFormats.Text))               
                {
                    allFiles.Add((String) data.GetData(DataFormats.Text));
                }
                else if(data.GetDataPresent(DataFormats.FileDrop))
                {
                    allFiles.AddRange((string[]) data.GetData(DataFormats.FileDrop));
                }
            }
            // When neither format is present, the result is an empty array, so callers' loops
            // simply do nothing.
            return allFiles.ToArray();
        }

        /// <summary>
        /// A double click runs the item's default command. Nodes whose Tag is not an
        /// IPresentableObject are ignored.
        /// </summary>
        private void mTreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            IPresentableObject presObj = e.Node.Tag as IPresentableObject;
            if(presObj != null)
            {
                presObj.ProcessDefaultCommand();
            }
        }
#endregion

        private void mTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if(e.Button == MouseButtons.Right)
            {
                IPresentableObject presObj = e.Node.Tag as IPresentableObject;
                if(presObj != null)
                {
                    System.Collections.Generic.List<IMenuCommand> commands = new System.Collections.Generic.List<IMenuCommand>();
                    // GetCommands fills the list and returns whether a menu should be shown. When
                    // it returns false, the node keeps whatever menu it had before.
                    if (presObj.GetCommands(commands))
                    {
                        // The menu is built on right click and attached to the node, so the tree
                        // view shows it for that node; the node's previous menu is disposed.
                        if (e.Node.ContextMenuStrip != null) e.Node.ContextMenuStrip.Dispose();
                        e.Node.ContextMenuStrip = MenuCommands.CreateContextMenu(commands);
                    }
                }            
            } 
        }

        /// <summary>
        /// Every selection change is passed to the model. If the Tag is not an IPresentableObject,
        /// null is passed.
        /// </summary>
        private void mTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            IPresentableObject presObj = e.Node.Tag as IPresentableObject;
            Model.SetSelectedItem(presObj);
        }

        /// <summary>
        /// Each time the tree becomes visible or hidden, all nodes are expanded again.
        /// </summary>
        private void mTreeView_VisibleChanged(object sender, EventArgs e)
        {
            mTreeView.ExpandAll();
        }

        /// <summary>
        /// Key presses from both the tree and this control are forwarded to the host application,
        /// so its shortcuts work while this control has focus.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            mComponent.Application.KeyDown(sender, e);
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            mComponent.Application.KeyUp(sender, e);
        }

        /// <summary>
        /// Help requests show the same help topic as the provider's HelpRequested.
        /// </summary>
        private void MainControl_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            mComponent.Application.ShowHelp(Utils.HelpID);
        }

#region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The icon list was created outside the components container, so it is disposed here.
            // The field is then set to null, so a second call skips it.
            if( disposing && mImageListTreeNodes != null )
            {
                mImageListTreeNodes.Dispose();
                mImageListTreeNodes = null; 
            }
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            // The base class disposes child controls such as mTreeView and mPropertiesControl.
            base.Dispose( disposing );
        }
#endregion

#region Windows Form Designer generated code
        /// <summary>
        /// Designer container for components created in InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private PropertiesControl mPropertiesControl;
        /// <summary>
        /// The tree view that shows the model. Its drag, mouse, key and selection events are wired
        /// in InitializeComponent.
        /// </summary>
        private BufferedTreeView mTreeView;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainControl));
            this.mPropertiesControl = new PropertiesControl();
            this.mTreeView = new BufferedTreeView();
            this.SuspendLayout();
            // 
            // mPropertiesControl
            // 
            resources.ApplyResources(this.mPropertiesControl, "mPropertiesControl");
            this.mPropertiesControl.Name = "mPropertiesControl";
            // 
            // mTreeView
            // 
            this.mTreeView.AllowDrop = true;
            resources.ApplyResources(this.mTreeView, "mTreeView");
            this.mTreeView.HideSelection = false;
            this.mTreeView.Name = "mTreeView";
            this.mTreeView.ShowNodeToolTips = true;
            this.mTreeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.mTreeView_NodeMouseDoubleClick);
            this.mTreeView.VisibleChanged += new System.EventHandler(this.mTreeView_VisibleChanged);
            this.mTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.mTreeView_DragDrop);
            this.mTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.mTreeView_AfterSelect);
            this.mTreeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.mTreeView_DragEnter);
            this.mTreeView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
            this.mTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.mTreeView_NodeMouseClick);
            this.mTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.mTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.mTreeView_ItemDrag);
            this.mTreeView.DragOver += new System.Windows.Forms.DragEventHandler(this.mTreeView_DragOver);
            // 
            // MainControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mPropertiesControl);
            this.Controls.Add(this.mTreeView);
            this.Name = "MainControl";
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.MainControl_HelpRequested);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.ResumeLayout(false);

		}
#endregion
	}
}
