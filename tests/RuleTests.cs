/*
 * xUnit facts check the rules that assigning databases depends on. They cover which file type each
 * extension gives and which buses accept it, which alias names are valid, and which loader is
 * chosen for a file and a bus. They also check how far CAN channels grow before a drop is refused
 * and how wildcard mappings follow renames, channel cuts and closed databases. The first two facts
 * call Utils directly, while each later fact builds its own Panel and disposes it at the end of
 * its using block.
 */
using System;
using System.Linq;
using Vector.CANalyzer.Database;
using Vector.COMdbLib;
using Xunit;

namespace Vector.CANalyzer.AssignDB.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void FileTypesAndTheBusesThatTakeThem()
        {
            // The extension is matched without regard to case, so "A.DBC" gives DBC.
            Assert.Equal(DatabaseFileType.DBC, Utils.GetDatabaseFileType("A.DBC"));
            Assert.Equal(DatabaseFileType.XML, Utils.GetDatabaseFileType("a.xml"));
            Assert.Equal(DatabaseFileType.ARXML, Utils.GetDatabaseFileType("a.arxml"));
            Assert.Equal(DatabaseFileType.LDF, Utils.GetDatabaseFileType("a.ldf"));
            Assert.Equal(DatabaseFileType.NCF, Utils.GetDatabaseFileType("a.ncf"));
            Assert.Equal(DatabaseFileType.Unknown, Utils.GetDatabaseFileType("a.txt"));

            // Support depends on the bus as well as the type: LDF is taken on LIN only, ARXML on
            // Ethernet but not WLAN or MOST, and XML on MOST but not LIN.
            Assert.True(Utils.SupportsDatabaseFile("a.ldf", BusType.bus_lin));
            Assert.False(Utils.SupportsDatabaseFile("a.ldf", BusType.bus_can));
            Assert.True(Utils.SupportsDatabaseFile("a.arxml", BusType.bus_ethernet));
            Assert.False(Utils.SupportsDatabaseFile("a.arxml", BusType.bus_wlan));
            Assert.False(Utils.SupportsDatabaseFile("a.arxml", BusType.bus_most));
            Assert.True(Utils.SupportsDatabaseFile("a.xml", BusType.bus_most));
            Assert.False(Utils.SupportsDatabaseFile("a.xml", BusType.bus_lin));
            // A wildcard bus takes a DBC but not an XML file.
            Assert.True(Utils.SupportsDatabaseFile("a.dbc", BusType.bus_wildcard));
            Assert.False(Utils.SupportsDatabaseFile("a.xml", BusType.bus_wildcard));
            // NCF is a known type, yet not even LIN takes it.
            Assert.False(Utils.SupportsDatabaseFile("a.ncf", BusType.bus_lin));
        }

        [Fact]
        public void AliasNames()
        {
            Assert.True(Utils.IsValidAliasName("Engine_2"));
            // The limit is 32 characters: 32 are accepted and 33 refused.
            Assert.True(Utils.IsValidAliasName(new string('a', 32)));
            Assert.False(Utils.IsValidAliasName(new string('a', 33)));
            Assert.False(Utils.IsValidAliasName(""));
            // Spaces, hyphens and a non-ASCII letter are refused, as is the empty name; letters,
            // digits and underscores pass.
            Assert.False(Utils.IsValidAliasName("engine 2"));
            Assert.False(Utils.IsValidAliasName("engine-2"));
            Assert.False(Utils.IsValidAliasName("Motor\u00e4"));
        }

        [Fact]
        public void LoaderFollowsFileAndBus()
        {
            using (Panel panel = new Panel())
            {
                string dbc = panel.File("a.dbc", Panel.Dbc("CAN"));
                string arxml = panel.File("a.arxml", Panel.Arxml("CAN-CLUSTER", "A"));
                string fibex = panel.File("f.xml", Panel.Fibex("FlexRay", "F"));
                string catalog = panel.File("c.xml", "<FunctionCatalog/>");
                string ldf = panel.File("a.ldf", "");
                // Wraps the loader lookup so each assert compares a type, or null when no loader
                // is found.
                Func<string, BusType, Type> loader = (file, bus) => { IDBLoader l = panel.Model.CreateDatabaseLoader(file, bus); return l == null ? null : l.GetType(); };

                // The same file gets different loaders on different buses: ARXML gives the Autosar
                // loader on CAN and FlexRay but the FIBEX loader on Ethernet, and FIBEX goes to
                // Car2x on WLAN.
                Assert.Equal(typeof(DBCDatabaseLoader), loader(dbc, BusType.bus_can));
                Assert.Equal(typeof(AutosarDatabaseLoader), loader(arxml, BusType.bus_can));
                Assert.Equal(typeof(FibexDatabaseLoader), loader(fibex, BusType.bus_flexray));
                Assert.Equal(typeof(AutosarDatabaseLoader), loader(arxml, BusType.bus_flexray));
                Assert.Equal(typeof(LINDatabaseLoader), loader(ldf, BusType.bus_lin));
                Assert.Equal(typeof(DBCDatabaseLoader), loader(dbc, BusType.bus_most));
                Assert.Equal(typeof(MOSTDatabaseLoader), loader(catalog, BusType.bus_most));
                Assert.Equal(typeof(FibexDatabaseLoader), loader(arxml, BusType.bus_ethernet));
                Assert.Equal(typeof(Car2xDatabaseLoader), loader(fibex, BusType.bus_wlan));
                // No loader fits ARXML on WLAN or DBC on J1708.
                Assert.Null(loader(arxml, BusType.bus_wlan));
                Assert.Null(loader(dbc, BusType.bus_j1708));

                // Without a bus the file alone decides: FIBEX and ARXML both get the Autosar
                // loader, and NCF gets none.
                Assert.IsType<AutosarDatabaseLoader>(panel.Model.CreateDatabaseLoader(fibex));
                Assert.IsType<AutosarDatabaseLoader>(panel.Model.CreateDatabaseLoader(arxml));
                Assert.IsType<MOSTDatabaseLoader>(panel.Model.CreateDatabaseLoader(catalog));
                Assert.IsType<LINDatabaseLoader>(panel.Model.CreateDatabaseLoader(ldf));
                Assert.Null(panel.Model.CreateDatabaseLoader(panel.File("a.ncf", "")));
            }
        }

        [Fact]
        public void ChannelsAreAddedUpToTheMaximum()
        {
            // The panel starts one channel short, so the last drop of the loop must add a channel
            // before the host reports MaxChannels.
            using (Panel panel = new Panel(canChannels: AssignDBHost.MaxChannels - 1))
            {
                for (int i = 1; i <= AssignDBHost.MaxChannels; i++)
                {
                    string file = panel.File("db" + i + ".dbc", Panel.Dbc("CAN"));
                    Assert.True(panel.Bus(BusType.bus_can).DropFile(file));
                    Assert.Equal("db" + i, panel.Channel(BusType.bus_can, i).GetDatabases().Single().Database.Name);
                }
                Assert.Equal(AssignDBHost.MaxChannels, panel.Application.AssignDBHost.GetConfiguredChannels(BusType.bus_can));

                string last = panel.File("last.dbc", Panel.Dbc("CAN"));
                // The drop past the maximum fails and shows exactly one message, the max-channels
                // text, and the channel count stays at MaxChannels.
                Assert.False(panel.Answer(() => panel.Bus(BusType.bus_can).DropFile(last)));
                Assert.Equal(new[] { TextResources.MSG_OPEN_DB_ERROR_MAX_CHANNELS }, panel.Messages);
                Assert.Equal(AssignDBHost.MaxChannels, panel.Bus(BusType.bus_can).GetChannels().Count);
                // Asking for more channels than the maximum gives null.
                Assert.Null(panel.Bus(BusType.bus_can).CreateChannels(AssignDBHost.MaxChannels + 1));

                // A network open on every channel stays open when no channel can be added for it.
                string fibex = panel.File("fr.xml", Panel.Fibex("FlexRay", "F"));
                // With FlexRay at the maximum, opening on each channel number in turn succeeds and
                // assigns F to every channel.
                panel.Application.Host.SetConfiguredChannels(BusType.bus_flexray, AssignDBHost.MaxChannels);
                for (int i = 1; i <= AssignDBHost.MaxChannels; i++)
                {
                    Assert.True(panel.Model.CreateDatabaseLoader(fibex, BusType.bus_flexray).OpenDatabase(fibex, BusType.bus_flexray, i));
                }
                Assert.False(panel.Answer(() => panel.Model.CreateDatabaseLoader(fibex, BusType.bus_flexray).OpenDatabase(fibex, BusType.bus_flexray)));
                Assert.Equal(AssignDBHost.MaxChannels, panel.Manager.GetDatabases().Single(db => db.Name == "F").ChannelAssignment.GetAllChannels().Count());
            }
        }

        [Fact]
        public void WildcardMappingsFollowTheChannelsAndTheirDatabases()
        {
            using (Panel panel = new Panel())
            {
                string wild = panel.File("wild.dbc", Panel.Dbc(null));
                // With the default two CAN channels, a DBC without a BusType dropped on the root
                // lands on channel 3, and its mapping records 3.
                Assert.True(panel.Root.DropFile(wild));
                Assert.Equal(3, panel.Item("wild").Channel.ChannelNumber);
                Assert.Equal(3, panel.Model.MappingConfiguration["wild"].Channel);

                // A renamed wildcard keeps its mapping under the new name; a refused name, here
                // another wildcard's, leaves both mappings as they were.
                Assert.True(panel.Root.DropFile(panel.File("other.dbc", Panel.Dbc(null))));
                Assert.False(panel.Item("wild").Database.Rename("other"));
                // After the notification the tree shows the refused rename changed nothing: wild
                // stays on channel 3 and other on 4.
                panel.Manager.TriggerDBChangeNotification();
                Assert.Equal("1: | 2: | 3:wild | 4:other", panel.Tree(BusType.bus_can));
                panel.Item("other").CloseDatabase(true);
                // Once other is closed the name is free, and the mapping moves from "wild" to
                // "renamed" with channel 3 kept.
                Assert.True(panel.Item("wild").Database.Rename("renamed"));
                Assert.Null(panel.Model.MappingConfiguration["wild"]);
                Assert.Equal(3, panel.Item("renamed").Channel.ChannelNumber);
                // Renaming a key that has no mapping creates no entry.
                panel.Model.MappingConfiguration.Rename("wild", "unmapped");
                Assert.Null(panel.Model.MappingConfiguration["unmapped"]);

                // A mapping beyond the configured channels is dropped: the wildcard goes to
                // channel 1 of the first bus.
                panel.Application.Host.SetConfiguredChannels(BusType.bus_can, 2);
                panel.Manager.TriggerDBChangeNotification();
                Assert.Equal(1, panel.Item("renamed").Channel.ChannelNumber);
                Assert.Equal(1, panel.Model.MappingConfiguration["renamed"].Channel);

                // A mapping whose database is gone is dropped.
                panel.Item("renamed").CloseDatabase(true);
                Assert.Null(panel.Model.MappingConfiguration["renamed"]);
            }
        }
    }
}
