/*
 * Builds the panel the way the host starts it, then gives tests helpers to act on it and read it
 * back. The constructor creates a private temp folder and a host application that has a
 * configurable number of CAN channels and one channel on each other listed bus. It then starts the
 * provider and control and opens the configuration. The helpers write database files into the
 * folder, build minimal DBC, ARXML and FIBEX texts, and look up buses, channels and database items
 * in the model. Answer runs an action while recording and closing any modal form it shows, and
 * Dispose removes the provider and the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Vector.CANalyzer.Database;

namespace Vector.CANalyzer.AssignDB.Tests
{
    /// <summary>
    /// The panel as the host starts it: the stand-in application, the provider, its control and a
    /// configuration opened. Database files are written to a folder of their own.
    /// </summary>
    internal class Panel : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each panel gets its own folder
        /// and written files never clash between panels.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "assigndb-tests-" + Guid.NewGuid().ToString("N"));
        public HostApplication Application;
        public AssignDatabaseProvider Provider;
        /// <summary>Texts of the message boxes shown, each closed as soon as it opened.</summary>
        public readonly List<string> Messages = new List<string>();

        /// <summary>
        /// With options null, no options.ini is written and the host receives null; otherwise the
        /// text is written into the folder first.
        /// </summary>
        public Panel(string options = null, int canChannels = 2)
        {
            Directory.CreateDirectory(Folder);
            Dictionary<BusType, int> buses = new Dictionary<BusType, int>
            {
                { BusType.bus_can, canChannels }, { BusType.bus_lin, 1 }, { BusType.bus_flexray, 1 },
                { BusType.bus_most, 1 }, { BusType.bus_ethernet, 1 }, { BusType.bus_wlan, 1 },
            };
            Application = new HostApplication(buses, options == null ? null : File("options.ini", options));
            // The configuration is opened only after the provider is started and its control
            // created.
            Start(new AssignDatabaseProvider(Application));
            Application.HostConfiguration.RaiseConfigurationOpened();
        }

        /// <summary>
        /// Control reads through Provider, so setting Provider first makes the control created and
        /// patched here the new provider's.
        /// </summary>
        public void Start(AssignDatabaseProvider provider)
        {
            Provider = provider;
            Control.CreateControl();
            Stubs.WindowsBehaviour.Apply(Control);
        }

        public MainControl Control { get { return (MainControl)Provider.Control; } }
        public AssignDatabaseModel Model { get { return Control.Model; } }
        public IRootChannelItem Root { get { return Model.ChannelsRoot; } }
        public IDatabaseManager Manager { get { return Application.AssignDBHost.GetDBManager(DBManagerType.None); } }

        /// <summary>
        /// Overwrites any earlier file of the same name in the folder and returns its full path.
        /// </summary>
        public string File(string name, string content)
        {
            string path = Path.Combine(Folder, name);
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        public static string Dbc(string bus)
        {
            // With a null bus the BusType attribute line is left out; for example, Dbc("CAN") ends
            // with BA_ "BusType" "CAN"; and a newline.
            return "VERSION \"\"\nBU_: ECU\n" + (bus == null ? "" : "BA_ \"BusType\" \"" + bus + "\";\n");
        }

        public static string Arxml(string cluster, string name)
        {
            // The cluster text is both the opening and closing tag, so Arxml("CAN-CLUSTER", "A")
            // nests <CAN-CLUSTER><SHORT-NAME>A</SHORT-NAME></CAN-CLUSTER> in package P; values are
            // inserted unescaped.
            return "<AUTOSAR><AR-PACKAGES><AR-PACKAGE><SHORT-NAME>P</SHORT-NAME><ELEMENTS><" + cluster + "><SHORT-NAME>" + name
                + "</SHORT-NAME></" + cluster + "></ELEMENTS></AR-PACKAGE></AR-PACKAGES></AUTOSAR>";
        }

        public static string Fibex(string protocol, string name)
        {
            return "<FIBEX><ELEMENTS><CLUSTERS><CLUSTER><SHORT-NAME>" + name + "</SHORT-NAME><PROTOCOL>" + protocol
                + "</PROTOCOL></CLUSTER></CLUSTERS></ELEMENTS></FIBEX>";
        }

        public IBusItem Bus(BusType bt)
        {
            return Root.GetBus(bt);
        }

        public IChannelItem Channel(BusType bt, int number)
        {
            // The number is 1-based: channel 1 is index 0 of the bus's channel list.
            return Bus(bt).GetChannels()[number - 1];
        }

        public IDatabaseItem Item(string name)
        {
            // Returns null when no database has that name, and the first match if several do.
            return ((RootChannelItem)Model.ChannelsRoot).GetDatabases().FirstOrDefault(db => db.Database.Name == name);
        }

        /// <summary>
        /// "Channel 1: a, b" for each channel of the bus, the tree as the model holds it.
        /// </summary>
        public string Tree(BusType bt)
        {
            // A channel without databases shows only its number and colon, as in "1: | 2: |
            // 3:wild".
            return string.Join(" | ", Bus(bt).GetChannels().Select(ch => ch.ChannelNumber + ":" + string.Join(",", ch.GetDatabases().Select(db => db.Database.Name))));
        }

        /// <summary>
        /// Runs the action; every message box it shows is recorded and closed.
        /// </summary>
        public T Answer<T>(Func<T> action)
        {
            // A WinForms timer ticks through the message loop, which a modal dialog keeps pumping,
            // so the tick runs while the action waits in that dialog; it checks every 50 ms.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // The open forms are copied first because closing one changes OpenForms during the
                // loop.
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.Modal)
                    {
                        // The message box of the WinForms implementation keeps its text in a field.
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        // Falls back to the form's caption when the field is not there.
                        Messages.Add(text == null ? form.Text : (string)text.GetValue(form));
                        form.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                return action();
            }
            finally
            {
                // The timer is disposed even if the action throws, and the messages recorded so
                // far stay in Messages.
                timer.Dispose();
            }
        }

        public void Dispose()
        {
            // The provider is disposed before the folder and every file written into it are
            // deleted.
            Provider.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
