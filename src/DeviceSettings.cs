namespace NationalInstruments.Devmon
{
    /// <summary>
    /// A class for encapsulating a device's id with its associated data.
    /// </summary>
    /// <remarks>
    /// To be backwards compatible with older settings collection. This class must be public.
    /// </remarks>
    /// <devdoc>
    /// This class is written to act as a "Plain Old CLR Object". For more information on
    /// POCOs see: http://en.wikipedia.org/wiki/POCO and http://msdn.microsoft.com/en-us/magazine/ee236415.aspx
    /// </devdoc>
    public class DeviceSettings
    {
        public string DisplayName { get; set; }

        /// <summary>
        /// ModelNumber and Serial together identify a device; settings lookups and change events
        /// match on both.
        /// </summary>
        public uint ModelNumber { get; set; }
        /// <summary>
        /// Compared as a string alongside ModelNumber, so both must match.
        /// </summary>
        public string Serial { get; set; }

        // Whether or not a device should ever show notifications.
        // Corresponds to:
        // "A device wants to take over"
        // "Don't disturb any device"
        // "I want to do nothing with my device"
        // "Don't bother me any more with displaying notifications."
        public bool PreventNotifications { get; set; }

        // Whether or not we used a UIXML command as the default for the notification.
        public bool IsUixmlDefaultCommand { get; set; }

        // User friendly saved caption we should use for showing what the default command is.
        public string SavedCommandName { get; set; }

        // The default command we should use when a notification comes in.
        // Corresponds to:
        // "NI-DAQmx (never ask)"
        // "Always auto-detect devices and run NI-DAQmx"
        // The ID can correspond to a uixml file's ID attribute or to an executable's path.
        public string SavedCommandID { get; set; }
    }
}
