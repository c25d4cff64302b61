// Stand-in of the host's serialization: the attributes the panel carries, the version record,
// and the configuration store that saves the host's state and the panel's provider with a
// configuration and opens them again. Not the host itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Vector.CANalyzer.Database;

namespace Vector.CANalyzer.Serialization
{
    [AttributeUsage(AttributeTargets.Class)]
    public class VersionableAttribute : Attribute
    {
        public VersionableAttribute(int major, int minor, int patch)
        {
            Version = new SerializationVersion(major, minor, patch);
        }

        public SerializationVersion Version { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequiredApplicationVersionAttribute : Attribute
    {
        public RequiredApplicationVersionAttribute(int version)
        {
            Version = version;
        }

        public int Version { get; private set; }
    }

    [Serializable]
    public class SerializationVersion
    {
        public SerializationVersion(int major, int minor, int patch)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
        }

        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Patch { get; private set; }
    }

    /// <summary>
    /// Saves a configuration (the host's open databases and channel counts, and the provider) and
    /// opens it again. Each [Versionable] object gets a "SerializationVersion" entry beside its
    /// own values; the application is not written and reads back as the running one.
    /// </summary>
    public class ConfigurationStore
    {
        private HostApplication mApplication;

        public ConfigurationStore(HostApplication application)
        {
            mApplication = application;
        }

        public void Save(string path, object provider)
        {
            AssignDBHost host = mApplication.Host;
            object[] content =
            {
                host.ConfiguredChannels,
                ((DatabaseManager)host.GetDBManager(DBManagerType.None)).GetDatabases(),
                ((DatabaseManager)host.GetDBManager(DBManagerType.DBManager_MostFCat)).GetDatabases(),
                provider,
            };
            using (FileStream stream = File.Create(path))
            {
                CreateFormatter().Serialize(stream, content);
            }
        }

        /// <summary>
        /// Restores the host's state and the provider, then raises ConfigurationOpened.
        /// </summary>
        public object Open(string path)
        {
            object[] content;
            using (FileStream stream = File.OpenRead(path))
            {
                content = (object[])CreateFormatter().Deserialize(stream);
            }
            AssignDBHost host = mApplication.Host;
            host.ConfiguredChannels = (Dictionary<BusType, int>)content[0];
            ((DatabaseManager)host.GetDBManager(DBManagerType.None)).SetDatabases((List<DatabaseInfo>)content[1]);
            ((DatabaseManager)host.GetDBManager(DBManagerType.DBManager_MostFCat)).SetDatabases((List<DatabaseInfo>)content[2]);
            mApplication.HostConfiguration.RaiseConfigurationOpened();
            return content[3];
        }

        private BinaryFormatter CreateFormatter()
        {
            return new BinaryFormatter(new Selector(this), new StreamingContext(StreamingContextStates.File));
        }

        private class Selector : ISurrogateSelector, ISerializationSurrogate
        {
            private ConfigurationStore mStore;

            public Selector(ConfigurationStore store)
            {
                mStore = store;
            }

            public void ChainSelector(ISurrogateSelector selector)
            {
            }

            public ISurrogateSelector GetNextSelector()
            {
                return null;
            }

            public ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
            {
                selector = this;
                if (type == typeof(HostApplication) || type.GetCustomAttributes(typeof(VersionableAttribute), false).Length > 0)
                {
                    return this;
                }
                selector = null;
                return null;
            }

            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                if (obj is HostApplication)
                {
                    return;
                }
                ((ISerializable)obj).GetObjectData(info, context);
                VersionableAttribute version = (VersionableAttribute)obj.GetType().GetCustomAttributes(typeof(VersionableAttribute), false)[0];
                info.AddValue("SerializationVersion", version.Version);
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                if (obj is HostApplication)
                {
                    return mStore.mApplication;
                }
                ConstructorInfo constructor = obj.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);
                constructor.Invoke(obj, new object[] { info, context });
                return obj;
            }
        }
    }
}
