/*
 * Runs each panel job the way a menu command or a drop does after its dialog, then checks the tree
 * text, the detail grid rows, the host's state and what was written to the console. Each test
 * builds a Panel fixture, opens database files through the model's loaders, and then calls
 * commands, drop targets or the grid's editor directly. Small helpers capture console output, find
 * the tree view and the GridView inside the panel's control, read grid rows as text, and pick one
 * command of a given type from an item. Grid edits follow the user's steps: focus a cell, open the
 * editor, set its text and close it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Vector.CANalyzer.Database;
using Vector.CANalyzer.Serialization;
using Xunit;

namespace Vector.CANalyzer.AssignDB.Tests
{
    /// <summary>
    /// One test a job, through the panel as the host starts it, with the calls that a menu
    /// command or a drop makes after its dialog.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Runs the action with Console.Out redirected to a StringWriter and returns all text it
        /// wrote. The finally block puts the previous writer back even when the action throws, so a
        /// failing assertion inside does not leave later code writing into this buffer.
        /// </summary>
        private static string Output(Action action)
        {
            TextWriter old = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return writer.ToString();
        }

        /// <summary>
        /// Single throws unless the panel's control has exactly one TreeView among its direct
        /// children; nested controls are not searched.
        /// </summary>
        private static TreeView Tree(Panel panel)
        {
            return panel.Control.Controls.OfType<TreeView>().Single();
        }

        /// <summary>
        /// Reaches the GridView through the PropertiesControl child and its only GridControl. Both
        /// lookups use Single, and the cast fails if MainView is not a GridView.
        /// </summary>
        private static GridView Grid(Panel panel)
        {
            PropertiesControl properties = panel.Control.Controls.OfType<PropertiesControl>().Single();
            return (GridView)properties.Controls.OfType<GridControl>().Single().MainView;
        }

        /// <summary>
        /// Reads every shown row as first-column text, "=", second-column text, e.g.
        /// "Alias=engine". The text is the cells' formatted display text, so it shows what the grid
        /// displays rather than the bound item's raw value.
        /// </summary>
        private static List<string> GridRows(Panel panel)
        {
            GridView view = Grid(panel);
            return Enumerable.Range(0, view.RowCount)
                .Select(row => view.GetRowCellDisplayText(row, view.Columns[0]) + "=" + view.GetRowCellDisplayText(row, view.Columns[1])).ToList();
        }

        /// <summary>
        /// Collects the item's commands and returns the one of type T. Single throws when there are
        /// none or more than one, so each call also asserts that the item offers that command
        /// exactly once.
        /// </summary>
        private static IMenuCommand Command<T>(IPresentableObject item)
        {
            List<IMenuCommand> commands = new List<IMenuCommand>();
            item.GetCommands(commands);
            return commands.OfType<T>().Cast<IMenuCommand>().Single();
        }

        [Fact]
        public void Job01_TreeShowsBusesChannelsPlaceholdersAndDatabaseDetails()
        {
            using (Panel panel = new Panel())
            {
                string file = panel.File("engine.dbc", Panel.Dbc("CAN"));
                // The expected tree below has CAN with two enabled channels and two grayed
                // "Channel Disabled" nodes. The database opened on channel 4 sits under the fourth
                // node.
                Assert.True(panel.Model.CreateDatabaseLoader(file, BusType.bus_can).OpenDatabase(file, BusType.bus_can, 4));

                // Bus nodes under the root are expected in a fixed order: CAN, LIN, FlexRay, MOST,
                // Ethernet, Wlan.
                TreeNode root = Tree(panel).Nodes[0];
                Assert.Equal("Channels", root.Text);
                Assert.Equal(new[] { "CAN", "LIN", "FlexRay", "MOST", "Ethernet", "Wlan" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
                TreeNode can = root.Nodes[0];
                Assert.Equal("Network.png", can.ImageKey);
                Assert.Equal(new[] { "Channel 1", "Channel 2", "Channel Disabled", "Channel Disabled" }, can.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "Channel.png", "Channel.png", "ChannelDisabled.png", "ChannelDisabled.png" }, can.Nodes.Cast<TreeNode>().Select(n => n.ImageKey));
                Assert.Equal(Color.Gray, can.Nodes[3].ForeColor);
                TreeNode db = can.Nodes[3].Nodes[0];
                Assert.Equal("engine", db.Text);
                Assert.Equal("databaseCANDBC.png", db.ImageKey);

                // Selecting a database node fills the detail grid with three rows: alias, file
                // name and full path.
                Tree(panel).SelectedNode = db;
                Assert.Equal(new[] { "Alias=engine", "Database File=engine.dbc", "Database Path=" + file }, GridRows(panel));
            }
            // A detail grid closed before Init is disposed without the model.
            new PropertiesControl().Dispose();
        }

        [Fact]
        public void Job02_RootMenuOpensEachFileOnItsBus()
        {
            using (Panel panel = new Panel())
            {
                // Mirrors opening from the root menu, where the loader is chosen from the file
                // alone. A null loader and a failed open both count as false, which is what the
                // text file at the end expects.
                Func<string, bool> open = file =>
                {
                    IDBLoader loader = panel.Model.CreateDatabaseLoader(file);
                    return loader != null && loader.OpenDatabase(file);
                };
                Assert.True(open(panel.File("can1.dbc", Panel.Dbc("CAN"))));
                Assert.True(open(panel.File("can2.dbc", Panel.Dbc("CAN FD"))));
                Assert.True(open(panel.File("can3.dbc", Panel.Dbc("CAN"))));
                Assert.True(open(panel.File("net.arxml", Panel.Arxml("CAN-CLUSTER", "X"))));
                Assert.True(open(panel.File("wild.dbc", Panel.Dbc(null))));
                Assert.True(open(panel.File("body.ldf", "LIN_description_file;")));
                Assert.True(open(panel.File("catalog.xml", "<FunctionCatalog/>")));
                Assert.False(open(panel.File("notes.txt", "")));

                // Each CAN file takes the next channel, including the ARXML and the DBC written by
                // Dbc(null), so five files give channels 1 to 5. The host's configured CAN count
                // therefore becomes 5. The ARXML entry is named X from its content, not "net" from
                // its file name.
                Assert.Equal("1:can1 | 2:can2 | 3:can3 | 4:X | 5:wild", panel.Tree(BusType.bus_can));
                Assert.IsType<DBCWildcardDB>(panel.Item("wild"));
                Assert.Equal("1:body", panel.Tree(BusType.bus_lin));
                Assert.Equal("1:catalog", panel.Tree(BusType.bus_most));
                Assert.IsType<MostFCatDatabase>(panel.Item("catalog"));
                Assert.Equal(5, panel.Application.AssignDBHost.GetConfiguredChannels(BusType.bus_can));
                Assert.True(panel.Application.HostConfiguration.Modified);
            }
        }

        [Fact]
        public void Job03_BusAndChannelMenusKeepTheLinRules()
        {
            using (Panel panel = new Panel())
            {
                // Reads the private mFilter of a LIN browse dialog by reflection; the filter is
                // expected to end with the .ldf pattern.
                string filter = (string)typeof(BrowseDatabaseFileDialog).GetField("mFilter", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(new BrowseDatabaseFileDialog(BusType.bus_lin));
                Assert.EndsWith("(*.ldf)|*.ldf", filter);

                string can = panel.File("can.dbc", Panel.Dbc("CAN"));
                Assert.True(panel.Model.CreateDatabaseLoader(can, BusType.bus_can).OpenDatabase(can, BusType.bus_can));
                string body = panel.File("body.ldf", "LIN_description_file;");
                string door = panel.File("door.ldf", "LIN_description_file;");
                string linDbc = panel.File("lin.dbc", Panel.Dbc("LIN"));
                Assert.True(panel.Model.CreateDatabaseLoader(body, BusType.bus_lin).OpenDatabase(body, BusType.bus_lin, 1));
                // A second LDF on a LIN channel that already has one is refused, and by default a
                // LIN DBC is refused as well. Both attempts run inside panel.Answer, and the test
                // expects their two messages in this order.
                Assert.False(panel.Answer(() => panel.Model.CreateDatabaseLoader(door, BusType.bus_lin).OpenDatabase(door, BusType.bus_lin, 1)));
                Assert.False(panel.Answer(() => panel.Model.CreateDatabaseLoader(linDbc, BusType.bus_lin).OpenDatabase(linDbc, BusType.bus_lin)));
                Assert.Equal(new[] { TextResources.MSG_ERROR_OPEN_LIN_DATABASE_CONFLICT, TextResources.MSG_LIN_DBC_NOT_ALLOWED }, panel.Messages);
                // "2:" is CAN channel 2 shown empty. The refused files add nothing on either bus.
                Assert.Equal("1:can | 2:", panel.Tree(BusType.bus_can));
                Assert.Equal("1:body", panel.Tree(BusType.bus_lin));
            }
            // This panel starts with setting text holding LIN_DBC_DB_allowed=1. With it, the LIN
            // DBC opens and is held as a CANDatabase item.
            using (Panel panel = new Panel("[LIN]\nLIN_DBC_DB_allowed=1\n"))
            {
                string linDbc = panel.File("lin.dbc", Panel.Dbc("LIN"));
                Assert.True(panel.Model.CreateDatabaseLoader(linDbc, BusType.bus_lin).OpenDatabase(linDbc, BusType.bus_lin));
                Assert.Equal("1:lin", panel.Tree(BusType.bus_lin));
                Assert.IsType<CANDatabase>(panel.Item("lin"));
            }
        }

        [Fact]
        public void Job04_CloseOnOneChannelThenAllOfAChannel()
        {
            using (Panel panel = new Panel())
            {
                string file = panel.File("engine.dbc", Panel.Dbc("CAN"));
                Assert.True(panel.Model.CreateDatabaseLoader(file, BusType.bus_can).OpenDatabase(file, BusType.bus_can, 1));
                Assert.True(panel.Model.CreateDatabaseLoader(file, BusType.bus_can).OpenDatabase(file, BusType.bus_can, 2));
                Assert.Equal("1:engine | 2:engine", panel.Tree(BusType.bus_can));

                // Closing through channel 1's item removes only that channel's assignment; the
                // database stays on channel 2.
                IDatabaseItem onFirst = panel.Channel(BusType.bus_can, 1).GetDatabases()[0];
                Command<CmdDatabaseCloseChannelDatabase>(onFirst).Execute(null, EventArgs.Empty);
                Assert.Equal("1: | 2:engine", panel.Tree(BusType.bus_can));

                // Closing all databases on channel 2 removes the last assignment. With no channel
                // left, the manager holds no database at all.
                Command<CmdCloseAllChannelDatabases>(panel.Channel(BusType.bus_can, 2)).Execute(null, EventArgs.Empty);
                Assert.Equal("1: | 2:", panel.Tree(BusType.bus_can));
                Assert.Empty(panel.Manager.GetDatabases());
            }
        }

        /// <summary>
        /// Each row gives the bus, a first file and its kind, a replacement of the same kind, and a
        /// file of another kind that the replace must refuse.
        /// </summary>
        [Theory]
        [InlineData(BusType.bus_can, "a.dbc", "CAN", "b.dbc", "CAN", "c.ldf")]
        [InlineData(BusType.bus_can, "a.dbc", null, "b.dbc", null, "c.dbc")]
        [InlineData(BusType.bus_lin, "a.ldf", null, "b.ldf", null, "c.dbc")]
        [InlineData(BusType.bus_flexray, "a.xml", "FlexRay", "b.xml", "FlexRay", "c.dbc")]
        [InlineData(BusType.bus_ethernet, "a.arxml", "ETHERNET-CLUSTER", "b.arxml", "ETHERNET-CLUSTER", "c.ldf")]
        [InlineData(BusType.bus_can, "a.arxml", "CAN-CLUSTER", "b.arxml", "CAN-CLUSTER", "c.dbc")]
        [InlineData(BusType.bus_wlan, "a.xml", "WLAN", "b.xml", "WLAN", "c.arxml")]
        [InlineData(BusType.bus_most, "a.xml", null, "b.xml", null, "c.dbc")]
        public void Job05_ReplaceWithAFileOfItsKind(BusType bus, string first, string kind, string second, string secondKind, string wrong)
        {
            using (Panel panel = new Panel())
            {
                // Builds file content by extension. A .dbc gets the given bus, a .ldf gets LIN
                // text, and a .arxml gets the cluster (CAN-CLUSTER when null). Any other file is a
                // function catalog when the kind is null and FIBEX with that cluster otherwise.
                // The first letter of the name is passed as the item name, so "a.xml" yields item
                // a.
                Func<string, string, string> write = (name, cluster) => panel.File(name,
                    name.EndsWith(".dbc") ? Panel.Dbc(cluster) : name.EndsWith(".ldf") ? "LIN_description_file;"
                    : name.EndsWith(".arxml") ? Panel.Arxml(cluster ?? "CAN-CLUSTER", name.Substring(0, 1))
                    : cluster == null ? "<FunctionCatalog/>" : Panel.Fibex(cluster, name.Substring(0, 1)));
                string firstFile = write(first, kind);
                IDBLoader loader = panel.Model.CreateDatabaseLoader(firstFile, bus);
                // Only the CAN row with a null kind is opened as from the root menu, with the
                // loader chosen from the file alone; every other row opens through the loader made
                // for the bus.
                Assert.True(kind == null && bus == BusType.bus_can ? panel.Model.CreateDatabaseLoader(firstFile).OpenDatabase(firstFile) : loader.OpenDatabase(firstFile, bus));
                IDatabaseItem item = panel.Item("a");
                int channel = item.Channel.ChannelNumber;

                // A replacement of the same kind must keep the item's class and channel, remove
                // the old name, and raise no message.
                Assert.True(panel.Answer(() => item.ReplaceDatabase(write(second, secondKind))));
                Assert.Null(panel.Item("a"));
                IDatabaseItem replaced = panel.Item("b");
                Assert.Equal(item.GetType(), replaced.GetType());
                Assert.Equal(channel, replaced.Channel.ChannelNumber);
                Assert.Empty(panel.Messages);

                // A file of another kind, written with the CAN cluster, must be refused with a
                // message and leave item b in place.
                Assert.False(panel.Answer(() => replaced.ReplaceDatabase(write(wrong, "CAN"))));
                Assert.NotEmpty(panel.Messages);
                Assert.NotNull(panel.Item("b"));
            }
        }

        [Fact]
        public void Job05_ReplaceOnOneChannelOfARenamedDatabase()
        {
            using (Panel panel = new Panel())
            {
                string x = panel.File("x.arxml", Panel.Arxml("CAN-CLUSTER", "X"));
                string y = panel.File("y.arxml", Panel.Arxml("CAN-CLUSTER", "Y"));
                Assert.True(panel.Model.CreateDatabaseLoader(x, BusType.bus_can).OpenDatabase(x, BusType.bus_can, 1));
                Assert.True(panel.Model.CreateDatabaseLoader(x, BusType.bus_can).OpenDatabase(x, BusType.bus_can, 2));
                Assert.True(panel.Model.CreateDatabaseLoader(y, BusType.bus_can).OpenDatabase(y, BusType.bus_can));
                // At this point X is open on channels 1 and 2 and Y on channel 3. Renaming X
                // affects both of its assignments.
                Assert.True(panel.Item("X").Database.Rename("Renamed"));

                // Replacing on channel 1 swaps only that channel's assignment to Y. Channel 2
                // keeps the renamed X, and Y now sits on channels 1 and 3.
                Assert.True(panel.Channel(BusType.bus_can, 1).GetDatabases()[0].ReplaceDatabase(y));
                Assert.Equal("1:Y | 2:Renamed | 3:Y", panel.Tree(BusType.bus_can));
            }
        }

        [Fact]
        public void Job06_EditorIsAskedAndARefusalIsShown()
        {
            using (Panel panel = new Panel())
            {
                string file = panel.File("engine.dbc", Panel.Dbc("CAN"));
                Assert.True(panel.Model.CreateDatabaseLoader(file).OpenDatabase(file));
                IDatabaseItem item = panel.Item("engine");
                // The default command opens the editor. The expected console line carries the
                // database name, the file path and bus_can.
                Assert.Equal("editor engine  " + file + " bus_can", Output(() => item.ProcessDefaultCommand()).Trim());

                File.Delete(file);
                // With the file deleted, the editor command is expected to report
                // MSG_ERROR_OPEN_DB_WITH_EDITOR. The true the lambda returns is not checked.
                panel.Answer(() => { Command<CmdOpenDatabaseWithEditor>(item).Execute(null, EventArgs.Empty); return true; });
                Assert.Equal(new[] { TextResources.MSG_ERROR_OPEN_DB_WITH_EDITOR }, panel.Messages);
            }
        }

        [Fact]
        public void Job07_FolderIsShownInTheFileManager()
        {
            using (Panel panel = new Panel())
            {
                string file = panel.File("engine.dbc", Panel.Dbc("CAN"));
                Assert.True(panel.Model.CreateDatabaseLoader(file).OpenDatabase(file));
                string shown = Path.Combine(panel.Folder, "shown.txt");
                // A shell script named explorer.exe writes its arguments to shown.txt, and chmod
                // makes it executable. Putting the panel folder first on PATH lets a start of
                // explorer.exe by name find this script.
                string explorer = panel.File("explorer.exe", "#!/bin/sh\necho \"$@\" > " + shown + "\n");
                System.Diagnostics.Process.Start("chmod", "+x " + explorer).WaitForExit();
                string path = Environment.GetEnvironmentVariable("PATH");
                Environment.SetEnvironmentVariable("PATH", panel.Folder + ":" + path);
                try
                {
                    Command<CmdBrowseDatabaseWithExplorer>(panel.Item("engine")).Execute(null, EventArgs.Empty);
                    // The started process is not awaited, so the test polls for shown.txt up to
                    // 100 times at 50 ms, about 5 s in all. It then waits another 100 ms so the
                    // script can finish writing.
                    for (int i = 0; i < 100 && !File.Exists(shown); i++)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                    System.Threading.Thread.Sleep(100);
                }
                finally
                {
                    // PATH is restored even when the command throws, so later tests do not run
                    // this script.
                    Environment.SetEnvironmentVariable("PATH", path);
                }
                // The file manager is expected to receive /select, followed by the database's full
                // path.
                Assert.Equal("/select," + file, File.ReadAllText(shown).Trim());
            }
        }

        [Fact]
        public void Job08_DropFilesAndDragDatabases()
        {
            using (Panel panel = new Panel())
            {
                // Dropping a file on the root, on the LIN bus or on CAN channel 2 opens it there.
                // The drop of the empty LDF onto the LIN bus is expected to succeed.
                Assert.True(panel.Root.DropFile(panel.File("a.dbc", Panel.Dbc("CAN"))));
                Assert.True(panel.Bus(BusType.bus_lin).DropFile(panel.File("body.ldf", "")));
                Assert.True(panel.Channel(BusType.bus_can, 2).DropFile(panel.File("b.dbc", Panel.Dbc("CAN"))));
                Assert.False(panel.Root.IsValidFileDropTarget(panel.File("notes.txt", "")));
                Assert.Equal("1:a | 2:b", panel.Tree(BusType.bus_can));
                Assert.Equal("1:body", panel.Tree(BusType.bus_lin));

                // A CAN database is not a valid target on a LIN channel but is on another CAN
                // channel. MoveItem takes a off channel 1, giving "2:a,b".
                Assert.False(panel.Channel(BusType.bus_lin, 1).IsValidDropTarget(panel.Item("a")));
                Assert.True(panel.Channel(BusType.bus_can, 2).IsValidDropTarget(panel.Item("a")));
                panel.Channel(BusType.bus_can, 2).MoveItem(panel.Item("a"));
                Assert.Equal("1: | 2:a,b", panel.Tree(BusType.bus_can));

                // AddItem, unlike MoveItem, keeps the source assignment, so b ends up on channels
                // 1 and 2.
                panel.Channel(BusType.bus_can, 1).AddItem(panel.Item("b"));
                Assert.Equal("1:b | 2:a,b", panel.Tree(BusType.bus_can));

                IDatabaseItem a = panel.Channel(BusType.bus_can, 2).GetDatabases()[0];
                IDatabaseItem b = panel.Channel(BusType.bus_can, 2).GetDatabases()[1];
                // Dropping b onto a, both on channel 2, reorders them so that b comes first.
                Assert.True(a.IsValidDropTarget(b));
                Assert.True(a.MoveItem(b));
                Assert.Equal("1:b | 2:b,a", panel.Tree(BusType.bus_can));

                // Moving a database onto the root takes it off its channel and puts it on a new
                // one: a leaves channel 2 for channel 3.
                Assert.True(panel.Root.IsValidDropTarget(panel.Item("a")));
                panel.Root.MoveItem(panel.Channel(BusType.bus_can, 2).GetDatabases()[1]);
                Assert.Equal("1:b | 2:b | 3:a", panel.Tree(BusType.bus_can));
            }
        }

        private static PropertiesControl Properties(Panel panel)
        {
            return panel.Control.Controls.OfType<PropertiesControl>().Single();
        }

        /// <summary>
        /// Types the value into the alias cell of the grid as the user does; false when no editor
        /// opened.
        /// </summary>
        private static bool EditAlias(Panel panel, string value)
        {
            GridView view = Grid(panel);
            // Row 0, column 1 is the alias value cell, matching the first grid row "Alias=…".
            view.FocusedRowHandle = 0;
            view.FocusedColumn = view.Columns[1];
            // No editor opens when the column is read-only or a ShowingEditor handler cancels;
            // that case is returned as false.
            view.ShowEditor();
            if (!view.IsEditing)
            {
                return false;
            }
            view.EditingValue = value;
            // Closing the editor pushes the typed text to the row's item. A value the panel
            // rejects leaves the shown alias unchanged.
            view.CloseEditor();
            return true;
        }

        [Fact]
        public void Job09_RenameThroughTheAliasCell()
        {
            using (Panel panel = new Panel())
            {
                string file = panel.File("engine.dbc", Panel.Dbc("CAN"));
                Assert.True(panel.Model.CreateDatabaseLoader(file).OpenDatabase(file));
                // Selecting the item through the model fills the grid, so the alias cell edited
                // below belongs to engine.
                panel.Model.SetSelectedItem(panel.Item("engine"));

                Assert.True(EditAlias(panel, "Motor_2"));
                Assert.Equal("Motor_2", panel.Manager.GetDatabases().Single().Name);
                Assert.Equal("1:Motor_2 | 2:", panel.Tree(BusType.bus_can));
                Assert.StartsWith("Alias=Motor_2", GridRows(panel)[0]);

                // An empty alias, one of 33 characters and one containing a space all open the
                // editor but are not taken. The grid and the database keep Motor_2.
                foreach (string invalid in new[] { "", new string('a', 33), "motor 2" })
                {
                    Assert.True(EditAlias(panel, invalid));
                    Assert.StartsWith("Alias=Motor_2", GridRows(panel)[0]);
                }
                Assert.Equal("Motor_2", panel.Manager.GetDatabases().Single().Name);
            }
        }

        [Fact]
        public void Job10_MeasurementLocksEveryChangingCommand()
        {
            using (Panel panel = new Panel())
            {
                string file = panel.File("engine.dbc", Panel.Dbc("CAN"));
                Assert.True(panel.Model.CreateDatabaseLoader(file).OpenDatabase(file));
                IDatabaseItem item = panel.Item("engine");
                panel.Model.SetSelectedItem(item);
                IPresentableObject[] objects = { panel.Root, panel.Bus(BusType.bus_can), panel.Channel(BusType.bus_can, 1), item };
                // Lists the names of the enabled commands over root, bus, channel and item, in
                // that order; ToList takes a fresh snapshot on each call.
                Func<IEnumerable<string>> enabled = () => objects.SelectMany(o =>
                {
                    List<IMenuCommand> commands = new List<IMenuCommand>();
                    o.GetCommands(commands);
                    return commands.Where(c => c.Enabled).Select(c => c.Name);
                }).ToList();

                // During a measurement only the open-folder command stays enabled and the alias
                // cell opens no editor. A close command run anyway leaves the tree unchanged.
                panel.Provider.InitMeasurement();
                panel.Provider.StartMeasurement();
                Assert.Equal(new[] { TextResources.CMD_OPEN_DATABASE_FOLDER }, enabled());
                Assert.False(EditAlias(panel, "motor"));
                Command<CmdDatabaseCloseChannelDatabase>(item).Execute(null, EventArgs.Empty);
                Assert.Equal("1:engine | 2:", panel.Tree(BusType.bus_can));

                // After stop and end, 8 commands across the four objects are enabled again and the
                // alias can be renamed.
                panel.Provider.StopMeasurement();
                panel.Provider.EndMeasurement();
                Assert.Equal(8, enabled().Count());
                Assert.True(EditAlias(panel, "motor"));
                Assert.Equal("1:motor | 2:", panel.Tree(BusType.bus_can));
            }
        }

        [Fact]
        public void Job11_HelpAndKeysGoToTheHost()
        {
            using (Panel panel = new Panel())
            {
                // The provider's HelpRequested is expected to return true and write the help line.
                // OnHelpRequested on the tree, invoked by reflection, is expected to write the
                // same line, and OnKeyDown with F5 to write "key F5".
                Assert.Equal("help 4901", Output(() => Assert.True(panel.Provider.HelpRequested())).Trim());
                TreeView tree = Tree(panel);
                MethodInfo onHelp = typeof(Control).GetMethod("OnHelpRequested", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal("help 4901", Output(() => onHelp.Invoke(tree, new object[] { new HelpEventArgs(Point.Empty) })).Trim());
                MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal("key F5", Output(() => onKeyDown.Invoke(tree, new object[] { new KeyEventArgs(Keys.F5) })).Trim());
            }
        }

        [Fact]
        public void Job12_TreeFollowsTheHostAndKeepsTheSelection()
        {
            using (Panel panel = new Panel())
            {
                string file = panel.File("engine.dbc", Panel.Dbc("CAN"));
                Assert.True(panel.Model.CreateDatabaseLoader(file).OpenDatabase(file));
                // Selects the first database under CAN channel 1. The selected text is
                // name@channel, e.g. "engine@1".
                Tree(panel).SelectedNode = Tree(panel).Nodes[0].Nodes[0].Nodes[0].Nodes[0];
                Func<string> selected = () => ((IDatabaseItem)panel.Model.SelectedItem).Database.Name + "@" + ((IDatabaseItem)panel.Model.SelectedItem).Channel.ChannelNumber;

                // A rename made on the manager, not through a panel command, is expected to reach
                // both the tree and the selection.
                panel.Manager.RenameDatabase("engine", "motor");
                Assert.Equal("1:motor | 2:", panel.Tree(BusType.bus_can));
                Assert.Equal("motor@1", selected());

                // Raising the CAN count to 3 and then changing the setting file shows channel 3 in
                // the tree.
                panel.Application.Host.SetConfiguredChannels(BusType.bus_can, 3);
                panel.Application.HostOptions.ChangeSettingFile(null);
                Assert.Equal("1:motor | 2: | 3:", panel.Tree(BusType.bus_can));
                Assert.Equal("motor@1", selected());

                Assert.True(panel.Bus(BusType.bus_can).IsValidFileDropTarget(file));
                // Dropping the same file on channel 3 adds a second assignment without moving the
                // selection off channel 1.
                Assert.True(panel.Channel(BusType.bus_can, 3).DropFile(file));
                Assert.Equal("1:motor | 2: | 3:motor", panel.Tree(BusType.bus_can));
                Assert.Equal("motor@1", selected());

                // After the count drops to 1 and a configuration opens, the tree still shows
                // channels 2 and 3. Channel 2 is expected to be an UnconfiguredChannel.
                panel.Application.Host.SetConfiguredChannels(BusType.bus_can, 1);
                panel.Application.HostConfiguration.RaiseConfigurationOpened();
                Assert.Equal("1:motor | 2: | 3:motor", panel.Tree(BusType.bus_can));
                Assert.IsType<UnconfiguredChannel>(panel.Channel(BusType.bus_can, 2));
                Assert.Equal("motor@1", selected());
                // Counts the CAN bus's 3 channel nodes, the 1 database under channel 1, and 1
                // more: 3 + 1 + 1 = 5.
                Assert.Equal(5, Tree(panel).Nodes[0].Nodes[0].Nodes.Count + Tree(panel).Nodes[0].Nodes[0].Nodes[0].Nodes.Count + 1);

                // A channel above the bus maximum is left out of the tree.
                DatabaseInfo info = panel.Manager.GetDatabases().Single();
                info.ChannelAssignment.AddChannel((ushort)(AssignDBHost.MaxChannels + 1));
                // The assignment is written back and a change notification raised, so the tree
                // reads the manager again.
                panel.Manager.SetChannelAssignment(info.Name, info.ChannelAssignment);
                panel.Manager.TriggerDBChangeNotification();
                Assert.Equal("1:motor | 2: | 3:motor", panel.Tree(BusType.bus_can));
            }
        }

        [Fact]
        public void Job13_SavedConfigurationOpensWithTheWildcardInPlace()
        {
            // GetTempFileName creates the file that Save overwrites. It and the DBC copy beside it
            // are deleted in finally.
            string saved = Path.GetTempFileName();
            try
            {
                using (Panel panel = new Panel())
                {
                    string file = panel.File("wild.dbc", Panel.Dbc(null));
                    File.Copy(file, saved + ".dbc", true);
                    string wild = saved + ".dbc";
                    Assert.True(panel.Model.CreateDatabaseLoader(wild).OpenDatabase(wild));
                    IDatabaseItem item = ((RootChannelItem)panel.Root).GetDatabases().Single();
                    // The wildcard opens on channel 3 and is moved to channel 2 before the save. A
                    // reopened item on channel 2 therefore means the placement was restored from
                    // the file.
                    Assert.Equal(3, item.Channel.ChannelNumber);
                    panel.Channel(BusType.bus_can, 2).MoveItem(item);
                    new ConfigurationStore(panel.Application).Save(saved, panel.Provider);
                }
                using (Panel panel = new Panel())
                {
                    // The second panel's own provider is disposed and the one read from the file
                    // is started in its place. The host's CAN count of 3 comes back with it.
                    panel.Provider.Dispose();
                    panel.Start((AssignDatabaseProvider)new ConfigurationStore(panel.Application).Open(saved));
                    IDatabaseItem item = ((RootChannelItem)panel.Root).GetDatabases().Single();
                    Assert.IsType<DBCWildcardDB>(item);
                    Assert.Equal(2, item.Channel.ChannelNumber);
                    Assert.Equal(3, panel.Application.AssignDBHost.GetConfiguredChannels(BusType.bus_can));

                    // A configuration of patch level 1 carries no mapping: the wildcard goes to
                    // channel 1 of the first bus.
                    SerializationInfo info = new SerializationInfo(typeof(AssignDatabaseProvider), new FormatterConverter());
                    // Calls the private deserializing constructor with a SerializationInfo holding
                    // only version 1.0.1 and the application.
                    info.AddValue("SerializationVersion", new SerializationVersion(1, 0, 1));
                    info.AddValue("Application", panel.Application);
                    panel.Provider.Dispose();
                    panel.Start((AssignDatabaseProvider)typeof(AssignDatabaseProvider)
                        .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null)
                        .Invoke(new object[] { info, new StreamingContext() }));
                    // ConfigurationOpened is raised as ConfigurationStore.Open would after
                    // restoring the host; only after that is the item's channel checked.
                    panel.Application.HostConfiguration.RaiseConfigurationOpened();
                    Assert.Equal(1, ((RootChannelItem)panel.Root).GetDatabases().Single().Channel.ChannelNumber);
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary configuration and its DBC
                // copy do not remain on disk.
                File.Delete(saved);
                File.Delete(saved + ".dbc");
            }
        }
    }
}
