using System;

namespace NationalInstruments.Devmon
{
    /// <summary>
    /// Class containing event information for settings changes.
    /// </summary>
    public class DeviceSettingsEventArgs : EventArgs
    {
        /// <summary>
        /// Identifies which device's settings changed; listeners compare both values with their own
        /// device.
        /// </summary>
        public uint ModelNumber { get; set; }
        public string Serial { get; set; }
    }
}
