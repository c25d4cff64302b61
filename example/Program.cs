// The example host: starts the assign-database panel on the host stand-in (stubs/). It creates
// the stand-in application and the panel's provider, shows the provider's control in a window
// and offers the host's part around it: open and save a configuration, start and stop a
// measurement, help. Command line: [CONFIGURATION] [--options FILE]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Vector.CANalyzer;
using Vector.CANalyzer.AssignDB;
using Vector.CANalyzer.Serialization;

namespace Host
{
    /// <summary>
    /// HostForm is the main window. It owns the host application and the current provider, swaps
    /// the provider's panel when a configuration is opened, and keeps the menu in step with the
    /// measurement state.
    /// </summary>
    internal class HostForm : Form
    {
        private HostApplication mApplication;
        private AssignDatabaseProvider mProvider;
        /// <summary>
        /// This is the provider's control that is docked in the window. SetProvider removes it
        /// before a new provider takes its place.
        /// </summary>
        private Control mPanel;
        private ToolStripMenuItem mOpenItem;
        private ToolStripMenuItem mStartItem;
        private ToolStripMenuItem mStopItem;
        /// <summary>
        /// The title follows Modified by polling every 250 ms, not through an event.
        /// </summary>
        private Timer mTitleTimer = new Timer();

        public HostForm(HostApplication application, string configurationFile)
        {
            mApplication = application;
            Size = new Size(900, 600);

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            // Open is kept in a field so it can be disabled while a measurement runs, because
            // opening replaces and disposes the provider.
            mOpenItem = new ToolStripMenuItem("&Open Configuration...", null, OnOpen);
            file.DropDownItems.Add(mOpenItem);
            file.DropDownItems.Add("&Save Configuration...", null, OnSave);
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("E&xit", null, (sender, e) => Close());
            ToolStripMenuItem measurement = new ToolStripMenuItem("&Measurement");
            mStartItem = new ToolStripMenuItem("&Start", null, OnStart);
            mStopItem = new ToolStripMenuItem("S&top", null, OnStop);
            measurement.DropDownItems.Add(mStartItem);
            measurement.DropDownItems.Add(mStopItem);
            ToolStripMenuItem help = new ToolStripMenuItem("&Help");
            // Help is passed to the provider, and the bool that HelpRequested returns is ignored.
            help.DropDownItems.Add("&Help", null, (sender, e) => mProvider.HelpRequested());
            menu.Items.AddRange(new ToolStripItem[] { file, measurement, help });
            Controls.Add(menu);
            MainMenuStrip = menu;
            // Stopped state: Open and Start are enabled and Stop is disabled.
            SetRunning(false);

            // The cast throws InvalidCastException if the store returns a provider of another
            // type.
            if (configurationFile != null)
            {
                // Open raises ConfigurationOpened itself.
                SetProvider((AssignDatabaseProvider)new ConfigurationStore(mApplication).Open(configurationFile));
            }
            else
            {
                // A new, empty configuration is loaded.
                SetProvider(new AssignDatabaseProvider(mApplication));
                // This clears Modified before telling listeners, so the title starts without an
                // asterisk. It runs after SetProvider so the provider already exists when the
                // event fires.
                mApplication.HostConfiguration.RaiseConfigurationOpened();
            }

            mTitleTimer.Interval = 250;
            mTitleTimer.Tick += (sender, e) => UpdateTitle();
            mTitleTimer.Start();
            // This first call sets the title right away instead of waiting for the first tick.
            UpdateTitle();
        }

        /// <summary>
        /// On the first call mProvider is null and nothing is removed. Later calls take the old
        /// panel out and dispose the old provider before the new one is installed.
        /// </summary>
        private void SetProvider(AssignDatabaseProvider provider)
        {
            if (mProvider != null)
            {
                Controls.Remove(mPanel);
                mProvider.Dispose();
            }
            mProvider = provider;
            mPanel = provider.Control;
            // Under Mono, F1 help and the tree's context menus behave as on Windows only with this stand-in.
            Stubs.WindowsBehaviour.Apply(mPanel);
            mPanel.Dock = DockStyle.Fill;
            Controls.Add(mPanel);
            // The docked controls are laid out from the back of the z-order. Bringing the Fill
            // panel to the front makes it fill only the space the menu strip leaves.
            mPanel.BringToFront();
        }

        private void SetRunning(bool running)
        {
            // Open and Start are enabled only while stopped, and Stop only while running. For
            // example, SetRunning(true) enables Stop alone.
            mOpenItem.Enabled = !running;
            mStartItem.Enabled = !running;
            mStopItem.Enabled = running;
        }

        private void UpdateTitle()
        {
            string title = mApplication.HostConfiguration.Modified ? "Host *" : "Host";
            // The title is assigned only when it changes, so an unchanged title is not rewritten
            // on every tick.
            if (Text != title)
            {
                Text = title;
            }
        }

        private void OnOpen(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                // If the dialog is cancelled, the current provider and configuration stay as they
                // are.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    SetProvider((AssignDatabaseProvider)new ConfigurationStore(mApplication).Open(dialog.FileName));
                }
            }
        }

        private void OnSave(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    new ConfigurationStore(mApplication).Save(dialog.FileName, mProvider);
                    // Modified is cleared only after Save returns. If Save throws, the asterisk
                    // stays.
                    mApplication.HostConfiguration.Modified = false;
                }
            }
        }

        private void OnStart(object sender, EventArgs e)
        {
            // Init is called before Start, and OnStop mirrors this as Stop then End.
            mProvider.InitMeasurement();
            mProvider.StartMeasurement();
            SetRunning(true);
        }

        private void OnStop(object sender, EventArgs e)
        {
            mProvider.StopMeasurement();
            mProvider.EndMeasurement();
            SetRunning(false);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer is disposed first so no tick runs while the window is closing down.
            mTitleTimer.Dispose();
            mProvider.Dispose();
            base.OnFormClosed(e);
        }
    }

    internal static class Program
    {
        /// <summary>
        /// WinForms and its file dialogs need a single-threaded apartment on the main thread.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            string configurationFile = null;
            string settingFile = null;
            // "--options" takes the next argument as the INI file, and any other argument becomes
            // the configuration file, with the last one winning. For example, "a.cfg --options
            // x.ini b.cfg" gives b.cfg and x.ini. A trailing "--options" with nothing after it is
            // taken as a configuration file name.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--options" && i + 1 < args.Length)
                {
                    settingFile = args[++i];
                }
                else
                {
                    configurationFile = args[i];
                }
            }

            // These are the buses on offer with their configured channel counts: two CAN channels
            // and one for each other bus listed. A bus left out here counts as unavailable.
            Dictionary<BusType, int> busTypes = new Dictionary<BusType, int>
            {
                { BusType.bus_can, 2 },
                { BusType.bus_lin, 1 },
                { BusType.bus_flexray, 1 },
                { BusType.bus_most, 1 },
                { BusType.bus_ethernet, 1 },
                { BusType.bus_wlan, 1 },
            };
            HostApplication application = new HostApplication(busTypes, settingFile);

            // Both calls must come before any window is created. HostForm is built only
            // afterwards, as the argument to Run.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new HostForm(application, configurationFile));
        }
    }
}
