/*
 * Event data carrying one flag that tells whether setup is done.
 */
using System;

namespace MonitoringControls.Components.SetupControls.HubControls
{
    public class SetupI2IDoneEventArgs : EventArgs
    {
        public bool setupDone { get; set; }
    }
}
