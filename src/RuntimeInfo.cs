/*
 * Tracks whether a measurement is running: Running starts false, becomes true on the component's
 * measurement init event and false on its measurement stop event.
 */
using System;

namespace Vector.CANalyzer.AssignDB
{
    class RuntimeInfo
    {
        bool mMeasurementRunning;
        
        public bool Running
        {
            get { return mMeasurementRunning; }
            private set { mMeasurementRunning = value; }
        }

        public RuntimeInfo(AssignDatabaseComponent comp)
        {
            Running = false;
            // These subscriptions are never removed here, so the component keeps this object
            // reachable through its handlers.
            comp.OnMeasurementInit += new AssignDatabaseComponent.EventHandler(comp_OnMeasurementInit);
            comp.OnMeasurementStop += new AssignDatabaseComponent.EventHandler(comp_OnMeasurementStop);
        }

        void comp_OnMeasurementInit(object sender, EventArgs e)
        {
            Running = true;
        }
        void comp_OnMeasurementStop(object sender, EventArgs e)
        {
            Running = false;
        }
    }
}
