// Stand-in of the measurement host application that loads the panel: its API as the panel
// calls it (application, configuration, options, database events, the assign-database host),
// with the plain behaviour that lets the panel's code run. Not the host itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Vector.CANalyzer.Database;

namespace Vector.CANalyzer
{
    /// <summary>
    /// The buses of the host, one member per bus.
    /// </summary>
    public enum BusType
    {
        bus_wildcard = 0,
        bus_can,
        bus_lin,
        bus_flexray,
        bus_most,
        bus_ethernet,
        bus_wlan,
        bus_j1708,
        bus_a429,
        bus_afdx,
        bus_beanbus,
        bus_ttp,
        bus_van,
        BUSTYPE_CCP,
        BusType_J1939,
        BusType_KLine,
        BusType_N2K,
        bus_J1587,
        bus_LINScript,
        bus_SAEJ2054,
        bus_VAST,
        bus_DiagScript,
        NW_SYSTEMVARIABLE,
    }

    public delegate void DatabaseChangedHandler();

    public interface IApplication
    {
        IConfiguration Configuration { get; }
        IGlobalOptions Options { get; }
        IApplicationDatabase Database { get; }
        IAssignDBHost AssignDBHost { get; }
        void ShowHelp(uint helpId);
        void KeyDown(object sender, KeyEventArgs e);
        void KeyUp(object sender, KeyEventArgs e);
    }

    public interface IConfiguration
    {
        event EventHandler ConfigurationOpened;
        void SetModified();
    }

    public interface IGlobalOptions
    {
        event EventHandler OptionsChanged;
        string GetSettingFileEntry(SettingFile file, string section, string key, string defaultValue);

        public enum SettingFile
        {
            CANALYZER,
        }
    }

    public interface IApplicationDatabase
    {
        event DatabaseChangedHandler DatabaseChanged;
    }

    public interface IAssignDBHost
    {
        bool IsBusTypeAvailable(BusType bt);
        int GetConfiguredChannels(BusType bt);
        int GetMaxChannels(BusType bt);
        void SetConfiguredChannels(BusType bt, int channels);
        IDatabaseManager GetDBManager(DBManagerType type);
        bool OpenDatabaseEditor(string aliasName, string originalName, string filePath, BusType bt);
    }

    public interface IControlProvider : IDisposable
    {
        Control Control { get; }
    }

    public interface IMeasurementClient
    {
        void InitMeasurement();
        void StartMeasurement();
        void StopMeasurement();
        void EndMeasurement();
        bool HelpRequested();
    }

    /// <summary>
    /// The running application. Help and shortcut keys are written to standard output.
    /// </summary>
    public class HostApplication : IApplication
    {
        private Configuration mConfiguration = new Configuration();
        private GlobalOptions mOptions;
        private ApplicationDatabase mDatabase = new ApplicationDatabase();
        private AssignDBHost mAssignDBHost;

        /// <param name="busTypes">the buses on offer, each with its configured channel count</param>
        /// <param name="settingFile">INI file read by the options, or null</param>
        public HostApplication(IDictionary<BusType, int> busTypes, string settingFile)
        {
            mOptions = new GlobalOptions(settingFile);
            mAssignDBHost = new AssignDBHost(busTypes, mDatabase);
        }

        public IConfiguration Configuration { get { return mConfiguration; } }
        public IGlobalOptions Options { get { return mOptions; } }
        public IApplicationDatabase Database { get { return mDatabase; } }
        public IAssignDBHost AssignDBHost { get { return mAssignDBHost; } }

        public Configuration HostConfiguration { get { return mConfiguration; } }
        public GlobalOptions HostOptions { get { return mOptions; } }
        public AssignDBHost Host { get { return mAssignDBHost; } }

        public void ShowHelp(uint helpId)
        {
            Console.WriteLine("help " + helpId);
        }

        public void KeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine("key " + e.KeyCode);
        }

        public void KeyUp(object sender, KeyEventArgs e)
        {
        }
    }

    public class Configuration : IConfiguration
    {
        public event EventHandler ConfigurationOpened;

        public bool Modified { get; set; }

        public void SetModified()
        {
            Modified = true;
        }

        /// <summary>
        /// Raised by the host once a configuration is loaded.
        /// </summary>
        public void RaiseConfigurationOpened()
        {
            Modified = false;
            if (ConfigurationOpened != null)
            {
                ConfigurationOpened(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Options read from an INI file ([section] and key=value lines).
    /// </summary>
    public class GlobalOptions : IGlobalOptions
    {
        private string mSettingFile;

        public event EventHandler OptionsChanged;

        public GlobalOptions(string settingFile)
        {
            mSettingFile = settingFile;
        }

        /// <summary>
        /// Points the options at another INI file and tells the listeners.
        /// </summary>
        public void ChangeSettingFile(string settingFile)
        {
            mSettingFile = settingFile;
            if (OptionsChanged != null)
            {
                OptionsChanged(this, EventArgs.Empty);
            }
        }

        public string GetSettingFileEntry(IGlobalOptions.SettingFile file, string section, string key, string defaultValue)
        {
            if (mSettingFile == null || !File.Exists(mSettingFile))
            {
                return defaultValue;
            }
            string currentSection = null;
            foreach (string rawLine in File.ReadAllLines(mSettingFile))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                }
                else if (string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                {
                    int pos = line.IndexOf('=');
                    if (string.Equals(line.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(pos + 1).Trim();
                    }
                }
            }
            return defaultValue;
        }
    }

    public class ApplicationDatabase : IApplicationDatabase
    {
        public event DatabaseChangedHandler DatabaseChanged;

        internal List<DatabaseManager> Managers { get; } = new List<DatabaseManager>();

        internal void RaiseDatabaseChanged()
        {
            if (DatabaseChanged != null)
            {
                DatabaseChanged();
            }
        }
    }

    /// <summary>
    /// Channel counts per bus and the two database managers: the bus database manager and the
    /// MOST function catalog manager.
    /// </summary>
    public class AssignDBHost : IAssignDBHost
    {
        public const int MaxChannels = 8;

        private Dictionary<BusType, int> mConfiguredChannels;
        private DatabaseManager mBusDBManager;
        private DatabaseManager mMostFCatManager;

        public AssignDBHost(IDictionary<BusType, int> busTypes, ApplicationDatabase database)
        {
            mConfiguredChannels = new Dictionary<BusType, int>(busTypes);
            mBusDBManager = new DatabaseManager(database);
            mMostFCatManager = new DatabaseManager(database);
            database.Managers.Add(mBusDBManager);
            database.Managers.Add(mMostFCatManager);
        }

        public Dictionary<BusType, int> ConfiguredChannels
        {
            get { return mConfiguredChannels; }
            set { mConfiguredChannels = value; }
        }

        public bool IsBusTypeAvailable(BusType bt)
        {
            return mConfiguredChannels.ContainsKey(bt);
        }

        public int GetConfiguredChannels(BusType bt)
        {
            int channels;
            return mConfiguredChannels.TryGetValue(bt, out channels) ? channels : 0;
        }

        public int GetMaxChannels(BusType bt)
        {
            return IsBusTypeAvailable(bt) ? MaxChannels : 0;
        }

        public void SetConfiguredChannels(BusType bt, int channels)
        {
            mConfiguredChannels[bt] = channels;
        }

        public IDatabaseManager GetDBManager(DBManagerType type)
        {
            return type == DBManagerType.DBManager_MostFCat ? mMostFCatManager : mBusDBManager;
        }

        public bool OpenDatabaseEditor(string aliasName, string originalName, string filePath, BusType bt)
        {
            Console.WriteLine("editor " + aliasName + " " + originalName + " " + filePath + " " + bt);
            return File.Exists(filePath);
        }
    }
}
