/*
 * Immutable event data for a saved profile: the new path, the previous name, the serialized
 * parameter text, the folder and a workflow value, all set once by the constructor.
 */
using System;

namespace MonitoringControls.Components.ProfileControl
{
    public class ProfileChangedEventArgs : EventArgs
    {
        public string ProfileName { get; private set; }
        public string OldProfileName { get; private set; }
        public string ProfileValue { get; private set; }
        public string ProfileFolder { get; private set; }

        /// <summary>
        /// ProfilePreviewControl fills this with the value of the PROFILEDWORKFLOW parameter, or an
        /// empty string when the form has none.
        /// </summary>
        public string ProfileTarget { get; private set; }

        public ProfileChangedEventArgs(string profileName, string oldProfileName, string profileValue, string profileFolder, string profileTarget)
        {
            ProfileName = profileName;
            OldProfileName = oldProfileName;
            ProfileValue = profileValue;
            ProfileFolder = profileFolder;
            ProfileTarget = profileTarget;
        }
    }
}
