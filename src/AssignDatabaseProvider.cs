using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.AssignDB 
{
    /// <summary>
    /// This is the extension provider class of the
    /// Assign Databases extension.
    /// In addition to this class the GUI in class <see cref="Vector.CANalyzer.AssignDB.AssignDatabaseComponent"/>
    /// and its <see cref="Vector.CANalyzer.AssignDB.AssignDatabaseComponent.Control"/> property
    /// provide access to the extension.
    /// </summary>
    /// <seealso cref="Vector.CANalyzer.AssignDB.AssignDatabaseComponent"/>
    /// <seealso cref="Vector.CANalyzer.AssignDB.MainControl"/>
    [Serializable]
    [RequiredApplicationVersion(72)]
    [Versionable(1, 0, 2)]
    public class AssignDatabaseProvider : IControlProvider, IMeasurementClient, ISerializable
    {
        private IApplication mApplication;
        private AssignDatabaseComponent mComponent;
        private DBMappingConfiguration mDBMappings;

        /// <summary>
        /// Host application
        /// </summary>
        public IApplication Application
        {
            get
            {
                return mApplication;
            }
            private set
            {
                mApplication = value;
            }
        }

        /// <summary>
        /// Configuration of the database mapping
        /// </summary>
        internal DBMappingConfiguration MappingConfiguration
        {
            get
            {
                return mDBMappings;
            }
        }

        /// <summary>
        /// Constructor of the provider class.
        /// </summary>
        /// <param name="application">The host application that gives access to its API functions.</param>
        public AssignDatabaseProvider(IApplication application) : base()
        {
            // The mappings must exist before the component is created, because the component is
            // linked to them right after.
            mDBMappings = new DBMappingConfiguration();
            this.Application = application;                 
            mComponent = new AssignDatabaseComponent(this);
            mDBMappings.SetComponent(mComponent);
        }

        #region ISerializable Members
        /// <summary>
        /// Constructor for deserializing the object.
        /// This constructor is called by the .NET Framework whenever a
        /// deserialization is performed for this class.
        /// </summary>
        /// <param name="info">The information about the serialized values for this class.</param>
        /// <param name="context">The context of the deserialization.</param>
        protected AssignDatabaseProvider(SerializationInfo info, StreamingContext context)
        {
            // The version stored with the configuration decides which values can be read; older
            // patch levels carry no mapping configuration.
            SerializationVersion version = (SerializationVersion) info.GetValue("SerializationVersion", typeof(SerializationVersion));
            mApplication = (IApplication)info.GetValue("Application", typeof(IApplication));
            if(version.Patch >= AssignDatabaseSerializationVersion.PATCH_V2)
            {
                mDBMappings = (DBMappingConfiguration)info.GetValue("DBMappingConfiguration", typeof(DBMappingConfiguration));
            }
            // Ensures a usable mapping configuration both for old versions and for a stored null.
            if(mDBMappings == null)
            {
                mDBMappings = new DBMappingConfiguration();
            }
            // The component is not serialized, so it is always recreated and linked to the
            // mappings after loading.
            mComponent = new AssignDatabaseComponent(this);
            mDBMappings.SetComponent(mComponent);
        }

        /// <summary>
        /// This function is called by the .NET framework during serialization of
        /// objects of this class. Do not invoke this function directly.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Fill in all values that need to be serialized
            // CAUTION: these values MUST not be changed (renamed) without changing the version number
            info.AddValue("Application", mApplication);
            // Written unconditionally; the deserializing constructor reads it only when the stored
            // patch level is at least PATCH_V2, so this key name must stay stable.
            info.AddValue("DBMappingConfiguration", mDBMappings);
        }
        #endregion

        #region IControlProvider annotation methods
        /// <summary>
        /// Access to the GUI of the extension.
        /// This method may be called more than once!
        /// </summary>
        /// <returns>Access to the GUI of the extension.</returns>
        public Control Control
        {
            get
            {
                // Returns the component's control each time, so repeated calls are expected to
                // give the same control.
                return mComponent.Control;
            }
        }
        #endregion

        #region IDisposable Members
        private bool mDisposed = false;   
        /// <summary>
        /// Implementation of the Dispose pattern 
        /// </summary>
        public void Dispose()
        {
            this.Dispose( true );
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize( this );
        }
        #endregion

        #region Disposable support
        /// <summary>
        /// Implementation of the Dispose pattern 
        /// </summary>
        /// <param name="disposing">True if called from Dispose,
        /// false if called from Finalize.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if(!this.mDisposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if(disposing)
                {
                    // Dispose managed resources.
                    if(this.mComponent != null)
                    {
                        this.mComponent.Dispose();
                    }                       
                }   
            }
            // Set outside the check so repeated calls to Dispose do nothing further.
            mDisposed = true;  
        }
        #endregion    

#region IMeasurementClient Members
        /// <summary>
        /// Function called when measurement enters the ready state.
        /// Implementation of the interface member function
        /// <see cref="Vector.CANalyzer.IMeasurementClient.InitMeasurement"/>
        /// </summary>
        public void InitMeasurement()
        {
            // Each measurement phase is passed on to the component, which tracks whether a
            // measurement is running and so whether editing is locked.
            mComponent.MeasurementInit();
        }

        /// <summary>
        /// Function called when measurement starts.
        /// Implementation of the interface member function
        /// <see cref="Vector.CANalyzer.IMeasurementClient.StartMeasurement"/>
        /// </summary>
        public void StartMeasurement()
        {
            mComponent.MeasurementStart();
        }

        /// <summary>
        /// Function called when measurement stops.
        /// Implementation of the interface member function
        /// <see cref="Vector.CANalyzer.IMeasurementClient.StopMeasurement"/>
        /// </summary>
        public void StopMeasurement()
        {
            mComponent.MeasurementStop();
        }

        /// <summary>
        /// Function called when measurement has been stopped and the application has
        /// returned to configuration mode.
        /// Implementation of the interface member function
        /// <see cref="Vector.CANalyzer.IMeasurementClient.EndMeasurement"/>
        /// </summary>
        public void EndMeasurement()
        {
            mComponent.MeasurementEnd();
        }

        /// <summary>
        /// Help requested by the application. Implementation of the interface member function
        /// <see cref="Vector.CANalyzer.IMeasurementClient.HelpRequested"/>
        /// </summary>
        /// <returns>True</returns>
        public bool HelpRequested()
        {
            this.Application.ShowHelp(Utils.HelpID);
            // Always reports the help request as handled.
            return true;
        }
#endregion
    }
}
